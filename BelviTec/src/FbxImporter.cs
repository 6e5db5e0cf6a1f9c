/*
 * Reads one or more FBX files into the scene under a single root node, copying the FBX node tree
 * node for node. Each FBX mesh becomes one BimMeshData per sub-mesh; vertex data is taken as an
 * index slice, Z is negated and V is flipped. Reader progress goes to the listener as a percentage
 * until it reaches 99, after which elapsed time is shown instead. FixNoMaterial runs once, after
 * every file has been read.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Mat;
using FbxReadNet;

namespace BelviTec
{
	internal class FbxImporter
	{
		BimScene _scene;
		
		ILongTaskListener _listener;
		string _currentFileNameOnly;
		DateTime _startTime;

		public FbxImporter(BimScene scene)
		{
			_scene = scene;
		}

		#region Progress

		void OnProgress(float progress)
		{
			if (_listener != null)
			{
				// Below 99, reader progress is sent as a share of 100; from 99 on, the message
				// changes to elapsed time since Import began, with zero counts.
				if ((int)progress < 99)
				{
					_listener.OnProgress(null,
						new LongTaskEventArgs("读取Fbx文件:" + _currentFileNameOnly, 100, (int) progress, ""));
				}
				else
				{
					string timeStr = LongTaskTimeHelper.FormatTimeString(new TimeSpan((DateTime.Now - _startTime).Ticks), 1);
					_listener.OnProgress(null, new LongTaskEventArgs("创建对象,约需时间：" + timeStr, 0, 0, ""));
				}
			}
		}

		#endregion

		public bool Import(List<string> fileNames, ILongTaskListener listener)
		{
			if (fileNames.Count <= 0)
				return false;

			_listener = listener;
			_startTime = DateTime.Now;
			
			// All files share this root node.
			var rootNode = _scene.AddNode(null, "RootNode", (int)BimNodeType.RootEmpty);
			for (int i = 0; i < fileNames.Count; i++)
			{
				string fileName = fileNames[i];
				_currentFileNameOnly = System.IO.Path.GetFileNameWithoutExtension(fileName);

				FbxReadNet.FbxScene fbxScene = new FbxReadNet.FbxScene();
				// A file that fails to open ends the import with false; nodes from earlier files
				// stay in the scene and FixNoMaterial does not run.
				if (!fbxScene.Open(fileName, new DelegateOnFbxImportProgress(OnProgress)))
					return false;
				ReadFbxRootSubs(rootNode, fbxScene.RootNode, new DelegateOnReadNode(OnReadOneNode));

				if (_listener != null)
				{
					string timeStr = LongTaskTimeHelper.FormatTimeString(new TimeSpan((DateTime.Now - _startTime).Ticks), 1);
					_listener.OnProgress(null, new LongTaskEventArgs("释放Fbx资源,约需时间：" + timeStr, 0, 0, ""));
				}
				fbxScene.Dispose();
			}
			_scene.FixNoMaterial();
			return true;
		}

		/// <summary>
		/// The FBX root node adds no scene node of its own; its children are attached directly to
		/// rootNode.
		/// </summary>
		void ReadFbxRootSubs(BimSceneNode rootNode, FbxNode fbxNode, DelegateOnReadNode onReadNodeFunc)
		{
			if (fbxNode == null)
                return;
			int count = fbxNode.ChildCount;
			for (int i = 0; i < count; i++)
			{
				ReadNodeRecursive(rootNode, fbxNode.GetChild(i), onReadNodeFunc);
			}
		}
		
		void ReadNodeRecursive(BimSceneNode fatherNode, FbxNode fbxNode, DelegateOnReadNode onReadNodeFunc)
		{
			if(fbxNode == null)
				return;
			// Depth-first: the node returned by the callback becomes the parent of this FBX node's
			// children, so the scene tree mirrors the FBX tree.
			var bimNode = onReadNodeFunc(fatherNode, fbxNode);
			int count = fbxNode.ChildCount;
			for (int i = 0; i < count; i++)
			{
				ReadNodeRecursive(bimNode, fbxNode.GetChild(i), onReadNodeFunc);
			}
		}
		
		BimSceneNode OnReadOneNode(BimSceneNode fatherNode, FbxNode fbxNode)
		{
			FbxMesh mesh = FbxNode.ReadAsMesh(fbxNode);
			List<BimMeshData> bimMeshes = null;
			if (mesh != null)
			{
				bimMeshes = ConvertToMeshDatas(mesh);
			}
			// Every FBX node gets a scene node, with null meshes when the node is not a mesh.
			return _scene.AddNode(fatherNode, fbxNode.Name, fbxNode.GetNodeType(), bimMeshes);
		}

		List<BimMeshData> ConvertToMeshDatas(FbxMesh fbxMesh)
		{
			var meshes = new List<BimMeshData>();
			if (fbxMesh.Positions != null)
			{
				for (int i = 0; i < fbxMesh.SubMeshes.Length; i++)
				{
					var meshData = this.ConvertSubMesh(fbxMesh, i);
                    if(meshData != null)
					    meshes.Add(meshData);
				}
			}
			return meshes;
		}

		BimMeshData ConvertSubMesh(FbxMesh fbxMesh, int subMeshIndex)
		{
			var meshData = new BimMeshData();
			var sm = fbxMesh.SubMeshes[subMeshIndex];
			// A sub-mesh whose material is missing or unnamed keeps a null MaterialData.
			if (fbxMesh.Materials != null)
			{
				var fbxMaterial = fbxMesh.Materials[sm.MaterialIndex];
				if (fbxMaterial != null && !string.IsNullOrEmpty(fbxMaterial.Name))
					meshData.MaterialData = ToMaterialData(fbxMaterial);
			}

			// Positions, normals and UVs are stored per index, so the sub-mesh takes the slice
			// from IndiceStart to IndiceStart + IndiceCount - 1 of each array.
			int start = sm.IndiceStart, len = sm.IndiceCount;

			meshData.Positions = ConvertFbxPositionOrNormals(fbxMesh.Positions, start, len);
			meshData.Normals = ConvertFbxPositionOrNormals(fbxMesh.Normals, start, len);
			meshData.Uvs = ConvertFbxUvs(fbxMesh.Uvs, start, len);
			meshData.Triangles = CreateTriangles(meshData.Positions);

			// byteLen is the position count; null or mismatched normals and UVs are replaced by
			// empty arrays of that length.
			int byteLen = meshData.Positions.Length;
			if (meshData.Normals == null || meshData.Normals.Length != byteLen)
				meshData.Normals = ImportHelper.CreateEmptyVector3Array(byteLen);
			if (meshData.Uvs == null || meshData.Uvs.Length != byteLen)
				meshData.Uvs = ImportHelper.CreateEmptyVector2Array(byteLen);
			return meshData;
		}
		
		Triangle3[] CreateTriangles(Vector3[] positions)
		{
			// The count truncates, so one or two leftover positions get no triangle.
			int triCount = positions.Length / 3;
			var tris = new Triangle3[triCount];
			for (int i = 0, ind = 0; i < triCount; i++)
			{
				var tri = new Triangle3();
				tri.V0 = ind;
				tri.V1 = ind + 1;
				tri.V2 = ind + 2;
				tris[i] = tri;
				ind += 3;
			}
			return tris;
		}

		BimMaterialData ToMaterialData(FbxMaterial fbxMaterial)
		{
			return new BimMaterialData(fbxMaterial.Name, ToColorFloats(fbxMaterial.Diffuse), fbxMaterial.Opacity, fbxMaterial.TextureFile)
			{
				Ambient = ToColorFloats(fbxMaterial.Ambient),
				Specular = ToColorFloats(fbxMaterial.Specular),
				Emissive = ToColorFloats(fbxMaterial.Emissive)
			};
		}

		static Vector3[] ConvertFbxPositionOrNormals(FbxVector3[] vs, int start, int len)
		{
			if (vs == null)
                return null;
			Vector3[] vs3 = new Vector3[len];
			for (int i = 0; i < len; i++)
			{
				var v = vs[start + i];
				// Negating Z turns (1, 2, 3) into (1, 2, -3).
				vs3[i] = new Vector3(v.X, v.Y, -v.Z);
			}
			return vs3;
		}
		
		static Vector2[] ConvertFbxUvs(FbxVector2[] vs, int start, int len)
		{
			if(vs == null)
                return null;
			Vector2[] vs2 = new Vector2[len];
			for (int i = 0; i < len; i++)
			{
				var v = vs[start + i];
				// V is flipped, so 0.25 becomes 0.75.
				vs2[i] = new Vector2(v.X, (1f - v.Y));
			}
			return vs2;
		}
		
		static float[] ToColorFloats(FbxVector3 v)
		{
			// X, Y and Z are read as R, G and B.
			return new float[] {v.X, v.Y, v.Z};
		}
	}
}
