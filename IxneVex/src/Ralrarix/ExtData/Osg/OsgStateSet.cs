/*
 * Reads a state set's mode list, material attributes, nested texture mode lists and nested texture
 * attribute lists in stream order; OsgMeshReader later takes a Texture2D from
 * TextureAttributeList.
 */
using System.Collections.Generic;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    ///  osg状态集：对应osg::StateSet
    /// </summary>
    internal class OsgStateSet : OsgObject
    {
        #region 属性

        /// <summary>
        /// 状态模式列表
        /// </summary>
        public List<int> ModeList;

        /// <summary>
        /// 状态组集合
        /// </summary>
        public List<Osg_Material> AttributeList;

        /// <summary>
        /// 状态属性
        /// </summary>
        public List<List<int>> TextureModeList;

        /// <summary>
        /// 状态属性列表
        /// </summary>
        public List<List<OsgObject>> TextureAttributeList;

        #endregion

        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            // A leading boolean is read and not kept, and the four lists must follow in this
            // order.
            reader.ReadBoolean();

            ModeList = reader.ReadSettingListOrNull();

            AttributeList = reader.ReadTypedObjectListOrNull<Osg_Material>(4);

            TextureModeList = reader.ReadDataSettingListGroup();

            TextureAttributeList = reader.ReadDataObjectListGroup(4);
        }

        #endregion
    }
}
