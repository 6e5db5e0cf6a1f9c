/*
 * A textured level-of-detail mesh node that adds resolution ranges, child data file names and
 * texture bytes to Mesh. A null RangeDataList marks a leaf, and otherwise each entry names a child
 * that GetSubNames turns into a name without extension. Clone makes a shallow copy that shares
 * every array, and Dispose drops the extra references before the base release.
 */
using System.Collections.Generic;
using System.IO;

using Ralrarix.ToolLib.Meshes;

namespace IxneVex.Tile
{
    /// <summary>
    /// Lod结构数据
    /// 带纹理、有坐标信息
    /// 采用 triangle vertex image 四个独立表示
    /// 支持分层处理
    /// </summary>
    public class TileMesh : Mesh
    {
        /// <summary>
        /// 分辨率分级数组
        /// [min, max]
        /// </summary>
        public float[] RangeList;
        /// <summary>
        /// Null for a leaf node; IsLeaf, GetSubNames and TileMeshGroup all test it through the
        /// RangeDataList property.
        /// </summary>
        private string[] _rangeDataList;
        public string[] RangeDataList
        {
            get { return this._rangeDataList; }
            set { this._rangeDataList = value; }
        }
        /// <summary>
        /// 图像数据
        /// </summary>
        public string TextureFileName = "";
        public byte[] TextureData;

        /// <summary>
        /// 显式释放存储的所有数据
        /// </summary>
        public new void Dispose()
        {
            RangeDataList = null;
            TextureData = null;
            base.Dispose();
        }

        /// <summary>
        /// Copies references only, so the clone and the original share the same arrays, and a write
        /// into one array shows in both.
        /// </summary>
        public TileMesh Clone()
        {
            return new TileMesh
            {
                Center = Center,
                Radius = Radius,
                RangeList = RangeList,
                _rangeDataList = _rangeDataList,
                Triangles = Triangles,
                Positions = Positions,
                Normals = Normals,
                Uvs = Uvs,
                TextureFileName = TextureFileName,
                TextureData = TextureData
            };
        }

        /// <summary>
        /// 判断是否是叶子节点
        /// </summary>
        /// <returns></returns>
        public override bool IsLeaf()
        {
            // An empty but non-null array still counts as a non-leaf here.
            return (RangeDataList == null);
        }

        /// <summary>
        /// 获得子节点的所有的文件名，无后缀
        /// </summary>
        /// <returns></returns>
        public override List<string> GetSubNames()
        {
            string[] subNames = RangeDataList;
            List<string> names = new List<string>();
            if (subNames != null)
            {
                for (int i = 0; i < subNames.Length; i++)
                {
                    // Drops both the directory and the last extension, for example "a/b.c.osgb"
                    // gives "b.c".
                    names.Add(Path.GetFileNameWithoutExtension(subNames[i]));
                }
            }
            return names;
        }
    }
}
