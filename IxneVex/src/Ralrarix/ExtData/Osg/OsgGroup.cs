/*
 * Reads a group node by skipping 12 bytes and, when a true flag follows, its child nodes; Children
 * stays null otherwise.
 */
using System.Collections.Generic;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg节点组：对应osg::Group
    /// </summary>
    internal class OsgGroup : OsgNode
    {
        #region 属性

        /// <summary>
        /// 子节点集合
        /// </summary>
        public List<OsgNode> Children;

        #endregion

        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            reader.ReadBytes(12);
            if (reader.ReadBoolean())
            {
                Children = reader.ReadTypedObjectList<OsgNode>(0);
            }
        }

        #endregion
    }
}
