namespace BelviTec
{
    /// <summary>
    /// 在网格组数据前添加预留信息(数据类型等)
    /// </summary>
    /// <param name="groupType">网格组类型</param>
    /// <param name="data">网格组数据</param>
    /// <returns>添加预留信息后的数据</returns>
    delegate byte[] DeleateAddMeshDataPreInfo(int groupType, byte[] data);
}
