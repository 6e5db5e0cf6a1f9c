/*
 * Base for scene nodes. Its own attribute read skips 12 bytes, and only subclasses such as
 * OsgDrawable fill StateSet.
 */
namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg节点：对应osg::Node
    /// </summary>
    internal class OsgNode : OsgObject
    {
        #region 属性

        /// <summary>
        /// 状态集
        /// </summary>
        public OsgStateSet StateSet;

        #endregion

        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            reader.ReadBytes(12);
        }

        #endregion
    }
}
