/*
 * Turns dsx2 and dsx3 mesh streams into FixedMeshData plus a material list. LoadOneDsxMesh reads
 * the shared head: a version, a flag and the mesh name, then the position, triangle and UV blocks,
 * each after an int marker. It also fills in one placeholder sub-mesh spanning all triangles. The
 * dsx3 path then reads a normal block, and both paths finish with ReadSubMeshAndMaterial, which
 * replaces the sub-meshes, collects materials and reads optional bounding boxes. Reads must follow
 * the stream order exactly, since no block is located by its marker, and normals missing from the
 * stream are computed from positions and triangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.ToolLib.MeshData
{
    /// <summary>
    /// Mesh数据读取器
    /// </summary>
    public class MeshDataReader
    {
        /// <summary>
        /// 从dsx3文件读取网格数据
        /// </summary>
        public static FixedMeshData LoadDsx3DataFromFile(string fileName,out List<MeshMaterialDefine> materails,bool autoReverseZCoord=true)
        {
            // The out list is assigned before any early return, so a caller gets an empty list
            // when the file data cannot be read.
            materails = new List<MeshMaterialDefine>();

            var data= StorageHelper.ReadFileData(fileName);
            if (data == null)
                return null;

            return LoadDsx3Data(new MemoryBinaryReader(data),out materails,autoReverseZCoord);
        }

        public static FixedMeshData LoadDsx4Data(MemoryBinaryReader reader,out List<MeshMaterialDefine> materails)
        {
            // dsx4 data is read exactly as dsx3, with Z reversal forced on.
            return LoadDsx3Data(reader,out materails,true);
        }

        /// <summary>
        ///  从dsx3文件读取网格数据
        /// </summary>
        public static FixedMeshData LoadDsx3Data(MemoryBinaryReader reader, out List<MeshMaterialDefine> materails, bool autoReverseZCoord=true)
        {
            materails = new List<MeshMaterialDefine>();
            if (reader == null)
                return null;

            // Positions have Z negated when autoReverseZCoord is set, but triangle winding is kept
            // as stored, unlike the dsx2 path.
            var meshData = LoadOneDsxMesh(reader,false,autoReverseZCoord,false);
            if (meshData == null)
                return null;


            //法线数据块
            int pos = reader.ReadInt32();
            // The normal block is prefixed by its byte length, 12 bytes per normal; the marker int
            // before it is read only to move past it.
            int nNormalLen = reader.ReadInt32()/12;

            if (nNormalLen > 0)
            {
                if (nNormalLen > (reader.BaseStream.Length - reader.BaseStream.Position) / 12)
                    throw new System.IO.EndOfStreamException();
                var normalData= reader.ReadFloats(nNormalLen * 3);
                // When the Z reversal flag is set, normals have their X and Y components negated,
                // not Z.
                if(autoReverseZCoord)
                    ReverseNormal(normalData);

                meshData.Normals = new Vector3Array(normalData);
            }
            else
            {
                // A zero or negative length means no stored normals, so they are computed from
                // positions and triangles instead.
                meshData = CalcMeshNormal(meshData);
            }

            // This must run after the normal block, because sub-meshes and materials follow it in
            // the stream.
            ReadSubMeshAndMaterial(reader, meshData, out materails);


            return meshData;
        }


        private static FixedMeshData CalcMeshNormal(FixedMeshData meshData)
        {
            if (meshData == null)
                return meshData;
            // Existing non-empty normals are kept; only missing or empty ones are computed.
            if (meshData.Normals != null && meshData.Normals.Count > 0)
                return meshData;

            float[] calculatedNormal = MathFHelper.CalcNormalsFloat(meshData.Positions.Data, meshData.Triangles.Data);

            meshData.Normals = new Vector3Array(calculatedNormal);
            return meshData;
        }

        /// <summary>
        ///  从dsx2文件读取网格数据
        /// </summary>
        public static FixedMeshData LoadDsx2Data(MemoryBinaryReader reader, out List<MeshMaterialDefine> materails,bool autoCalcNormal=true)
        {
            materails = new List<MeshMaterialDefine>();
            if (reader == null)
                return null;

            // Only the first two arguments are passed, so Z reversal and triangle winding reversal
            // both take their default of true.
            var meshData =LoadOneDsxMesh(reader,autoCalcNormal);
            if (meshData == null)
                return null;

            ReadSubMeshAndMaterial(reader, meshData, out materails);

            // Neither LoadOneDsxMesh nor ReadSubMeshAndMaterial sets Normals, so on this path the
            // normals are always computed.
            if (meshData.Normals == null)
            {
                meshData = CalcMeshNormal(meshData);
            }

            return meshData;
        }


        private static void ReverseZCoord(float[] data)
        {
            int n = data.Length;
            // Steps over x, y, z triples and negates each third value, mirroring positions across
            // the XY plane; the array length should be a multiple of three.
            for (int i = 0; i < n; i += 3)
            {
                data[i + 2] = -data[i + 2];
            }
        }

        private static void ReverseNormal(float[] data)
        {
            int n = data.Length;
            for (int i = 0; i < n; i += 3)
            {
                data[i] = -data[i];
                data[i + 1] = -data[i + 1];
            }
        }

        /// <summary>
        /// Swaps the second and third index of each triangle, which flips its winding: (0, 1, 2)
        /// becomes (0, 2, 1).
        /// </summary>
        private static void ReverseTriangleOrder(int[] data)
        {
            int n = data.Length;
            for (int i = 0; i < n; i += 3)
            {
                int tempV = data[i + 2];
                data[i + 2] = data[i + 1];
                data[i + 1] = tempV;
            }
        }

        /// <summary>
        /// 从dsx文件读取单个网格数据
        /// </summary>
        public static FixedMeshData LoadOneDsxMesh(MemoryBinaryReader reader,bool autoCalcNormal = true,bool autoReverseZCoord=true,bool reverseTriOrder=true)
        {
            if (reader == null)
                return null;

            FixedMeshData meshData = new FixedMeshData();
            //版本信息
            int version = reader.ReadInt32();
            // The version and flag values are consumed to advance the stream; neither one changes
            // how the rest is parsed.
            int clearOldData = reader.ReadInt32();

            //meshInfo
            string meshName = MeshBinaryReaderHelper.ReadStringBlock(reader);


            //顶点数据块
            int pos = reader.ReadInt32();
            //读取顶点坐标
            float[] vertices = MeshBinaryReaderHelper.ReadVector3FloatArray(reader);
            if(autoReverseZCoord)
                ReverseZCoord(vertices);

            meshData.Positions = new Vector3Array(vertices);

            //三角形数据块
            pos = reader.ReadInt32();
            //读取三角形
            meshData.Triangles =MeshBinaryReaderHelper.ReadTriangle3Array(reader);
            if(reverseTriOrder)
                ReverseTriangleOrder(meshData.Triangles.Data);

            //UV数据块
            pos = reader.ReadInt32();
            meshData.Uvs = MeshBinaryReaderHelper.ReadVector2Array(reader);

            // One sub-mesh named after the mesh covers every triangle. ReadSubMeshAndMaterial
            // overwrites it with the stored list, even when that list is empty.
            List<FixedSubMeshDefine> subMeshes = new List<FixedSubMeshDefine>();
            FixedSubMeshDefine sub = new FixedSubMeshDefine();
            sub.MaterialName = meshName;
            sub.StartTriIndex = 0;
            sub.TriCount = meshData.Triangles.Count;
            subMeshes.Add(sub);
            meshData.SubMeshes = subMeshes.ToArray();

            return meshData;
        }

        private static FixedMeshData ReadSubMeshAndMaterial(MemoryBinaryReader reader, FixedMeshData meshData, out List<MeshMaterialDefine> materails,bool autoCalcNormal=true)
        {
            materails = new List<MeshMaterialDefine>();
            if (reader == null)
                return null;
            if (meshData == null)
                return null;

            //子网格集合
            List<FixedSubMeshDefine> subMeshes = new List<FixedSubMeshDefine>();
            // Each sub-mesh record is a name string block, a start triangle index and a triangle
            // count. A zero or negative count gives an empty array.
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                FixedSubMeshDefine subMesh = new FixedSubMeshDefine();
                subMesh.MaterialName = MeshBinaryReaderHelper.ReadStringBlock(reader);
                subMesh.StartTriIndex = reader.ReadInt32();
                subMesh.TriCount = reader.ReadInt32();

                subMeshes.Add(subMesh);
            }
            meshData.SubMeshes = subMeshes.ToArray();

            //材质集合
            n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                MeshMaterialDefine mm = new MeshMaterialDefine();

                mm.Name = MeshBinaryReaderHelper.ReadStringBlock(reader);
                mm.TextureFile = MeshBinaryReaderHelper.ReadStringBlock(reader);

                // Ambient is read only to keep the stream aligned with the fields that follow; it
                // is not stored. Each material record is two string blocks, four 16-byte colours
                // and a float.
                var ambient = MeshBinaryReaderHelper.ReadColor(reader);
                mm.DiffuseColor = MeshBinaryReaderHelper.ReadColor(reader);
                mm.EmissiveColor = MeshBinaryReaderHelper.ReadColor(reader);
                mm.SpecularColor = MeshBinaryReaderHelper.ReadColor(reader);
                mm.Power = reader.ReadSingle();

                materails.Add(mm);
              
            }

            try
            {
                // The bounds section is optional and is read only if bytes remain: first the
                // whole-mesh box, then one box per sub-mesh in sub-mesh order. Any exception is
                // swallowed, so a short section can leave Bounds set on the mesh and on only some
                // sub-meshes.
                if (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    meshData.Bounds = ReadBoundingBox(reader);

                    List<BoundingBox> subBounds = new List<BoundingBox>();

                    for (int i = 0; i < meshData.SubMeshes.Length; i++)
                    {
                        meshData.SubMeshes[i].Bounds = ReadBoundingBox(reader);
                    }
                }
            }
            catch (Exception)
            { 
                //可能版本错误的情况
            }

            return meshData;
        }

        /// <summary>
        /// Reads six floats, 24 bytes in all: Min X, Y, Z, then Max X, Y, Z.
        /// </summary>
        private static BoundingBox ReadBoundingBox(MemoryBinaryReader reader)
        {
            BoundingBox bb = new BoundingBox();
            bb.Min.X = reader.ReadSingle();
            bb.Min.Y = reader.ReadSingle();
            bb.Min.Z = reader.ReadSingle();

            bb.Max.X = reader.ReadSingle();
            bb.Max.Y = reader.ReadSingle();
            bb.Max.Z = reader.ReadSingle();
            return bb;
        }
    }
}
