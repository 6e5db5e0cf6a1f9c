/*
 * Builds scene nodes from a folder of dsx mesh files. The folder becomes a top node, each
 * subfolder becomes a child node, and each dsx file that loads becomes a mesh node beneath its
 * folder's node. A file's mesh is unwelded so that every triangle has its own three vertices, then
 * split by sub-mesh, shifted by the import offset, reversed in Z and filtered by its bounds. A
 * material comes from a sub-mesh name, read as a texture file in the current folder, or else from
 * a diffuse color. The offset and texture folder are fields shared between calls and set per
 * folder, so folders are imported one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.MeshData;

namespace BelviTec
{
	class DsxImporter
	{
		#region Fileds

		public string Name;
		BimScene _scene;
		
		ILongTaskListener _listener;
		Vector3 _offset;
		DateTime _startTime;
		
		string _textureDir;

		/// <summary>
		/// Bound in scene units, applied both to a mesh's radius and to each coordinate of its
		/// center.
		/// </summary>
		const float MaxMeshRadius = 10000.0f;
		
		#endregion

		public DsxImporter(BimScene scene)
		{
			_scene = scene;
		}

		public bool Import(string srcDir, Vector3 offset, ILongTaskListener listener)
		{
			_offset = offset;
			_listener = listener;
			_startTime = DateTime.Now;
			
			string homeDirName = StringHelper.ExtractFinalDirectoryNamePart(srcDir);
			// The top node is added with no meshes.
			var homeNode =  AddOneFileAsNode(null, homeDirName, null);
			var dirs = Directory.GetDirectories(srcDir);
			if (srcDir != null && dirs.Length > 0)
			{
				for (int i = 0; i < dirs.Length; i++)
				{
					string dir = dirs[i];
					string dirName = StringHelper.ExtractFinalDirectoryNamePart(dir);
					// Only one level of subfolders is read, and when subfolders exist, files lying
					// directly in srcDir are not imported.
					var node = _scene.AddNode(homeNode, dirName, 1);
					ImportOneDir(node, dir);
				}
			}
			else
			{
				ImportOneDir(homeNode, srcDir);
			}
			return true;
		}
		
		bool ImportOneDir(BimSceneNode fatherNode, string srcDir)
		{
			// The pattern also matches extensions that continue past dsx.
			var dsxFiles = Directory.GetFiles(srcDir, "*.dsx*");
			if(dsxFiles == null || dsxFiles.Length == 0)
				return false;
			srcDir = StringHelper.RegulatePath(srcDir);
			// Texture paths for this folder's materials are built by appending material names to
			// this path.
			_textureDir = srcDir;

			Name = StringHelper.ExtractFinalDirectoryNamePart(srcDir);
			var savedOffset = _offset;
			// Files in a folder named dl, in any case, are lowered by 0.5 in Y; savedOffset
			// restores the offset once the folder is done.
			if(Name.ToLower() == "dl")
				_offset.Y -= 0.5f;

			int count = dsxFiles.Length;
			for (int filei = 0; filei < count; filei++)
			{
				string filePath = dsxFiles[filei];
				List<MeshMaterialDefine> materialDefines;
				string fileNameOnly = Path.GetFileNameWithoutExtension(filePath);
				var meshData = MeshDataReader.LoadDsx3DataFromFile(filePath, out materialDefines, true);
				if (meshData != null)
				{
					if (_listener != null)
						_listener.OnProgress(null, new LongTaskEventArgs("读取文件", count, filei, fileNameOnly));
					AddOneFileAsNode(fatherNode, fileNameOnly, meshData);
				}
			}
			_offset = savedOffset;
			return true;
		}

		BimSceneNode AddOneFileAsNode(BimSceneNode fatherNode, string fileNameOnly, FixedMeshData meshData)
		{
			List<BimMeshData> meshDatas = null;
			if (meshData != null)
				meshDatas = ConvertToMeshDatas(meshData);
			return _scene.AddNode(fatherNode, fileNameOnly, (int)BimNodeType.FoundMesh, meshDatas);
		}
		
		List<BimMeshData> ConvertToMeshDatas(FixedMeshData fixMesh)
		{
			var meshes = new List<BimMeshData>();
			// A mesh with no positions yields an empty list.
			if (fixMesh.Positions != null)
			{
				Vector3[] positions, normals;
				Vector2[] uvs;
				Triangle3[] triangles;
				ForceToIndividualPositions(fixMesh, out positions, out uvs, out normals, out triangles);
				for (int i = 0; i < fixMesh.SubMeshes.Length; i++)
				{
					var subMeshDefine = fixMesh.SubMeshes[i];
					var meshData = this.ConvertSubMesh(positions, normals, uvs, triangles, subMeshDefine);
					if(meshData != null)
						meshes.Add(meshData);
				}
			}
			meshes = FilterWrongMeshes(meshes);
			return meshes;
		}

		/// <summary>
		/// Unwelds the mesh: triangle i gets its corners at 3i, 3i+1 and 3i+2, so a source vertex
		/// used by four triangles is copied four times. Every triangle index must be valid in both
		/// the position and UV arrays.
		/// </summary>
		void ForceToIndividualPositions(FixedMeshData fixMesh, out Vector3[] positions,
                out Vector2[] uvs, out Vector3[] normals, out Triangle3[] triangles)
		{
			var srcPositions = fixMesh.Positions.ToElementArray().ToArray();
			var srcUvs = fixMesh.Uvs.ToElementArray().ToArray();
			var srcTriangles = fixMesh.Triangles.ToElementArray().ToArray();
			
			//to individuals;
			var posList = new List<Vector3>();
			var uvsList = new List<Vector2>();
			var trisList = new List<Triangle3>();
			for (int i = 0; i < srcTriangles.Length; i++)
			{
				var tri = srcTriangles[i];
				posList.Add(srcPositions[tri.V0]);
				posList.Add(srcPositions[tri.V1]);
				posList.Add(srcPositions[tri.V2]);
				uvsList.Add(srcUvs[tri.V0]);
				uvsList.Add(srcUvs[tri.V1]);
				uvsList.Add(srcUvs[tri.V2]);

				int ind = i * 3;
				// Each new triangle points at its own copied corners.
				trisList.Add(new Triangle3(ind, ind + 1, ind + 2));
			}
			positions = posList.ToArray();
			uvs = uvsList.ToArray();
			triangles = trisList.ToArray();
			// Normals are computed on the unwelded layout, one per triangle corner.
			normals = MathFHelper.CalcNormals(positions, Triangle3.ToIndexArray(triangles));
		}

		/// <summary>
		/// Copies the triangles from StartTriIndex to StartTriIndex + TriCount - 1 out of the
		/// unwelded arrays, three corners each, so each sub-mesh gets its own zero-based corner
		/// list.
		/// </summary>
		BimMeshData ConvertSubMesh(Vector3[] srcPositions, Vector3[] srcNormals, Vector2[] srcUvs,
			Triangle3[] srcTriangles, FixedSubMeshDefine subMeshDefine)
		{
			var meshData = new BimMeshData();
			meshData.MaterialData = ToMaterialData(_textureDir, subMeshDefine);
			var posList = new List<Vector3>();
			var normalsList = new List<Vector3>();
			var uvsList = new List<Vector2>();

			for (int i = 0; i < subMeshDefine.TriCount; i++)
			{
				var tri = srcTriangles[subMeshDefine.StartTriIndex + i];
				posList.Add(srcPositions[tri.V0]);
				posList.Add(srcPositions[tri.V1]);
				posList.Add(srcPositions[tri.V2]);
				normalsList.Add(srcNormals[tri.V0]);
				normalsList.Add(srcNormals[tri.V1]);
				normalsList.Add(srcNormals[tri.V2]);
				uvsList.Add(srcUvs[tri.V0]);
				uvsList.Add(srcUvs[tri.V1]);
				uvsList.Add(srcUvs[tri.V2]);
			}
			meshData.Positions = posList.ToArray();
			meshData.Normals = normalsList.ToArray();
			meshData.Uvs = uvsList.ToArray();
			// Triangles are rebuilt from the copied positions rather than taken from the source.
			meshData.Triangles = CreateTriangles(meshData.Positions);

			// The offset is applied before the Z reversal, so its Z is read in the file's own
			// frame.
			ImportHelper.TransformVector3Array(meshData.Positions, _offset);
			ImportHelper.ReverseZCoord(meshData.Positions);
			ImportHelper.ReverseZCoord(meshData.Normals);
			
			// Despite its name, byteLen is the number of positions. Normals or UVs of another
			// length are replaced by empty arrays, so all three arrays stay the same length.
			int byteLen = meshData.Positions.Length;
			if (meshData.Normals == null || meshData.Normals.Length != byteLen)
				meshData.Normals = ImportHelper.CreateEmptyVector3Array(byteLen);
			if (meshData.Uvs == null || meshData.Uvs.Length != byteLen)
				meshData.Uvs = ImportHelper.CreateEmptyVector2Array(byteLen);
			return meshData;
		}
		
		Triangle3[] CreateTriangles(Vector3[] positions)
		{
			int triCount = positions.Length / 3;
			var tris = new Triangle3[triCount];
			for (int i = 0, ind = 0; i < triCount; i++)
			{
				var tri = new Triangle3();
				tri.V0 = ind;
				// Each triangle lists corners 0, 2, 1 of its group of three, which is the opposite
				// winding to the copy order; the FBX path keeps 0, 1, 2.
				tri.V1 = ind + 2;
				tri.V2 = ind + 1;
				tris[i] = tri;
				ind += 3;
			}
			return tris;
		}

		List<BimMeshData> FilterWrongMeshes(List<BimMeshData> mesheDatas)
		{
			var meshList = new List<BimMeshData>();
			for (int i = 0; i < mesheDatas.Count; i++)
			{
                BimMeshData data = mesheDatas[i];
				var bound = MathFHelper.CalcBounds(data.Positions);
				var center = bound.Center;
				var radius = bound.Radius;
				// Drops a mesh whose radius is over 10000, zero or negative, or NaN, or whose
				// center has any coordinate beyond 10000 in absolute value; for example, a mesh
				// centered at x = 12000 is dropped. NaN needs its own test because every
				// comparison with NaN is false.
				if (radius > MaxMeshRadius || radius <= 0 || 
					Math.Abs(center.X) > MaxMeshRadius ||
					Math.Abs(center.Y) > MaxMeshRadius ||
					Math.Abs(center.Z) > MaxMeshRadius || double.IsNaN(radius))
				{
					continue;
				}
				meshList.Add(data);
			}
			return meshList;
		}

		/// <summary>
		/// Returns null when no material can be formed, so a sub-mesh may carry a null
		/// MaterialData.
		/// </summary>
		static BimMaterialData ToMaterialData(string textureDir, FixedSubMeshDefine subMeshDefine)
		{
			var materialName = subMeshDefine.MaterialName;
			float[] colorRGB = null;
			float opacity = 1f;
			string texturePath = "";
			if (!string.IsNullOrEmpty(materialName))
			{
				// A name without a file suffix gives no material at all, even if a diffuse color
				// exists.
				if(string.IsNullOrEmpty(StringHelper.ExtractFileSuffix(materialName)))
					return null;
				// A named material is a texture: colorRGB stays null and opacity stays 1.
				texturePath = textureDir + materialName;
			}
			else
			{
				var diffuse = subMeshDefine.DiffuseColor;
				if (diffuse != null)
				{
					ColorFToFloatsAndOpaque(diffuse, out colorRGB, out opacity);
					// Without a name, the material is named from its RGB color and opacity.
					materialName = BimMaterial.ToColorName(colorRGB, opacity);
				}
			}
			if (string.IsNullOrEmpty(materialName))
				return null;
			return new BimMaterialData(materialName, colorRGB, opacity, texturePath);
		}

		static void ColorFToFloatsAndOpaque(ColorF color, out float[] rgbFloats, out float opacity)
		{
			// The first three floats become rgbFloats and the fourth becomes opacity.
			var rgbaFloats = color.ToFloats();
			rgbFloats = new float[3];
			rgbFloats[0] = rgbaFloats[0];
			rgbFloats[1] = rgbaFloats[1];
			rgbFloats[2] = rgbaFloats[2];
			opacity = rgbaFloats[3];

		}

	}
}
