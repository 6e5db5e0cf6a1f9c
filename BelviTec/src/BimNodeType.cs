namespace BelviTec
{
    /// <summary>
    /// 导入器创建的结点类型, 写入BimSceneNode.Type
    /// 取值与Fbx结点类型一致(BimSceneNodeType): Fbx导入的结点直接保存Fbx的类型
    /// </summary>
    enum BimNodeType
    {
        /// <summary>
        /// 空结点(根结点、目录结点), 同Fbx的eNull
        /// </summary>
        RootEmpty = 1,
        /// <summary>
        /// 找到的Mesh结点, 同Fbx的eMesh
        /// </summary>
        FoundMesh = 4,
    }
}
