/*
 * Loads a mesh and its materials from the Dsx binary layout into FixedMeshData. LoadOneDsxMesh
 * reads the header, vertices, triangles and texture coordinates. The Dsx3 path then reads a normal
 * block. Both the Dsx2 and Dsx3 paths finish with ReadSubMeshAndMaterial, which replaces the
 * single default submesh and reads the bounds. Every step consumes the same MemoryBinaryReader in
 * sequence, so the call order must match the file layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.ToolLib.Mesh
{
  public class MeshDataReader
  {
    /// <summary>
    /// Returns null when StorageHelper gives no data. In that case materails is an empty list,
    /// never null.
    /// </summary>
    public static FixedMeshData LoadDsx3DataFromFile(string fileName, out List<MeshMaterialDefine> materails, bool autoReverseZCoord = true)
    {
      materails = new List<MeshMaterialDefine>();
      byte[] fileData = StorageHelper.ReadFileData(fileName);
      if (fileData == null) return null;
      MemoryBinaryReader reader = new MemoryBinaryReader(fileData);
      return LoadDsx3Data(reader, out materails, autoReverseZCoord);
    }

    public static FixedMeshData LoadDsx4Data(MemoryBinaryReader reader, out List<MeshMaterialDefine> materails)
    {
      return LoadDsx3Data(reader, out materails, true);
    }

    public static FixedMeshData LoadDsx3Data(MemoryBinaryReader reader, out List<MeshMaterialDefine> materails, bool autoReverseZCoord = true)
    {
      materails = new List<MeshMaterialDefine>();
      if (reader == null) return null;
      FixedMeshData fixedMesh = LoadOneDsxMesh(reader, false, autoReverseZCoord, false);
      if (fixedMesh == null) return null;
      // An Int32 comes before the normal block's byte length and is read only to move the reader
      // forward.
      reader.ReadInt32();
      int normalByteCount = reader.ReadInt32();
      // Each normal takes 12 bytes. A zero length means the data has no normals, so they are
      // computed from the geometry instead.
      int normalCount = normalByteCount / 12;
      if (normalCount > 0)
      {
        float[] normals = reader.ReadFloats(normalCount * 3);
        // Under the same flag that negated vertex Z in LoadOneDsxMesh, ReverseNormal negates the X
        // and Y of each normal.
        if (autoReverseZCoord) ReverseNormal(normals);
        fixedMesh.Normals = new Vector3Array(normals);
      }
      else fixedMesh = CalcMeshNormal(fixedMesh);
      // CalcMeshNormal can return a new object, so the submeshes and bounds are written into
      // whichever instance fixedMesh points to at this point.
      ReadSubMeshAndMaterial(reader, fixedMesh, out materails);
      return fixedMesh;
    }

    /// <summary>
    /// Returns the input unchanged when it is null or already has normals. Otherwise it converts to
    /// MeshDataCommon, computes the normals there, and returns a new FixedMeshData built from the
    /// result.
    /// </summary>
    private static FixedMeshData CalcMeshNormal(FixedMeshData meshData)
    {
      if (meshData == null) return meshData;
      if (meshData.Normals != null && meshData.Normals.Count > 0) return meshData;
      MeshDataCommon meshCommon = meshData.ToMeshDataCommon();
      meshCommon.CalculateNormal();
      return FixedMeshData.FromMeshDataCommon(meshCommon);
    }

    public static FixedMeshData LoadDsx2Data(MemoryBinaryReader reader, out List<MeshMaterialDefine> materails, bool autoCalcNormal = true)
    {
      materails = new List<MeshMaterialDefine>();
      if (reader == null) return null;
      // Uses the LoadOneDsxMesh defaults, so Z is negated and triangle winding is swapped. Unlike
      // Dsx3, no normal block is read before the submesh table.
      FixedMeshData data = LoadOneDsxMesh(reader, autoCalcNormal);
      if (data == null) return null;
      ReadSubMeshAndMaterial(reader, data, out materails);
      if (data.Normals == null)
      {
        data = CalcMeshNormal(data);
      }
      return data;
    }

    /// <summary>
    /// Negates every third value starting at index 2, so [1,2,3,4,5,6] becomes [1,2,-3,4,5,-6]. The
    /// length must be a multiple of 3, which ReadVector3FloatArray provides.
    /// </summary>
    private static void ReverseZCoord(float[] data)
    {
      for (int i = data.Length, c = 0; c < i; c += 3)
      {
        data[c + 2] = -data[c + 2];
      }
    }

    private static void ReverseNormal(float[] data)
    {
      for (int i = data.Length, c = 0; c < i; c += 3)
      {
        data[c] = -data[c];
        data[c + 1] = -data[c + 1];
      }
    }

    /// <summary>
    /// Swaps the second and third index of each triangle, so (0,1,2) becomes (0,2,1) and the
    /// winding order is reversed.
    /// </summary>
    private static void ReverseTriangleOrder(int[] data)
    {
      for (int i = data.Length, c = 0; c < i; c += 3)
      {
        int order = data[c + 2];
        data[c + 2] = data[c + 1];
        data[c + 1] = order;
      }
    }

    public static FixedMeshData LoadOneDsxMesh(MemoryBinaryReader reader,
      bool autoCalcNormal = true, bool autoReverseZCoord = true, bool reverseTriOrder = true)
    {
      if (reader == null) return null;
      FixedMeshData data = new FixedMeshData();
      // The child flag and the mesh byte count are read only to move past the header.
      int isHasChild = reader.ReadInt32();
      int meshDataByteCount = reader.ReadInt32();
      string materialName = MeshBinaryReaderHelper.ReadStringBlock(reader);
      // Each block has an extra Int32 before the byte length that the helper reads itself. The
      // same holds for the index and texture blocks. This value is consumed and not used.
      int vertexByteCount = reader.ReadInt32();
      float[] floatdata = MeshBinaryReaderHelper.ReadVector3FloatArray(reader);
      if (autoReverseZCoord) ReverseZCoord(floatdata);
      data.Vertexes = new Vector3Array(floatdata);
      int indexByteCount = reader.ReadInt32();
      data.Triangles = MeshBinaryReaderHelper.ReadTriangle3Array(reader);
      if (reverseTriOrder) ReverseTriangleOrder(data.Triangles.Data);
      int texByteCount = reader.ReadInt32();
      data.TextureCoords = MeshBinaryReaderHelper.ReadVector2Array(reader);
      // Creates one submesh that spans all triangles and uses the header's material name.
      // ReadSubMeshAndMaterial overwrites it when called afterwards.
      List<FixedSubMeshDefine> subMeshes = new List<FixedSubMeshDefine>();
      FixedSubMeshDefine define = new FixedSubMeshDefine();
      define.MaterialName = materialName;
      define.StartTriIndex = 0;
      define.TriCount = data.Triangles.Count;
      subMeshes.Add(define);
      data.SubMeshes = subMeshes.ToArray();
      return data;
    }

    /// <summary>
    /// Changes meshData in place, and callers ignore the returned reference. Returns null without
    /// reading anything when reader or meshData is null.
    /// </summary>
    private static FixedMeshData ReadSubMeshAndMaterial(MemoryBinaryReader reader, FixedMeshData meshData,
      out List<MeshMaterialDefine> materails, bool autoCalcNormal = true)
    {
      materails = new List<MeshMaterialDefine>();
      if (reader == null) return null;
      if (meshData == null) return null;
      List<FixedSubMeshDefine> subMeshes = new List<FixedSubMeshDefine>();
      int subMeshCount = reader.ReadInt32();
      for (int i = 0; i < subMeshCount; i++)
      {
        FixedSubMeshDefine define = new FixedSubMeshDefine();
        define.MaterialName = MeshBinaryReaderHelper.ReadStringBlock(reader);
        define.StartTriIndex = reader.ReadInt32();
        define.TriCount = reader.ReadInt32();
        subMeshes.Add(define);
      }
      meshData.SubMeshes = subMeshes.ToArray();

      int materialCount = reader.ReadInt32();
      for (int i = 0; i < materialCount; i++)
      {
        MeshMaterialDefine material = new MeshMaterialDefine();
        material.Name = MeshBinaryReaderHelper.ReadStringBlock(reader);
        material.TextureFile = MeshBinaryReaderHelper.ReadStringBlock(reader);
        // The first of the four colors is read only to keep the reader aligned, so AmbientColor
        // keeps its constructor default.
        MeshBinaryReaderHelper.ReadColor(reader);
        material.DiffuseColor = MeshBinaryReaderHelper.ReadColor(reader);
        material.EmissiveColor = MeshBinaryReaderHelper.ReadColor(reader);
        material.SpecularColor = MeshBinaryReaderHelper.ReadColor(reader);
        material.Power = reader.ReadSingle();
        materails.Add(material);
      }
      // Bounds are read last: first the whole mesh, then one box per submesh in table order. Any
      // exception, for example when the data ends early, is swallowed. Boxes not yet read keep
      // their defaults, while the submeshes and materials stay loaded.
      try
      {
        meshData.Bounds = ReadBoundingBox(reader);
        List<BoundingBox> subMeshBounds = new List<BoundingBox>();
        for (int i = 0; i < subMeshCount; i++)
        {
          meshData.SubMeshes[i].Bounds = ReadBoundingBox(reader);
        }
      }
      catch (System.Exception)
      {
      }
      return meshData;
    }

    /// <summary>
    /// Reads six floats: minimum X, Y, Z, then maximum X, Y, Z.
    /// </summary>
    private static BoundingBox ReadBoundingBox(MemoryBinaryReader reader)
    {
      BoundingBox value = new BoundingBox();
      value.Min.X = reader.ReadSingle();
      value.Min.Y = reader.ReadSingle();
      value.Min.Z = reader.ReadSingle();
      value.Max.X = reader.ReadSingle();
      value.Max.Y = reader.ReadSingle();
      value.Max.Z = reader.ReadSingle();
      return value;
    }
  }
}
