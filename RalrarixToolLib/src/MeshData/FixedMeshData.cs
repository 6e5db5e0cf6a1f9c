using System.Collections.Generic;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;

namespace Ralrarix.ToolLib.MeshData
{
    /// <summary>
    /// Mesh子网格定义
    /// </summary>
    public class FixedSubMeshDefine
    {
        public string MaterialName = "";


        /// <summary>
        /// 起始三角形索引
        /// </summary>
        public int StartTriIndex;

        /// <summary>
        /// 三角形数量
        /// </summary>
        public int TriCount;

        /// <summary>
        /// 材质颜色
        /// </summary>
        public ColorF DiffuseColor;

        /// <summary>
        /// 子网格包围盒
        /// </summary>
        public BoundingBox? Bounds;


        /// <summary>
        /// When no bounds were loaded, returns an empty BoundingBox.
        /// </summary>
        public BoundingBox GetBounds()
        {
            if (Bounds.HasValue)
            {
                return Bounds.Value;
            }
            return new BoundingBox();
        }
    }

    /// <summary>
    /// 网格数据
    /// </summary>
    public class FixedMeshData
    {
        /// <summary>
        /// Mesh名称
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 顶点坐标数组
        /// </summary>
        public Vector3Array Positions;

        /// <summary>
        /// 顶点法向量数组
        /// </summary>
        public Vector3Array Normals;

        /// <summary>
        /// 顶点纹理坐标数组
        /// </summary>
        public Vector2Array Uvs;

        /// <summary>
        /// 三角形集合
        /// </summary>
        public Triangle3Array Triangles;

        /// <summary>
        /// 材质数组
        /// </summary>
        public MeshMaterialDefine[] Materials;

        /// <summary>
        /// 子网格定义
        /// </summary>
        public FixedSubMeshDefine[] SubMeshes;

        /// <summary>
        /// 包围盒
        /// </summary>
        public BoundingBox? Bounds;



        /// <summary>
        /// Returns three points per triangle, so shared vertices show up once for each triangle
        /// that uses them.
        /// </summary>
        public List<Vector3> GetAllMeshPoints()
        {
            List<Vector3> vList = new List<Vector3>();

            for (int i = 0; i < Triangles.Count; i++)
            {
                Triangle3 tri = Triangles[i];

                vList.Add(Positions[tri.V0]);
                vList.Add(Positions[tri.V1]);
                vList.Add(Positions[tri.V2]);
            }

            return vList;
        }

        /// <summary>
        /// Changes nothing and always returns true.
        /// </summary>
        public bool ScaleMesh(float scaleTo)
        {
            return true;
        }
    }
}
