/*
 * Serializes a mesh's geometry into a tagged binary block, and provides helpers that order meshes
 * by size and collect the materials their submeshes use. MeshToBytes writes each section as an int
 * type tag from MeshBinaryWriterHelper, followed by that helper's length-prefixed data: material
 * name, vertices, triangles, texture coordinates, then normals. LodExportHelper uses the two
 * comparers to sort split meshes. The material helpers match submesh material names against a
 * material list by name.
 */
using System;
using System.Collections.Generic;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using System.IO;
using MathUtil = System.Math;

namespace Ralrarix.ToolLib.Mesh
{
	class DsxMeshSerializer : MeshBinaryWriterHelper
	{
		/// <summary>
		/// Sections are written in a fixed order, each tag followed by its data, so a reader has to
		/// consume them in this same sequence.
		/// </summary>
		public static byte[] MeshToBytes(MeshDataCommon mesh)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);

			writer.Write(0); //预留给总长度
			//写材质名称
            writer.Write(MaterialNameType);
			WriteStringBlock(writer, mesh.MaterialName);

			writer.Write(VertexType);
			WriteVector3Array(writer, mesh.Vertexes.ToArray());
			writer.Write(TriangleType);
			WriteTriangle3Array(writer, mesh.Triangles.ToArray());
			writer.Write(VertexTextureCoordType);
			WriteVector2Array(writer, mesh.TextureCoords.ToArray());

            // write normal
            writer.Write(NormalType);
            WriteVector3Array(writer, mesh.Normals.ToArray());

			return stream.ToArray();
		}

		/// <summary>
		/// Orders by vertex count and breaks ties by triangle count, both ascending; e.g. (100 v,
		/// 60 t) sorts after (100 v, 50 t) and before (120 v, 10 t).
		/// </summary>
		public class ComparerVertex : IComparer<MeshDataCommon>
		{
			public int Compare(MeshDataCommon x, MeshDataCommon y)
			{
				if (x.Vertexes.Count != y.Vertexes.Count)
				{
					return x.Vertexes.Count.CompareTo(y.Vertexes.Count);
				}
				return x.Triangles.Count.CompareTo(y.Triangles.Count);
			}
		}

		/// <summary>
		/// Mirror of ComparerVertex: triangle count first, with vertex count breaking ties, both
		/// ascending.
		/// </summary>
		public class ComparerTriangle : IComparer<MeshDataCommon>
		{
			public int Compare(MeshDataCommon x, MeshDataCommon y)
			{
				if (x.Triangles.Count != y.Triangles.Count)
				{
					return x.Triangles.Count.CompareTo(y.Triangles.Count);
				}
				return x.Vertexes.Count.CompareTo(y.Vertexes.Count);
			}
		}

        /// <summary>
        /// 获取meshes所用的所有material
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static HashSet<string> GetAllUsedMaterialNames(List<MeshDataCommon> meshes)
        {
            HashSet<string> usedMatNames = new HashSet<string>();

            foreach (MeshDataCommon mesh in meshes)
            {
                foreach (SubMeshDefine subMesh in mesh.SubMeshes)
                {
                    // Submeshes with a null or empty material name are skipped, and the set
                    // removes duplicates, so a name shared by several submeshes appears once.
                    if (!string.IsNullOrEmpty(subMesh.MaterialName))
                    {
                        usedMatNames.Add(subMesh.MaterialName);
                    }
                }
            }

            return usedMatNames;
        }

        /// <summary>
        /// 获取meshes使用到的所有的materials
        /// </summary>
        /// <param name="meshes"></param>
        /// <param name="materials"></param>
        /// <returns></returns>
        public static List<MeshMaterialDefine> GetAllUsedMaterials(List<MeshDataCommon> meshes, List<MeshMaterialDefine> materials)
        {
            // A later material with the same name overwrites an earlier one in the map, so the
            // last definition of a name wins; unnamed materials can never be matched.
            Hashtable<string, MeshMaterialDefine> matMap = new Hashtable<string, MeshMaterialDefine>();
            foreach (MeshMaterialDefine mat in materials)
            {
                if (!string.IsNullOrEmpty(mat.Name))
                {
                    matMap[mat.Name] = mat;
                }
            }

            HashSet<MeshMaterialDefine> resultMats = new HashSet<MeshMaterialDefine>();

            foreach (MeshDataCommon mesh in meshes)
            {
                foreach (SubMeshDefine subMesh in mesh.SubMeshes)
                {
                    if (!string.IsNullOrEmpty(subMesh.MaterialName))
                    {
                        MeshMaterialDefine mat = matMap[subMesh.MaterialName];
                        // A lookup that yields null is skipped, so a submesh name with no matching
                        // material adds nothing to the result.
                        if (mat != null)
                        {
                            resultMats.Add(mat);
                        }
                    }
                }
            }

            // The set keeps each material once, and the list follows the set's enumeration order
            // rather than the input order.
            return new List<MeshMaterialDefine>(resultMats);
        }

        /// <summary>
        /// 获取没有贴图的material
        /// </summary>
        /// <param name="meshes"></param>
        /// <param name="materials"></param>
        /// <returns></returns>
        public static List<MeshMaterialDefine> GetAllUsedNonTextureMaterial(List<MeshDataCommon> meshes, List<MeshMaterialDefine> materials)
        {
            HashSet<string> matNames = GetAllUsedMaterialNames(meshes);
            List<MeshMaterialDefine> outMats = new List<MeshMaterialDefine>();
            foreach (MeshMaterialDefine mat in materials)
            {
                // A material is returned when its name is among the used names and its TextureFile
                // is null or empty; this walks the list itself, so materials sharing a used name
                // can each be returned.
                if (matNames.Contains(mat.Name) && string.IsNullOrEmpty(mat.TextureFile))
                    outMats.Add(mat);
            }

            return outMats;
        }
	}
}
