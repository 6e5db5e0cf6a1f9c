namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg纹理：对应osg::Texture
    /// </summary>
    internal class OsgTexture : OsgStateAttribute
    {
    }
}
