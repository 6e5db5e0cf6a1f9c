/*
 * Low-level writers for the binary mesh format: int section tags, plus routines that write colors,
 * length-prefixed UTF-8 strings, materials, and vector, triangle and int arrays to a BinaryWriter.
 * DsxMeshSerializer and MeshDataWriter compose these calls into whole files.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using System.IO;
using MathUtil = System.Math;

namespace Ralrarix.ToolLib.Mesh
{
	public class MeshBinaryWriterHelper
	{
		/// <summary>
		/// Tags written before a section so a reader can tell which block follows.
		/// </summary>
		public const int VertexType = 100;
		public const int TriangleType = 110;
		public const int VertexTextureCoordType = 120;
		public const int MaterialNameType = 130;
		public const int NormalType = 140;
		public const int TextureType = 200;

		public static void WriteColor(BinaryWriter writer, ColorF color)
		{
			// ToFloats supplies the components; all four are written in array order, 16 bytes per
			// color.
			float[] arr = color.ToFloats();
			writer.Write(arr[0]);
			writer.Write(arr[1]);
			writer.Write(arr[2]);
			writer.Write(arr[3]);
		}

		public static void WriteStringBlock(BinaryWriter writer, string str)
		{
			int len = 0;
			byte[] bytes = null;
			// The prefix is the UTF-8 byte count, not the character count: "ab" writes 2 then two
			// bytes, while a two-character Chinese string writes 6. Null and empty strings both
			// write only a 0 length.
			if (str != null)
				bytes = System.Text.Encoding.UTF8.GetBytes(str);
			if (bytes != null)
				len = bytes.Length;
			else
				len = 0;
			writer.Write(len);
			if (bytes != null)
				writer.Write(bytes);
		}

		public static void WriteStringBlockArray(BinaryWriter writer, string[] arr)
		{
			if (arr == null)
			{
				writer.Write(0);
				return;
			}
			writer.Write(arr.Length);
			for (int i = 0; i < arr.Length; i++)
			{
				WriteStringBlock(writer, arr[i]);
			}
		}

        public static void WriteMaterial(BinaryWriter writer, List<MeshMaterialDefine> materials)
		{
			// A null list writes nothing, not even a count, while an empty list writes a 0 count;
			// the reader must know which case applies.
			if (materials == null)
				return;
			// 写入材质数据
			int cnt = materials.Count;

			writer.Write(cnt);
			for (int i = 0; i < materials.Count; i++)
			{
                MeshMaterialDefine mat = materials[i];
				WriteStringBlock(writer, mat.Name);
				WriteStringBlock(writer, mat.TextureFile);
				WriteColor(writer, mat.AmbientColor);
				WriteColor(writer, mat.DiffuseColor);
				WriteColor(writer, mat.EmissiveColor);
				WriteColor(writer, mat.SpecularColor);
				writer.Write(mat.Power);
			}
		}

		protected static void WriteVector3Array(BinaryWriter writer, Mat.Vector3[] verts)
		{
			// The prefix is a byte length at 12 bytes per vector, not an element count: 10 vectors
			// give 120.
			int dataLen = verts.Length * ( 4 * 3);

			writer.Write(dataLen);
			for (int i = 0; i < verts.Length; i++)
			{
				Mat.Vector3 v = verts[i];
				writer.Write(v.X);
				writer.Write(v.Y);
				writer.Write(v.Z);
			}
		}

		protected static void WriteVector2Array(BinaryWriter writer, Mat.Vector2[] verts)
		{
			// Byte length at 8 bytes per vector: 10 vectors give 80.
			int dataLen = verts.Length * (4 * 2);

			writer.Write(dataLen);
			for (int i = 0; i < verts.Length; i++)
			{
				Mat.Vector2 v = verts[i];
				writer.Write(v.X);
				writer.Write(v.Y);
			}
		}

		// 因为每个顶点占用两个字节，当顶点数量大于65535时，
		// 顶点序号需要用int保存
		protected static void WriteTriangle3Array(BinaryWriter writer, Mat.Triangle3[] tris)
		{
			// Likewise a byte length of 12 per triangle for its three vertex indexes.
			int dataLen = tris.Length * ( 4 * 3);

			writer.Write(dataLen);
			for (int i = 0; i < tris.Length; i++)
			{
				Mat.Triangle3 v = tris[i];
				writer.Write(v.V0);
				writer.Write(v.V1);
				writer.Write(v.V2);
			}
		}

		protected static void WriteIntArray(BinaryWriter writer, int[] vals)
		{
			// Unlike the vector arrays, this prefix is the element count, not a byte length.
			int cnt = vals.Length;
			writer.Write(cnt);
			for (int i = 0; i < cnt; i++)
			{
				writer.Write(vals[i]);
			}
		}
	}
}
