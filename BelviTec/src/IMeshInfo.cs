namespace BelviTec
{
    /// <summary>
    /// 网格信息的标记接口(RefBimMesh)
    /// </summary>
    interface IMeshInfo
    {
    }
}
