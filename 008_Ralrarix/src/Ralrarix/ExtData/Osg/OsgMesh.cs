using System.Collections.Generic;
using System.IO;

using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// Lod结构数据
    /// 带纹理、有坐标信息
    /// 采用 triangle vertex image 四个独立表示
    /// 支持分层处理
    /// </summary>
    class OsgMesh
    {
        /// <summary>
        /// 在高分辨率下的信息
        /// </summary>
        public Point3 Center;
        /// <summary>
        /// 在高分辨率下的信息
        /// </summary>
        public double Radius;
        /// <summary>
        /// 分辨率分级数组
        /// [min, max]
        /// </summary>
        public float[] RangeList;
        private string[] _rangeDataList;
        public string[] RangeDataList
        {
            get { return this._rangeDataList; }
            set { this._rangeDataList = value; }
        }
        /// <summary>
        /// 三角形数组
        /// </summary>
        public Triangle3[] Triangles;
        /// <summary>
        /// 顶点数组
        /// </summary>
        public Vector3[] Vertexes;
        /// <summary>
        /// 映射坐标（归一化：0-1）
        /// </summary>
        public Vector2[] TextureCoords;
        /// <summary>
        /// 图像数据
        /// </summary>
        public string TextureFileName = "";
        public byte[] TextureData;

        /// <summary>
        /// 显式释放存储的所有数据
        /// </summary>
        public void Dispose()
        {
            RangeDataList = null;
            Triangles = null;
            Vertexes = null;
            TextureCoords = null;
            TextureData = null;
        }

        public OsgMesh Clone()
        {
            // A shallow copy: the arrays are shared with the original, so Translate on the clone
            // changes this mesh's vertices too.
            return new OsgMesh
            {
                Center = Center,
                Radius = Radius,
                RangeList = RangeList,
                _rangeDataList = _rangeDataList,
                Triangles = Triangles,
                Vertexes = Vertexes,
                TextureCoords = TextureCoords,
                TextureFileName = TextureFileName,
                TextureData = TextureData
            };
        }

        /// <summary>
        /// 移动Mesh
        /// </summary>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        /// <param name="zOffset"></param>
        public void Translate(float xOffset, float yOffset, float zOffset)
        {
            // Changes the vertices in place. The cached _bounds is not reset, so a Bounds read
            // earlier keeps its old value.
            for (int i = 0; i < Vertexes.Length; i++)
            {
                Vector3 tmp = Vertexes[i];
                tmp.X = tmp.X + xOffset;
                tmp.Y = tmp.Y + yOffset;
                tmp.Z = tmp.Z + zOffset;
                Vertexes[i] = tmp;
            }
            // Center is the high-resolution centre and moves with the vertices; Radius is
            // unchanged.
            Center.X += xOffset;
            Center.Y += yOffset;
            Center.Z += zOffset;
        }

        public bool IsEmptyData()
        {
            if (this.Triangles == null || this.Vertexes == null
                || this.TextureCoords == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否是叶子节点
        /// </summary>
        /// <returns></returns>
        public bool IsLeaf()
        {
            // A leaf means no sub-file list at all. An empty array still counts as not a leaf
            // here.
            return (RangeDataList == null);
        }

        /// <summary>
        /// 获得子节点的所有的文件名，无后缀
        /// </summary>
        /// <returns></returns>
        public List<string> GetSubNamesWidthoutSuffix()
        {
            string[] subNames = RangeDataList;
            List<string> names = new List<string>();
            if (subNames != null)
            {
                for (int i = 0; i < subNames.Length; i++)
                {
                    names.Add(Path.GetFileNameWithoutExtension(subNames[i]));
                }
            }
            return names;
        }

        private Box _bounds;
        /// <summary>
        /// 坐标包围盒范围
        /// </summary>
        public Box Bounds
        {
            get
            {
                if (_bounds == null)
                {
                    // Computed once on first access and cached from then on.
                    _bounds = TopHelper.CalcBounds(Vertexes);
                }
                return _bounds;
            }
        }
    }
}
