/*
 * Reads a geode like a group, but the flagged list holds drawables and goes into Drawables.
 * Children stays null, and Drawables stays null when the flag is false.
 */
using System.Collections.Generic;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg几何节点：对应osg::Geode
    /// </summary>
    internal class OsgGeode : OsgGroup
    {
        #region 属性

        /// <summary>
        /// 几何绘制集合
        /// </summary>
        public List<OsgDrawable> Drawables;

        #endregion

        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            reader.ReadBytes(12);
            if (reader.ReadBoolean())
            {
                Drawables = reader.ReadTypedObjectList<OsgDrawable>(0);
            }
        }

        #endregion
    }
}
