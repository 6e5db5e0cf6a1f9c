namespace Ralrarix.ToolLib.Meshes
{
    /// <summary>
    /// 网格组的类型，以int写入每个瓦片文件的数据头(0x100, 0, 类型)，读取端据此区分数据来源
    /// </summary>
    public enum MeshGroupType
    {
        /// <summary>
        /// 倾斜摄影(OSGB)瓦片结点
        /// </summary>
        TileNode = 0,
        /// <summary>
        /// BIM场景的八叉树结点
        /// </summary>
        BimNode = 1
    }
}
