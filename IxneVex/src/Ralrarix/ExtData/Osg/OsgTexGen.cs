/*
 * Texture generator attribute; Load only delegates to OsgObject.Load and reads no fields of its
 * own.
 */
namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg纹理生成器 :对应osg::TexGen
    /// </summary>
    internal class OsgTexGen : OsgStateAttribute
    {
        public override void Load(OsgBinaryReader reader)
        {
            base.Load(reader);
        }
    }
}
