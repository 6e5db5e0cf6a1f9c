using System.Collections.Generic;
using System.IO;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Meshes;

namespace Ralrarix.ToolLib.Tile
{
    /// <summary>
    /// 瓦片结点的索引信息(写入 *_index.json.xz 与 tileset 配置)
    /// </summary>
    public class TileInfo : TileInfoBase
    {
        /// <summary>
        /// For a group, Count is the number of meshes, while Subs can hold more names because each
        /// mesh adds its own.
        /// </summary>
        public int Count;
        /// <summary>
        /// 下级结点(文件)名称
        /// </summary>
        public string[] Subs;
        /// <summary>
        /// 下级结点的中心与半径(顶部瓦片的叶子结点使用)
        /// </summary>
        public Vector3[] SubCenters;
        public float[] SubRadii;
        /// <summary>
        /// 几何误差(BIM结点使用)
        /// </summary>
        public float GeometricError;

        public TileInfo()
        {
        }

        public TileInfo(string fileName, Box bounds, int triCount) : base(fileName, bounds, triCount)
        {
        }

        /// <summary>
        /// 由网格组创建索引信息: FileName is the group name without folder and extension, Bounds
        /// the union of the meshes, Subs every mesh's sub names in mesh order. A null or empty
        /// group gives null; callers must check for it.
        /// </summary>
        public static TileInfo CreateFromMeshGroup<T>(MeshGroup<T> group) where T : Meshes.Mesh
        {
            if (group == null || group.Meshes.Count <= 0)
            {
                return null;
            }
            string fileName = Path.GetFileNameWithoutExtension(group.Name);
            Box bounds = BoundsHelper.CalcMeshesBounds(group.Meshes);
            TileInfo info = new TileInfo(fileName, bounds, group.GetTotalTriangleCount());

            List<string> subNames = new List<string>();
            foreach (T mesh in group.Meshes)
            {
                subNames.AddRange(mesh.GetSubNames());
            }
            info.Count = group.Meshes.Count;
            info.Subs = subNames.ToArray();
            return info;
        }

        /// <summary>
        /// 把数据区域标识全部清除, 但区域范围保留.
        /// SubCenters and SubRadii become null, while Subs is written as [].
        /// </summary>
        public void ClearSubs()
        {
            Subs = new List<string>().ToArray();
            SubCenters = null;
            SubRadii = null;
            Count = 0;
        }
    }
}
