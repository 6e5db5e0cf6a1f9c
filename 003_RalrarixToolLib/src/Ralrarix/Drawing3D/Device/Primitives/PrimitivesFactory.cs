using System;
using System.Collections.Generic;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Drawing3D.Device.Primitives
{
	/// <summary>
	/// Builds vertex lists for simple meshes. Each result keeps Positions, Normals and Uvs
	/// index-aligned, and Indices hold triangles as three entries each.
	/// </summary>
	public class PrimitivesFactory
	{
		public static VertexData CreateBox(float size = 1f)
		{
			// One outward face normal per cube face, so six faces with four unshared vertices
			// each: 24 vertices and 36 indices.
			List<Vector3> list = new List<Vector3> {
				new Vector3(0f, 0f, 1f),
				new Vector3(0f, 0f, -1f),
				new Vector3(1f, 0f, 0f),
				new Vector3(-1f, 0f, 0f),
				new Vector3(0f, 1f, 0f),
				new Vector3(0f, -1f, 0f)
			};
			List<int> list2 = new List<int>();
			List<Vector3> list3 = new List<Vector3>();
			List<Vector3> list4 = new List<Vector3>();
			List<Vector2> list5 = new List<Vector2>();
			for (int i = 0; i < list.Count; i++)
			{
				Vector3 vector = list[i];
				// Rotating the components gives a second axis perpendicular to the normal.
				// Together with the cross product it spans the face, e.g. normal (0,0,1) gives
				// (0,1,0) and (-1,0,0).
				Vector3 vector2 = new Vector3(vector.Y, vector.Z, vector.X);
				Vector3 vector3 = Vector3.Cross(vector, vector2);
				int count = list3.Count;
				list2.Add(count);
				list2.Add(count + 1);
				list2.Add(count + 2);
				list2.Add(count);
				list2.Add(count + 2);
				list2.Add(count + 3);
				// Corners are normal plus or minus the two face axes, scaled by half the size, so
				// size 2 puts the faces at ±1.
				Vector3 vector4 = (vector - vector2 - vector3) * (size / 2f);
				list3.Add(vector4);
				list4.Add(vector);
				list5.Add(new Vector2(1f, 1f));
				vector4 = (vector - vector2 + vector3) * (size / 2f);
				list3.Add(vector4);
				list4.Add(vector);
				list5.Add(new Vector2(0f, 1f));
				vector4 = (vector + vector2 + vector3) * (size / 2f);
				list3.Add(vector4);
				list4.Add(vector);
				list5.Add(new Vector2(0f, 0f));
				vector4 = (vector + vector2 - vector3) * (size / 2f);
				list3.Add(vector4);
				list4.Add(vector);
				list5.Add(new Vector2(1f, 0f));
			}
			return new VertexData
			{
				Indices = list2,
				Positions = list3,
				Normals = list4,
				Uvs = list5
			};
		}

		public static VertexData CreateSphere(float diameter = 1f, int segments = 32)
		{
			float num = diameter / 2f;
			// Latitude ring count. The default of 32 segments gives 34 bands and 68 slices of
			// longitude.
			int num2 = 2 + segments;
			int num3 = 2 * num2;
			List<int> list = new List<int>();
			List<Vector3> list2 = new List<Vector3>();
			List<Vector3> list3 = new List<Vector3>();
			List<Vector2> list4 = new List<Vector2>();
			// Uses <= so both poles and the seam column are emitted. Each ring has num3 + 1
			// vertices, so the first and last share a position but get different UVs.
			for (float num4 = 0f; num4 <= num2; num4++)
			{
				float num5 = num4 / num2;
				float num6 = num5 * 3.1415927f;
				for (float num7 = 0f; num7 <= num3; num7++)
				{
					float num8 = num7 / num3;
					float radians = num8 * 3.1415927f * 2f;
					Matrix matrix = Matrix.CreateRotationZ(-num6);
					Matrix matrix2 = Matrix.CreateRotationY(radians);
					Vector3 vector = Vector3.Transform(Vector3.Transform(Vector3.Up, matrix), matrix2) * num;
					Vector3 item = Vector3.Normalize(vector);
					list2.Add(vector);
					list3.Add(item);
					list4.Add(new Vector2(num5, num8));
				}
				// From the second ring on, joins the previous ring to the one just added. The loop
				// start is two rings back from the current vertex count.
				if (num4 > 0f)
				{
					int count = list2.Count;
					for (int i = count - 2 * (num3 + 1); i + num3 + 2 < count; i++)
					{
						list.Add(i);
						list.Add(i + 1);
						list.Add(i + num3 + 1);
						list.Add(i + num3 + 1);
						list.Add(i + 1);
						list.Add(i + num3 + 2);
					}
				}
			}
			return new VertexData
			{
				Indices = list,
				Positions = list2,
				Normals = list3,
				Uvs = list4
			};
		}

		public static VertexData CreateTorus(float diameter = 1f, float thickness = 0.5f, int tessellation = 16)
		{
			List<int> list = new List<int>();
			List<Vector3> list2 = new List<Vector3>();
			List<Vector3> list3 = new List<Vector3>();
			List<Vector2> list4 = new List<Vector2>();
			for (int i = 0; i <= tessellation; i++)
			{
				float num = (float)i / (float)tessellation;
				// The quarter-turn offset sets where the first ring starts around the Y axis.
				float radians = (float)i * 3.1415927f * 2f / (float)tessellation - 1.5707964f;
				Matrix matrix = Matrix.CreateTranslation(diameter / 2f, 0f, 0f) * Matrix.CreateRotationY(radians);
				for (int j = 0; j <= tessellation; j++)
				{
					float v = 1f - (float)j / (float)tessellation;
					float radians2 = (float)j * 3.1415927f * 2f / (float)tessellation + 3.1415927f;
					float x = (float)Math.Cos((double)radians2);
					float y = (float)Math.Sin((double)radians2);
					Vector3 vector = new Vector3(x, y, 0f);
					Vector3 vector2 = vector * (thickness / 2f);
					Vector2 item = new Vector2(num, v);
					vector2 = Vector3.Transform(vector2, matrix);
					vector = Vector3.TransformNormal(vector, matrix);
					list2.Add(vector2);
					list3.Add(vector);
					list4.Add(item);
					// The modulo wraps the last ring or column back to index 0. The rings already
					// include a duplicate seam vertex, so the wrap adds extra triangles over the
					// seam.
					int num2 = (i + 1) % (tessellation + 1);
					int num3 = (j + 1) % (tessellation + 1);
					list.Add(i * (tessellation + 1) + j);
					list.Add(i * (tessellation + 1) + num3);
					list.Add(num2 * (tessellation + 1) + j);
					list.Add(i * (tessellation + 1) + num3);
					list.Add(num2 * (tessellation + 1) + num3);
					list.Add(num2 * (tessellation + 1) + j);
				}
			}
			return new VertexData
			{
				Indices = list,
				Positions = list2,
				Normals = list3,
				Uvs = list4
			};
		}

		/// <summary>
		/// Builds a line list: consecutive points become index pairs, so n points give n-1
		/// segments. An empty array gives empty lists.
		/// </summary>
		public static VertexData CreateLines(Vector3[] points)
		{
			List<int> list = new List<int>();
			List<Vector3> list2 = new List<Vector3>();
			for (int i = 0; i < points.Length; i++)
			{
				list2.Add(points[i]);
				if (i > 0)
				{
					list.Add(i - 1);
					list.Add(i);
				}
			}
			return new VertexData
			{
				Indices = list,
				Positions = list2
			};
		}

		/// <summary>
		/// Grid of (subdivisions+1)² vertices centred on the origin in the XZ plane, all with
		/// normal +Y. Row i runs from +height/2 down to -height/2.
		/// </summary>
		public static VertexData CreateGround(float width = 1f, float height = 1f, int subdivisions = 1)
		{
			List<int> list = new List<int>();
			List<Vector3> list2 = new List<Vector3>();
			List<Vector3> list3 = new List<Vector3>();
			List<Vector2> list4 = new List<Vector2>();
			for (int i = 0; i <= subdivisions; i++)
			{
				for (int j = 0; j <= subdivisions; j++)
				{
					Vector3 item = new Vector3((float)j * width / (float)subdivisions - width / 2f, 0f, (float)(subdivisions - i) * height / (float)subdivisions - height / 2f);
					Vector3 item2 = new Vector3(0f, 1f, 0f);
					list2.Add(item);
					list3.Add(item2);
					list4.Add(new Vector2((float)j / (float)subdivisions, (float)i / (float)subdivisions));
				}
			}
			// Two triangles per cell. With subdivisions 1 the indices are 3,1,0 and 2,3,0.
			for (int i = 0; i < subdivisions; i++)
			{
				for (int j = 0; j < subdivisions; j++)
				{
					list.Add(j + 1 + (i + 1) * (subdivisions + 1));
					list.Add(j + 1 + i * (subdivisions + 1));
					list.Add(j + i * (subdivisions + 1));
					list.Add(j + (i + 1) * (subdivisions + 1));
					list.Add(j + 1 + (i + 1) * (subdivisions + 1));
					list.Add(j + i * (subdivisions + 1));
				}
			}
			return new VertexData
			{
				Indices = list,
				Positions = list2,
				Normals = list3,
				Uvs = list4
			};
		}

		public static VertexData CreateGroundFromHeightMap(int width, int height, int subdivisions, float minHeight, float maxHeight, WriteableBitmapEx bitmapHeights)
		{
			int pixelWidth = bitmapHeights.PixelWidth;
			int pixelHeight = bitmapHeights.PixelHeight;
			List<int> list = new List<int>();
			List<Vector3> list2 = new List<Vector3>();
			List<Vector3> list3 = new List<Vector3>();
			List<Vector2> list4 = new List<Vector2>();
			for (int i = 0; i <= subdivisions; i++)
			{
				for (int j = 0; j <= subdivisions; j++)
				{
					Vector3 vector = new Vector3((float)((long)(j * width)) / (float)subdivisions - (float)width / 2f, 0f, (float)((long)((subdivisions - i) * height)) / (float)subdivisions - (float)height / 2f);
					// Maps the grid X back to a pixel column in 0..pixelWidth-1.
					float num = (float)Math.Max((vector.X + (float)width / 2f) / (float)width * (float)(pixelWidth - 1), 0f);
					// Row 0 of the grid is the far Z edge, which maps to pixel row 0 of the
					// bitmap.
					float num2 = (float)Math.Max((1f - (vector.Z + (float)height / 2f) / (float)height) * (float)(pixelHeight - 1), 0f);
					// Both coordinates are truncated to whole pixels before being combined into a
					// row-major index into Pixels.
					int index = (int)num + (int)num2 * pixelWidth;
					System.Windows.Media.Color color = ColorHelper.IntToColor(bitmapHeights.Pixels[index]);
					float rTemp = (float)color.R / 255f;
					float gTemp = (float)color.G / 255f;
					float bTemp = (float)color.B / 255f;
					// Luminance-weighted grey level in 0..1, scaled linearly between minHeight and
					// maxHeight.
					float h01 = rTemp * 0.3f + gTemp * 0.59f + bTemp * 0.11f;
					vector.Y = minHeight + (maxHeight - minHeight) * h01;
					list2.Add(vector);
					list4.Add(new Vector2((float)j / (float)subdivisions, 1f - (float)i / (float)subdivisions));
				}
			}
			for (int i = 0; i < subdivisions; i++)
			{
				for (int j = 0; j < subdivisions; j++)
				{
					list.Add(j + 1 + (i + 1) * (subdivisions + 1));
					list.Add(j + 1 + i * (subdivisions + 1));
					list.Add(j + i * (subdivisions + 1));
					list.Add(j + (i + 1) * (subdivisions + 1));
					list.Add(j + 1 + (i + 1) * (subdivisions + 1));
					list.Add(j + i * (subdivisions + 1));
				}
			}
			// Normals come from the final triangles, so they must be computed after both the
			// positions and the indices are built.
			list3 = new List<Vector3>(MathFHelper.CalcNormals(list2.ToArray(), list.ToArray()));
			return new VertexData
			{
				Indices = list,
				Positions = list2,
				Normals = list3,
				Uvs = list4
			};
		}

		public static VertexData CreatePlane(float size = 1f)
		{
			List<int> list = new List<int>();
			List<Vector3> list2 = new List<Vector3>();
			List<Vector3> list3 = new List<Vector3>();
			List<Vector2> list4 = new List<Vector2>();
			float num = size / 2f;
            list2.Add(new Vector3(-num, -num, 0f));
            list3.Add(new Vector3(0f, 0f, -1f));
	        list4.Add(new Vector2(0f, 0f));
            list2.Add(new Vector3(num, -num, 0f));
			list3.Add(new Vector3(0f, 0f, -1f));
			list4.Add(new Vector2(1f, 0f));
            list2.Add(new Vector3(num, num, 0f));
			list3.Add(new Vector3(0f, 0f, -1f));
			list4.Add(new Vector2(1f, 1f));
            list2.Add(new Vector3(-num, num, 0f));
			list3.Add(new Vector3(0f, 0f, -1f));
			list4.Add(new Vector2(0f, 1f));
			list.Add(0);
			list.Add(1);
			list.Add(2);
			list.Add(0);
			list.Add(2);
			list.Add(3);
			return new VertexData
			{
				Indices = list,
				Positions = list2,
				Normals = list3,
				Uvs = list4
			};
		}

		/// <summary>
		/// Point on a (p,q) torus-knot curve. The second angle is q/p times the first, so z
		/// oscillates while the tube radius varies between 0.5 and 1.5 times radius.
		/// </summary>
		private static Vector3 getPos(float angle, float radius, float p, float q)
		{
			float x = (float)Math.Cos((double)angle);
			float y = (float)Math.Sin((double)angle);
			float a2 = q / (float)p * angle;
			float num = (float)Math.Cos((double)a2);
			float x2 = radius * (2f + num) * 0.5f * x;
			float y2 = radius * (2f + num) * y * 0.5f;
			float z = radius * (float)Math.Sin((double)a2) * 0.5f;
			return new Vector3(x2, y2, z);
		}

		public static VertexData CreateTorusKnot(float radius = 2f, float tube = 0.5f, int radialSegments = 32, int tubularSegments = 32, int p = 2, int q = 3)
		{
			List<int> list = new List<int>();
			List<Vector3> list2 = new List<Vector3>();
			List<Vector3> list3 = new List<Vector3>();
			List<Vector2> list4 = new List<Vector2>();
			for (int i = 0; i <= radialSegments; i++)
			{
				// i % radialSegments makes the last ring repeat the first ring's position, which
				// closes the loop. The UVs still run from 0 to 1.
				float angle = (float)(i % radialSegments) / (float)radialSegments * 2f * (float)p * 3.1415927f;
				Vector3 pos = getPos(angle, radius, p, q);
                // A nearby second sample approximates the curve tangent, and cross products build
                // the local frame used to sweep the tube.
                Vector3 pos2 = getPos(angle + 0.01f, radius, p, q);
				Vector3 vector = pos2 - pos;
				Vector3 vector2 = pos2 + pos;
				Vector3 vector3 = Vector3.Cross(vector, vector2);
				vector2 = Vector3.Cross(vector3, vector);
				vector3.Normalize();
				vector2.Normalize();
				for (int j = 0; j < tubularSegments; j++)
				{
					float radians = (float)(j % tubularSegments) / (float)tubularSegments * 2f * 3.1415927f;
					float x = -tube * (float)Math.Cos((double)radians);
					float y = tube * (float)Math.Sin((double)radians);
                    list2.Add(new Vector3(pos.X + x * vector2.X + y * vector3.X, pos.Y + x * vector2.Y + y * vector3.Y, pos.Z + x * vector2.Z + y * vector3.Z));
					list4.Add(new Vector2((float)i / (float)radialSegments, (float)j / (float)tubularSegments));
				}
			}
			for (int k = 0; k < radialSegments; k++)
			{
				for (int l = 0; l < tubularSegments; l++)
				{
					// Wraps around the tube circumference, since each ring has exactly
					// tubularSegments vertices and no seam duplicate.
					int num = (l + 1) % tubularSegments;
					int num2 = k * tubularSegments + l;
					int num3 = (k + 1) * tubularSegments + l;
					int num4 = (k + 1) * tubularSegments + num;
					int num5 = k * tubularSegments + num;
					list.Add(num5);
					list.Add(num3);
					list.Add(num2);
					list.Add(num5);
					list.Add(num4);
					list.Add(num3);
				}
			}
			list3 = new List<Vector3>(MathFHelper.CalcNormals(list2.ToArray(), list.ToArray()));
			return new VertexData
			{
				Indices = list,
				Positions = list2,
				Normals = list3,
				Uvs = list4
			};
		}

		/// <summary>
		/// Quad centred on the origin, with v1 at the top edge and v2 at the bottom. It sets no
		/// normals.
		/// </summary>
		public static VertexData CreateRect(float width, float height, float u1, float v1, float u2, float v2)
		{
			VertexData vertexData = new VertexData();
			vertexData.Positions.Add(new Vector3(-0.5f * width, -0.5f * height, 0f));
			vertexData.Uvs.Add(new Vector2(u1, v2));
			vertexData.Positions.Add(new Vector3(-0.5f * width, 0.5f * height, 0f));
			vertexData.Uvs.Add(new Vector2(u1, v1));
			vertexData.Positions.Add(new Vector3(0.5f * width, 0.5f * height, 0f));
			vertexData.Uvs.Add(new Vector2(u2, v1));
			vertexData.Positions.Add(new Vector3(0.5f * width, -0.5f * height, 0f));
			vertexData.Uvs.Add(new Vector2(u2, v2));
			vertexData.Indices.Add(0);
			vertexData.Indices.Add(3);
			vertexData.Indices.Add(1);
			vertexData.Indices.Add(1);
			vertexData.Indices.Add(3);
			vertexData.Indices.Add(2);
			return vertexData;
		}

		/// <summary>
		/// Triangle soup for the side walls between matching top and bottom outlines, six points
		/// per edge. It returns null when the counts differ and an empty array for fewer than two
		/// points.
		/// </summary>
		public static Point3[] CalcPolyBoxMesh(Point3[] topPoints, Point3[] bottomPoints)
		{
			List<Point3> list = new List<Point3>();
			if (topPoints.Length != bottomPoints.Length)
			{
				return null;
			}
			for (int i = 0; i < topPoints.Length - 1; i++)
			{
				Point3 point = topPoints[i];
				Point3 point2 = topPoints[i + 1];
				Point3 point3 = bottomPoints[i];
				Point3 point4 = bottomPoints[i + 1];
				list.Add(point);
				list.Add(point3);
				list.Add(point2);
				list.Add(point3);
				list.Add(point4);
				list.Add(point2);
			}
			return list.ToArray();
		}
	}
}
