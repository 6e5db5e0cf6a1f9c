namespace Ralrarix.ToolLib.MeshData
{
    public class Drawing3DConst
    {
        /// <summary>
        /// 顶点数量最大值
        /// </summary>
        public const int VERTEX_BUFFER_MAX = 65535;

        /// <summary>
        /// 分割三角形面的数量， VERTEX_BUFFER_MAX/3
        /// </summary>
        public const int SPLIT_TRIANGLE_MAX = 21845; 

        /// <summary>
        /// LOD层次
        /// </summary>
        public const int LOD_MAX = 4;
    }
}
