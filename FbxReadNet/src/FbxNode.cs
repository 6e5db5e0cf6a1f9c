/*
 * Wraps native scene nodes. FbxNodeBase keeps the owning scene and the native pointer. FbxNode
 * reads its name and child count at construction, but builds child wrappers only when first
 * requested and caches them. ReadAsMesh asks the native side for the attribute type and builds an
 * FbxMesh only for mesh nodes.
 */
namespace FbxReadNet
{
    public class FbxNodeBase
    {
        /// <summary>
        /// Kept so that meshes can read the scene's scale factor.
        /// </summary>
        protected FbxScene _scene;
        unsafe protected void* _pNode;

        unsafe public FbxNodeBase(FbxScene scene, void* pNode)
        {
            _scene = scene;
            _pNode = pNode;
        }
    }
    
    /// <summary>
    /// Fbx文件的节
    /// </summary>
    public class FbxNode : FbxNodeBase
    {
        public readonly string Name;

        /// <summary>
        /// Null for leaf nodes; slots are filled on demand by GetChild.
        /// </summary>
        FbxNode[] _subs;

        int _childCount;

        /// <summary>
        /// 创建一个节
        /// </summary>
        /// <param name="pNode"></param>
        unsafe public FbxNode(FbxScene scene, void* pNode)
            : base(scene, pNode)
        {
            this.Name = FbxStringHelper.ReadString(FbxReadApi.Node_ReadName, _pNode);

            _childCount = FbxReadApi.Node_GetChildCount(_pNode);
            if (_childCount > 0)
            {
                _subs = new FbxNode[_childCount];
            }
        }

        /// <summary>
        /// 子节的个数
        /// </summary>
        public int ChildCount { get { return _childCount; } }

        /// <summary>
        /// Casts the native integer directly, so the native numbering must match FbxNodeType's
        /// order.
        /// </summary>
        unsafe FbxNodeType _NodeType { get { return (FbxNodeType)FbxReadApi.Node_GetAttributeType(_pNode); } }

        unsafe public int GetNodeType()
        {
            return FbxReadApi.Node_GetAttributeType(_pNode);
        }

        /// <summary>
        /// 根据下标读取子结点
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        unsafe public FbxNode GetChild(int index)
        {
            // Leaf nodes give null. An index outside 0 to ChildCount-1 throws
            // IndexOutOfRangeException.
            if (_childCount <= 0) return null;
            FbxNode sub = _subs[index];
            if (sub == null)
            {
                sub = new FbxNode(_scene, FbxReadApi.Node_GetChild(_pNode, index));
                _subs[index] = sub;
            }
            return sub;
        }

        /// <summary>
        /// 如果本节可以解释为网格，那么返回网格对象
        /// 否则，返回空值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        unsafe public static FbxMesh ReadAsMesh(FbxNode node)
        {
            // Each call builds a new FbxMesh and rereads all vertex data; nothing is cached.
            if (node._NodeType == FbxNodeType.eMesh)
            {
                return new FbxMesh(node._scene, node._pNode);
            }
            return null;
        }
    }
}
