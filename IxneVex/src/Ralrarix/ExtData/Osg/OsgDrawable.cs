/*
 * Reads a drawable's attributes: one skipped byte, then its state set as a typed object stored in
 * StateSet.
 */
namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg绘制节点：对应osg::Drawable
    /// </summary>
    internal class OsgDrawable : OsgNode
    {
        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            reader.ReadByte();
            StateSet = reader.ReadTypedObject<OsgStateSet>();
        }

        #endregion
    }
}
