/*
 * Defines the in-memory mesh model and its array-based counterpart. MeshDataCommon keeps
 * positions, normals and texture coordinates as parallel lists indexed by vertex number, plus
 * triangles that index into them and sub-meshes that each cover a contiguous run of triangles
 * under one material name. FixedMeshData and FixedSubMeshDefine hold the same data in arrays and
 * convert to and from MeshDataCommon, and PositionData snapshots and restores the per-vertex
 * lists. Triangle corners are stored with the last two swapped relative to incoming vertex data.
 * The point-listing helpers of MeshDataCommon and SubMeshDefine swap them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Mesh
{
    /// <summary>
    /// In integer arithmetic, 65535 / 3 gives SPLIT_TRIANGLE_MAX = 21845. That is the largest
    /// triangle count whose corners still fit in one buffer of VERTEX_BUFFER_MAX vertices even when
    /// no corner is shared.
    /// </summary>
    public class Drawing3DConst
    {
        /// <summary>
        /// XNA只支持65535个顶点的缓冲，否则只能拆分成更少数量的三角形
        /// </summary>
        public const Int32 VERTEX_BUFFER_MAX = 65535;

        /// <summary>
        /// 拆分单个Mesh的最大三角形
        /// </summary>
        /// <remarks>
        /// 尽可能压榨1个VertexBuffer，以便减少DrawCount.
        /// </remarks>
        public const Int32 SPLIT_TRIANGLE_MAX = (VERTEX_BUFFER_MAX / 3);

        public const int LOD_MAX = 4;
    }

    /// <summary>
    /// The SubMesh definition of an mesh object, 
    /// it LOOKS like as an MESH OBJECT, but COMPLETE DIFFERENT.
    /// </summary>
    /// <remarks>
    /// 1. EACH SubMesh has unique vertex data, there MUST BE NOT 
    /// Index of any verts appear in another SubMesh.
    /// </remarks>
    /// <remarks>
    /// 2. DO NOT EXPORT THIS CLASS DIRECTLY, as the Uneven SubMesh 
    /// splits would break the layout of the loader code.
    /// So ONLY the class "MeshDataCommon" could be Exported to achive 
    /// this singular purpose.
    /// </remarks>
    public class SubMeshDefine
    {
        /// <summary>
        /// The parent mesh model, it contains all the data of the mesh.
        /// </summary>
        public readonly MeshDataCommon Mesh;
        /// <summary>
        /// The constructor leaves this unset; the fixed form copies it with Clone only when it is
        /// not null.
        /// </summary>
        public ColorF DiffuseColor;
        /// <summary>
        /// 该SubMesh定义所采用的材质
        /// </summary>
        public String MaterialName = "";
        /// <summary>
        /// 开始的三角形索引
        /// </summary>
        public Int32 StartTriIndex;
        /// <summary>
        /// 该SubMesh所包含的三角形数量
        /// </summary>
        public Int32 TriCount;
        /// <summary>
        /// 该SubMesh定义的包围盒区域
        /// </summary>
        public BoundingBox? Bounds;

        /// <summary>
        /// The constructor only stores the values; nothing checks that the triangle range lies
        /// inside the parent's Triangles.
        /// </summary>
        public SubMeshDefine(MeshDataCommon mesh,
            string materialName = "", int startTriIndex = 0, int triCount = 0)
        {
            this.Mesh = mesh;
            this.MaterialName = materialName;
            this.StartTriIndex = startTriIndex;
            this.TriCount = triCount;
        }

        /// <summary>
        /// Copies the material name and triangle range onto a new parent mesh; DiffuseColor and
        /// Bounds are not copied.
        /// </summary>
        public static SubMeshDefine CreateFromCopy(MeshDataCommon mesh, SubMeshDefine src)
        {
            return new SubMeshDefine(mesh, src.MaterialName, src.StartTriIndex, src.TriCount);
        }

        /// <summary>
        /// Lists StartTriIndex up to StartTriIndex + TriCount - 1; for example, start 30 and count
        /// 3 give 30, 31, 32, and a count of zero gives an empty list.
        /// </summary>
        public List<Int32> EnumTriNos()
        {
            List<int> result = new List<int>();
            for (int i = 0; i < this.TriCount; i++)
            {
                result.Add(this.StartTriIndex + i);
            }
            return result;
        }

        /// <summary>
        /// 该SubMesh的三角形编号列表，同 EnumTriNos
        /// </summary>
        public List<Int32> GetTriIndexList()
        {
            return EnumTriNos();
        }

        public BoundingBox GetBounds()
        {
            // A stored Bounds is returned directly. Otherwise the box is computed from all corner
            // points on every call and is not stored.
            if (this.Bounds != null)
            {
                return this.Bounds.Value;
            }
            return MathFHelper.CalcBoundingBox(this.GetAllMeshPoints().ToArray());
        }

        /// <summary>
        /// Yields three points per triangle in corner order V0, V2, V1, so a point shared by
        /// several triangles appears once per use. This order undoes the swap made by
        /// FromVertexData.
        /// </summary>
        public List<Vector3> GetAllMeshPoints()
        {
            List<Vector3> result = new List<Vector3>();
            foreach (var i in this.EnumTriNos())
            {
                var subset = this.Mesh.Triangles[i];
                Vector3 v0 = this.Mesh.Vertexes[subset.V0];
                Vector3 v1 = this.Mesh.Vertexes[subset.V2];//注意反转UV
                Vector3 v2 = this.Mesh.Vertexes[subset.V1];//注意反转UV
                result.Add(v0);
                result.Add(v1);
                result.Add(v2);
            }
            return result;
        }
    }

    public class MeshDataCommon
    {
        /// <summary>
        /// 模型数据的名称
        /// </summary>
        public string Name = "";
        //所有数据存储的PageFile, 如果有，则存储涉及文件IO的时候更为方便
        public string PackFile = "";
        /// <summary>
        /// 顶点数组
        /// </summary>
        public CloneList<Vector3> Vertexes = new CloneList<Vector3>();
        /// <summary>
        /// 法向量数组
        /// </summary>
        public CloneList<Vector3> Normals = new CloneList<Vector3>();
        /// <summary>
        /// 贴图坐标数组
        /// </summary>
        public CloneList<Vector2> TextureCoords = new CloneList<Vector2>();
        /// <summary>
        /// 三角形数组
        /// </summary>
        public CloneList<Triangle3> Triangles = new CloneList<Triangle3>();
        /// <summary>
        /// 材质列表
        /// </summary>
        public CloneList<MeshMaterialDefine> Materials = new CloneList<MeshMaterialDefine>();
        /// <summary>
        /// 用于渲染加速的SubMesh定义.
        /// </summary>
        public CloneList<SubMeshDefine> SubMeshes = new CloneList<SubMeshDefine>();
        /// <summary>
        /// 该Mesh的包围盒范围（Range/Bounds）
        /// </summary>
        public BoundingBox? Bounds;
        /// <summary>
        /// 该SubMesh的材质名称，在单个Mesh没有其他SubMesh的时候，它可以用于记录对应的材质
        /// </summary>
        public String MaterialName = "";        
        /// <summary>
        /// 按顶点数量拆分时的方式：0 从第一个三角形开始依次加入，超出后切换到新块；其它值 超出时把当前三角形留给新块
        /// </summary>
        public int PackType;
        /// <summary>
        /// 每个顶点的权重(LOD使用)，NaN表示该顶点固定不参与
        /// </summary>
        public double[] WeightArray;

        /// <summary>
        /// 这个主要是针对变形动画，在动画的时候，我们直接用顶点数据进行存储，
        /// 记录时直接Clone一份顶点数据，SetPositionData的时候直接颜值还原
        /// </summary>
        public PositionData GetPositionData()
        {
            return new PositionData(this);
        }

        public void SetPositionData(PositionData positionData)
        {
            // The per-vertex lists are replaced by new ones built from the snapshot. Triangles,
            // sub-meshes and Bounds are left as they are, so the snapshot has to come from a mesh
            // with the same vertex numbering.
            this.Vertexes = new CloneList<Vector3>(positionData.Vertexes);
            this.Normals = new CloneList<Vector3>(positionData.Normals);
            this.TextureCoords = new CloneList<Vector2>(positionData.TextureCoords);
        }

        public MeshDataCommon(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Uses the same V0, V2, V1 order as SubMeshDefine.GetAllMeshPoints, over every triangle,
        /// including any that lie outside all sub-meshes.
        /// </summary>
        public List<Vector3> GetAllMeshPoints()
        {
            List<Vector3> result = new List<Vector3>();          
            foreach (var i in this.Triangles)
            {
                Vector3 v0 = this.Vertexes[i.V0];
                Vector3 v1 = this.Vertexes[i.V2];//注意反转UV
                Vector3 v2 = this.Vertexes[i.V1];//注意反转UV
                result.Add(v0);
                result.Add(v1);
                result.Add(v2);
            }
            return result;
        }

        /// <summary>
        /// Returns every triangle number from 0 to Triangles.Count - 1, in a list presized to that
        /// count.
        /// </summary>
        public List<Int32> EnumTriNos()
        {
            List<int> result = new List<int>(Triangles.Count);
            for (int i = 0; i < Triangles.Count; i++)
            {
                result.Add(i);
            }
            return result;
        }

        /// <summary>
        /// 指定三角形用到的顶点编号(不重复)，按首次使用的顺序，即生成Web顶点缓冲时的顺序
        /// </summary>
        public List<int> GetVertexPageNosInTrianglesByWeb(List<int> triNos)
        {
            // used.Add returns false for a number seen before, so each vertex is listed once, in
            // the order it is first met. For example, triangles (2,0,2) and (0,5,1) give 2, 0, 5,
            // 1.
            List<int> result = new List<int>();
            HashSet<int> used = new HashSet<int>();
            for (int i = 0; i < triNos.Count; i++)
            {
                Triangle3 tri = this.Triangles[triNos[i]];
                if (used.Add(tri.V0))
                    result.Add(tri.V0);
                if (used.Add(tri.V1))
                    result.Add(tri.V1);
                if (used.Add(tri.V2))
                    result.Add(tri.V2);
            }
            return result;
        }

        /// <summary>
        /// 指定三角形用到的顶点编号(不重复)，从小到大
        /// </summary>
        public List<int> GetVertexPageNosInTriangles(List<int> triNos)
        {
            List<int> result = GetVertexPageNosInTrianglesByWeb(triNos);
            // Sorts the same distinct numbers; for example, 2, 0, 5, 1 becomes 0, 1, 2, 5.
            result.Sort();
            return result;
        }

        /// <summary>
        /// 用指定的三角形构建新的网格：sub-meshes are rebuilt per material as in
        /// MeshCreateHelper.CreateMeshFromSubSetNos, vertices renumbered from 0; the materials
        /// list is shared.
        /// </summary>
        public MeshDataCommon PackMesh(List<int> triNos)
        {
            // Only membership matters here; triangle order in the result follows the source
            // sub-mesh ranges, not the order of this list.
            IntHashSet triNoSet = new IntHashSet();
            for (int i = 0; i < triNos.Count; i++)
            {
                triNoSet.Add(triNos[i]);
            }
            MeshDataCommon result = MeshCreateHelper.CreateMeshFromSubSetNos(this, triNoSet, true);
            result.Materials = this.Materials;
            result.PackType = this.PackType;
            return result;
        }

        /// <summary>
        /// 重合顶点分组：每组为坐标完全相同的2个以上顶点的编号(从小到大)
        /// </summary>
        public List<List<int>> PrepareHelperForGenOverlapVertex()
        {
            // Positions are keyed by their exact X, Y and Z float values, so points that differ
            // only by rounding land in separate groups.
            Dictionary<Tuple<float, float, float>, List<int>> groups = new Dictionary<Tuple<float, float, float>, List<int>>();
            List<List<int>> result = new List<List<int>>();
            for (int i = 0; i < this.Vertexes.Count; i++)
            {
                Vector3 v = this.Vertexes[i];
                var key = Tuple.Create(v.X, v.Y, v.Z);
                List<int> group;
                if (!groups.TryGetValue(key, out group))
                {
                    group = new List<int>();
                    groups.Add(key, group);
                    // Each group joins the result when it is first created, so groups appear in
                    // order of their lowest vertex number and list their vertices in ascending
                    // order.
                    result.Add(group);
                }
                group.Add(i);
            }
            // Single-vertex groups are dropped only at the end; for example, positions P, Q, P, P
            // give the one group 0, 2, 3.
            result.RemoveAll(g => g.Count < 2);
            return result;
        }

        /// <summary>
        /// 缩放模型尺寸，以适应视图大小。
        /// </summary>
        /// <param name="scaleTo"></param>
        /// <returns></returns>
        public bool ScaleMesh(float scaleTo)
        {
            // A factor that Math2.NearEqual finds within 1e-13 of 1 is skipped; the method returns
            // true either way.
            if (Math2.NearEqual(scaleTo, 1.0, 1e-13))
            {
                return true;
            }
            int vertexCount = this.Vertexes.Count;
            for (int i = 0; i < vertexCount; i++)
            {
                // Each position is scaled about the origin. Normals and the cached Bounds are not
                // touched, so CalcRange has to run again to get fresh bounds.
                Vector3 dataItem = this.Vertexes[i];
                dataItem *= scaleTo;
                this.Vertexes[i] = dataItem;
            }
            return true;
        }

        public BoundingBox CalcRange()
        {
            // Also stores the box in Bounds, which FixedMeshData.FromMeshDataCommon later carries
            // over.
            this.Bounds = MathFHelper.CalcBoundingBox(this.Vertexes.ToArray());
            return this.Bounds.Value;
        }

        public void CalculateNormal()
        {
            // Triangles are flattened to an index array for MathFHelper.CalcNormals, and its
            // result replaces Normals outright, discarding any previous normals.
            var indexes = Triangle3.ToIndexArray(this.Triangles.ToArray());
            this.Normals = new CloneList<Vector3>(MathFHelper.CalcNormals(this.Vertexes.ToArray(), indexes));            
        }

        public List<BoundingBox> CalculateSubMeshRange()
        {
            // Produces one box per sub-mesh, in SubMeshes order.
            List<BoundingBox> ranges = new List<BoundingBox>();
            var indexes = Triangle3.ToIndexArray(this.Triangles.ToArray());
            var verts = this.Vertexes.ToArray();
            //逐个SubMesh进行范围计算
            for (int i = 0; i < this.SubMeshes.Count; i++)
            {
                // For example, StartTriIndex 10 and TriCount 4 cover index positions 30 to 41. The
                // box is only returned and is not stored in the sub-mesh's Bounds.
                var subMesh = this.SubMeshes[i];
                // Start and count are positions in the index array shared by every sub-mesh, 3 per
                // triangle.
                var subBounds = MathFHelper.CalcBoundingBoxIndexed(verts, indexes, subMesh.StartTriIndex * 3, subMesh.TriCount * 3);
                ranges.Add(subBounds);
            }
            return ranges;
        }

        public void CopyTriangleAndSubMeshes(MeshDataCommon srcMesh)
        {
            // Vertex lists are not touched, so srcMesh's triangles have to index vertices that
            // match this mesh's own lists.
            this.Triangles = new CloneList<Triangle3>(srcMesh.Triangles);
            this.SubMeshes.Clear();
            foreach (var subMesh in srcMesh.SubMeshes)
            {
                // Each copy is re-parented to this mesh through CreateFromCopy, which drops
                // DiffuseColor and Bounds.
                this.SubMeshes.Add(SubMeshDefine.CreateFromCopy(this, subMesh));
            }
        }

        public static MeshDataCommon FromVertexData(VertexData vertexData)
        {
            // The result has an empty name and no materials.
            MeshDataCommon result = new MeshDataCommon("");
            result.Vertexes = new CloneList<Vector3>(vertexData.Positions);
            result.Normals = new CloneList<Vector3>(vertexData.Normals);
            result.TextureCoords = new CloneList<Vector2>(vertexData.Uvs);
            //生成三角形索引
            for (int i = 0; i < vertexData.Indices.Count; i+=3)
            {
                // Corners 1 and 2 are swapped: indices 4, 5, 6 become V0=4, V1=6, V2=5, and
                // GetAllMeshPoints reads them back as 4, 5, 6.
                Triangle3 subSet = new Triangle3();
                subSet.V0 = vertexData.Indices[i + 0];
                subSet.V1 = vertexData.Indices[i + 2];
                subSet.V2 = vertexData.Indices[i + 1];
                result.Triangles.Add(subSet);
            }
            SubMeshDefine subMesh = new SubMeshDefine(result);
            subMesh.StartTriIndex = 0;
            // One sub-mesh with an empty material name covers every triangle; both the loop and
            // this count expect Indices.Count to be a multiple of three.
            subMesh.TriCount = vertexData.Indices.Count / 3;
            result.SubMeshes.Add(subMesh);
            // The normals copied from vertexData above are replaced here by normals recomputed
            // from positions and triangles.
            result.CalculateNormal();
            return result;
        }

        public class PositionData
        {
            public readonly List<Vector3> Vertexes;
            public readonly List<Vector3> Normals;
            public readonly List<Vector2> TextureCoords;

            public PositionData(MeshDataCommon meshData)
            {
                // The snapshot holds its own lists, so adding or replacing entries in the mesh's
                // lists afterwards doesn't change it.
                this.Vertexes = new List<Vector3>(meshData.Vertexes);
                this.Normals = new List<Vector3>(meshData.Normals);
                this.TextureCoords = new List<Vector2>(meshData.TextureCoords);
            }

            public PositionData(List<Vector3> vertexes, List<Vector3> normals, List<Vector2> textureCoords)
            {
                // Takes copies of the given lists, so the caller can change those lists without
                // affecting the snapshot.
                this.Vertexes = new List<Vector3>(vertexes);
                this.Normals = new List<Vector3>(normals);
                this.TextureCoords = new List<Vector2>(textureCoords);
            }
        }
    }

    /// <summary>
    /// 固定长度的数据（二进制IO）
    /// </summary>
    public class FixedSubMeshDefine
    {
        public ColorF DiffuseColor;
        public String MaterialName = "";
        public Int32 StartTriIndex;
        public Int32 TriCount;
        public BoundingBox? Bounds;

        public FixedSubMeshDefine()
        {
        }

        /// <summary>
        /// 构建一个固定尺寸长度的结构。
        /// </summary>
        /// <param name="subMesh"></param>
        public FixedSubMeshDefine(SubMeshDefine subMesh)
        {
            // DiffuseColor is copied through Clone only when present; otherwise it stays unset.
            if (subMesh.DiffuseColor != null)
            {
                this.DiffuseColor = subMesh.DiffuseColor.Clone();
            }
            this.MaterialName = subMesh.MaterialName;
            this.StartTriIndex = subMesh.StartTriIndex;
            this.TriCount = subMesh.TriCount;
            if (subMesh.Bounds.HasValue)
            {
                this.Bounds = subMesh.Bounds.Value;
            }
        }

        /// <summary>
        /// Unlike SubMeshDefine.GetBounds, no box is computed here; without stored bounds, a
        /// default BoundingBox is returned.
        /// </summary>
        public BoundingBox GetBounds()
        {
            if (this.Bounds != null)
            {
                return this.Bounds.Value;
            }
            return new BoundingBox();
        }

        /// <summary>
        /// Reverses the constructor above, attaching the new sub-mesh to mesh and cloning the
        /// colour when present.
        /// </summary>
        public SubMeshDefine ToSubMeshDefine(MeshDataCommon mesh)
        {
            SubMeshDefine result = new SubMeshDefine(mesh);
            if (this.DiffuseColor != null)
            {
                result.DiffuseColor = this.DiffuseColor.Clone();
            }
            result.MaterialName = this.MaterialName;
            result.StartTriIndex = this.StartTriIndex;
            result.TriCount = this.TriCount;
            if (this.Bounds.HasValue)
            {
                result.Bounds = this.Bounds.Value;
            }
            return result;
        }
    }

    /// <summary>
    /// 存储网格模型的定长数据结构
    /// </summary>
    public class FixedMeshData
    {
        public string Name = "";
        public Vector3Array Vertexes;
        /// <summary>
        /// 法向量数组
        /// </summary>
        public Vector3Array Normals;
        /// <summary>
        /// 贴图坐标数组
        /// </summary>
        public Vector2Array TextureCoords;
        /// <summary>
        /// 三角形数组
        /// </summary>
        public Triangle3Array Triangles;
        /// <summary>
        /// 材质列表
        /// </summary>
        public MeshMaterialDefine[] Materials;
        /// <summary>
        /// 用于渲染加速的SubMesh定义.
        /// </summary>
        public FixedSubMeshDefine[] SubMeshes;

        public BoundingBox? Bounds;     
        
        public MeshDataCommon ToMeshDataCommon()
        {
            // Materials and Bounds are not carried back into the result, although
            // FromMeshDataCommon writes both. Null Normals leave the result's normal list empty.
            MeshDataCommon result = new MeshDataCommon("");
            result.Name = this.Name;
            result.Vertexes = new CloneList<Vector3>(Vertexes.ToElementArray());
            if (Normals != null)
            {
                result.Normals = new CloneList<Vector3>(Normals.ToElementArray());
            }
            result.TextureCoords = new CloneList<Vector2>(TextureCoords.ToElementArray());
            result.Triangles = new CloneList<Triangle3>(Triangles.ToElementArray());
            // The sub-meshes are rebuilt with result as their parent mesh.
            result.SubMeshes = new CloneList<SubMeshDefine>(ToSubMeshDefine(SubMeshes, result));
            return result;
        }

        public static FixedMeshData FromMeshDataCommon(MeshDataCommon mesh)
        {
            FixedMeshData result = new FixedMeshData();
            result.Name = mesh.Name;
            // Vector lists are flattened to float arrays, and triangles to index arrays, before
            // being wrapped in the typed array classes.
            result.Vertexes = new Vector3Array(TypeArrayHelper.Vector3ToFloat(mesh.Vertexes.ToArray()));
            if (mesh.Normals != null)
            {
                result.Normals = new Vector3Array(TypeArrayHelper.Vector3ToFloat(mesh.Normals.ToArray()));
            }
            result.TextureCoords = new Vector2Array(TypeArrayHelper.Vector2ToFloat(mesh.TextureCoords.ToArray()));
            result.Triangles = new Triangle3Array(Triangle3.ToIndexArray(mesh.Triangles.ToArray()));
            // The materials array is a new array, but it holds the same material objects.
            result.Materials = new List<MeshMaterialDefine>(mesh.Materials).ToArray();
            result.SubMeshes = FromSubMeshDefine(mesh.SubMeshes);
            if (mesh.Bounds.HasValue)
            {
                result.Bounds = mesh.Bounds.Value;
            }
            return result;
        }

        /// <summary>
        /// Produces one fixed mesh per input, in input order.
        /// </summary>
        public static List<FixedMeshData> FromMeshDataCommonArray(List<MeshDataCommon> meshes)
        {
            List<FixedMeshData> result = new List<FixedMeshData>();
            foreach (var i in meshes)
            {
                result.Add(FromMeshDataCommon(i));
            }
            return result;
        }

        public static FixedSubMeshDefine[] FromSubMeshDefine(List<SubMeshDefine> subMeshes)
        {
            List<FixedSubMeshDefine> result = new List<FixedSubMeshDefine>();
            foreach (var i in subMeshes)
            {
                result.Add(new FixedSubMeshDefine(i));
            }
            return result.ToArray();
        }

        public static List<SubMeshDefine> ToSubMeshDefine(FixedSubMeshDefine[] fixedSubMeshes, MeshDataCommon mesh)
        {
            List<SubMeshDefine> result = new List<SubMeshDefine>();
            foreach (var i in fixedSubMeshes)
            {
                result.Add(i.ToSubMeshDefine(mesh));
            }
            return result;
        }

        public List<Vector3> GetAllMeshPoints()
        {
            List<Vector3> result = new List<Vector3>();
            // Unlike the in-memory types, corners come out in stored order V0, V1, V2.
            for (int i = 0; i < this.Triangles.Count; i++)
			{
                Triangle3 subset = this.Triangles[i];
                result.Add(this.Vertexes[subset.V0]);
                result.Add(this.Vertexes[subset.V1]);
                result.Add(this.Vertexes[subset.V2]);
            }
            return result;
        }

        /// <summary>
        /// 缩放模型尺寸，以适应视图大小。
        /// </summary>
        /// <param name="scaleTo"></param>
        /// <returns></returns>
        public bool ScaleMesh(float scaleTo)
        {
            return true;
        }
    }
}
