namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osgLod节点：对应osg::LOD
    /// </summary>
    internal class OsgLOD : OsgGroup
    {
    }
}
