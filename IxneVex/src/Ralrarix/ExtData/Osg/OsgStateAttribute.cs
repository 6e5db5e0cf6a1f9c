namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg状态属性：对应osg::StateAttribute
    /// </summary>
    internal class OsgStateAttribute : OsgObject
    {
    }
}
