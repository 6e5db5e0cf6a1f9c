/*
 * Builds vertex data for simple meshes: box, UV sphere, torus, line segments, flat and
 * height-mapped ground grids, a plane, a torus knot and a textured rectangle. It also builds a
 * triangle list for a wall between two polylines. Each builder fills position, normal and UV lists
 * holding one entry per vertex, plus indices read in triples as triangles, or in pairs for
 * CreateLines. CreateGroundFromHeightMap and CreateTorusKnot derive normals from the triangles
 * with MathFHelper.CalcNormals; CreateLines and CreateRect set none. getPos supplies the curve for
 * CreateTorusKnot, and calls share no state.
 */
using System;
using System.Collections.Generic;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Drawing3D.Device.Primitives
{
	public class PrimitivesFactory
	{
		/// <summary>
		/// Each face gets its own four vertices so normals and UVs stay per face, giving 24
		/// vertices and 36 indices spanning -size/2 to size/2. For normal (0,0,1), side1 is (0,1,0)
		/// and side2 is the cross product (-1,0,0). The first corner is (1,-1,1) × 0.5.
		/// </summary>
		public static VertexData CreateBox(float size = 1f)
		{
			List<Vector3> faceNormals = new List<Vector3> {
				new Vector3(0f, 0f, 1f),
				new Vector3(0f, 0f, -1f),
				new Vector3(1f, 0f, 0f),
				new Vector3(-1f, 0f, 0f),
				new Vector3(0f, 1f, 0f),
				new Vector3(0f, -1f, 0f)
			};
			List<int> indices = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			for (int i = 0; i < faceNormals.Count; i++)
			{
				Vector3 normal = faceNormals[i];
				Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
				Vector3 side2 = Vector3.Cross(normal, side1);
				// Base index for this face; its triangles (0,1,2) and (0,2,3) share the first and
				// third corners.
				int count = positions.Count;
				indices.Add(count);
				indices.Add(count + 1);
				indices.Add(count + 2);
				indices.Add(count);
				indices.Add(count + 2);
				indices.Add(count + 3);
				Vector3 corner = (normal - side1 - side2) * (size / 2f);
				positions.Add(corner);
				normals.Add(normal);
				uvs.Add(new Vector2(1f, 1f));
				corner = (normal - side1 + side2) * (size / 2f);
				positions.Add(corner);
				normals.Add(normal);
				uvs.Add(new Vector2(0f, 1f));
				corner = (normal + side1 + side2) * (size / 2f);
				positions.Add(corner);
				normals.Add(normal);
				uvs.Add(new Vector2(0f, 0f));
				corner = (normal + side1 - side2) * (size / 2f);
				positions.Add(corner);
				normals.Add(normal);
				uvs.Add(new Vector2(1f, 0f));
			}
			return new VertexData
			{
				Indices = indices,
				Positions = positions,
				Normals = normals,
				Uvs = uvs
			};
		}

		public static VertexData CreateSphere(float diameter = 1f, int segments = 32)
		{
			// ringCount is segments + 2 and each ring has twice that many slices. The default of
			// 32 gives 34 rings and 68 slices, so 35 × 69 = 2415 vertices. Up is tilted about Z by
			// latitude and then turned about Y, so ring 0 sits at the top pole and the last ring
			// at the bottom.
			float radius = diameter / 2f;
			int ringCount = 2 + segments;
			int sliceCount = 2 * ringCount;
			List<int> indices = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			// Uses <= so both poles and the seam column are emitted. Each ring has sliceCount + 1
			// vertices, so the first and last share a position but get different UVs.
			for (float ring = 0f; ring <= ringCount; ring++)
			{
				float ringFraction = ring / ringCount;
				float latitude = ringFraction * 3.1415927f;
				for (float slice = 0f; slice <= sliceCount; slice++)
				{
					float sliceFraction = slice / sliceCount;
					float radians = sliceFraction * 3.1415927f * 2f;
					Matrix latitudeRotation = Matrix.CreateRotationZ(-latitude);
					Matrix longitudeRotation = Matrix.CreateRotationY(radians);
					Vector3 position = Vector3.Transform(Vector3.Transform(Vector3.Up, latitudeRotation), longitudeRotation) * radius;
					Vector3 normal = Vector3.Normalize(position);
					positions.Add(position);
					normals.Add(normal);
					uvs.Add(new Vector2(ringFraction, sliceFraction));
				}
				if (ring > 0f)
				{
					int count = positions.Count;
					// Joins this ring to the previous one. The loop starts at the previous ring's
					// first vertex and stops when i reaches start + sliceCount, giving sliceCount
					// quads of two triangles each. Each quad uses i, i + 1 and the vertices
					// sliceCount + 1 further on.
					for (int i = count - 2 * (sliceCount + 1); i + sliceCount + 2 < count; i++)
					{
						indices.Add(i);
						indices.Add(i + 1);
						indices.Add(i + sliceCount + 1);
						indices.Add(i + sliceCount + 1);
						indices.Add(i + 1);
						indices.Add(i + sliceCount + 2);
					}
				}
			}
			return new VertexData
			{
				Indices = indices,
				Positions = positions,
				Normals = normals,
				Uvs = uvs
			};
		}

		/// <summary>
		/// Builds (tessellation + 1)² vertices. Ring i is a circle of radius thickness/2, moved out
		/// by diameter/2 along X and turned about Y by outerAngle, which starts at -π/2.
		/// </summary>
		public static VertexData CreateTorus(float diameter = 1f, float thickness = 0.5f, int tessellation = 16)
		{
			List<int> indices = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			for (int i = 0; i <= tessellation; i++)
			{
				float u = (float)i / (float)tessellation;
				float outerAngle = (float)i * 3.1415927f * 2f / (float)tessellation - 1.5707964f;
				Matrix transform = Matrix.CreateTranslation(diameter / 2f, 0f, 0f) * Matrix.CreateRotationY(outerAngle);
				for (int j = 0; j <= tessellation; j++)
				{
					float v = 1f - (float)j / (float)tessellation;
					float innerAngle = (float)j * 3.1415927f * 2f / (float)tessellation + 3.1415927f;
					float x = (float)Math.Cos(innerAngle);
					float y = (float)Math.Sin(innerAngle);
					Vector3 normal = new Vector3(x, y, 0f);
					Vector3 position = normal * (thickness / 2f);
					Vector2 uv = new Vector2(u, v);
					position = Vector3.Transform(position, transform);
					// TransformNormal drops the translation, so normals stay pointing outward from
					// the tube centre.
					normal = Vector3.TransformNormal(normal, transform);
					positions.Add(position);
					normals.Add(normal);
					uvs.Add(uv);
					// Indices are added for every vertex, including the last row and column, with
					// % (tessellation + 1) wrapping to 0. Tessellation 16 gives 17 × 17 = 289
					// vertices and 1734 indices.
					int nextRing = (i + 1) % (tessellation + 1);
					int nextColumn = (j + 1) % (tessellation + 1);
					indices.Add(i * (tessellation + 1) + j);
					indices.Add(i * (tessellation + 1) + nextColumn);
					indices.Add(nextRing * (tessellation + 1) + j);
					indices.Add(i * (tessellation + 1) + nextColumn);
					indices.Add(nextRing * (tessellation + 1) + nextColumn);
					indices.Add(nextRing * (tessellation + 1) + j);
				}
			}
			return new VertexData
			{
				Indices = indices,
				Positions = positions,
				Normals = normals,
				Uvs = uvs
			};
		}

		/// <summary>
		/// Builds a line list in which n points give n - 1 segments and 2(n - 1) indices. Empty or
		/// single-point input produces no indices.
		/// </summary>
		public static VertexData CreateLines(Vector3[] points)
		{
			List<int> indices = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			for (int i = 0; i < points.Length; i++)
			{
				positions.Add(points[i]);
				if (i > 0)
				{
					indices.Add(i - 1);
					indices.Add(i);
				}
			}
			return new VertexData
			{
				Indices = indices,
				Positions = positions
			};
		}

		public static VertexData CreateGround(float width = 1f, float height = 1f, int subdivisions = 1)
		{
			List<int> indices = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			for (int i = 0; i <= subdivisions; i++)
			{
				for (int j = 0; j <= subdivisions; j++)
				{
					// The grid is centred on the origin in the XZ plane with normals pointing up.
					// Row i = 0 lies at Z = +height/2; with subdivisions 2 and width 4, X takes
					// the values -2, 0 and 2.
					Vector3 position = new Vector3((float)j * width / (float)subdivisions - width / 2f, 0f, (float)(subdivisions - i) * height / (float)subdivisions - height / 2f);
					Vector3 normal = new Vector3(0f, 1f, 0f);
					positions.Add(position);
					normals.Add(normal);
					uvs.Add(new Vector2((float)j / (float)subdivisions, (float)i / (float)subdivisions));
				}
			}
			for (int i = 0; i < subdivisions; i++)
			{
				for (int j = 0; j < subdivisions; j++)
				{
					// The vertex at row i, column j has index j + i(subdivisions + 1). Each cell
					// is split along the diagonal from (i, j) to (i + 1, j + 1).
					indices.Add(j + 1 + (i + 1) * (subdivisions + 1));
					indices.Add(j + 1 + i * (subdivisions + 1));
					indices.Add(j + i * (subdivisions + 1));
					indices.Add(j + (i + 1) * (subdivisions + 1));
					indices.Add(j + 1 + (i + 1) * (subdivisions + 1));
					indices.Add(j + i * (subdivisions + 1));
				}
			}
			return new VertexData
			{
				Indices = indices,
				Positions = positions,
				Normals = normals,
				Uvs = uvs
			};
		}

		public static VertexData CreateGroundFromHeightMap(int width, int height, int subdivisions, float minHeight, float maxHeight, WriteableBitmapEx bitmapHeights)
		{
			int pixelWidth = bitmapHeights.PixelWidth;
			int pixelHeight = bitmapHeights.PixelHeight;
			List<int> indices = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			for (int i = 0; i <= subdivisions; i++)
			{
				for (int j = 0; j <= subdivisions; j++)
				{
					Vector3 position = new Vector3((float)(j * width) / (float)subdivisions - (float)width / 2f, 0f, (float)((subdivisions - i) * height) / (float)subdivisions - (float)height / 2f);
					// Maps the grid X back to a pixel column in 0..pixelWidth-1.
					float pixelX = Math.Max((position.X + (float)width / 2f) / (float)width * (float)(pixelWidth - 1), 0f);
					// Z is flipped so grid row 0, at Z = +height/2, reads pixel row 0.
					float pixelY = Math.Max((1f - (position.Z + (float)height / 2f) / (float)height) * (float)(pixelHeight - 1), 0f);
					// Row-major pixel index; the casts truncate, and Math.Max keeps small negative
					// rounding at 0.
					int index = (int)pixelX + (int)pixelY * pixelWidth;
					System.Windows.Media.Color color = ColorHelper.IntToColor(bitmapHeights.Pixels[index]);
					float rTemp = (float)color.R / 255f;
					float gTemp = (float)color.G / 255f;
					float bTemp = (float)color.B / 255f;
					// The weights sum to 1, so h01 stays in 0..1 and a black pixel gives minHeight
					// while a white one gives maxHeight. With min 0 and max 10, pure red gives 0.3
					// and Y = 3.
					float h01 = rTemp * 0.3f + gTemp * 0.59f + bTemp * 0.11f;
					position.Y = minHeight + (maxHeight - minHeight) * h01;
					positions.Add(position);
					// V runs opposite to CreateGround's V.
					uvs.Add(new Vector2((float)j / (float)subdivisions, 1f - (float)i / (float)subdivisions));
				}
			}
			for (int i = 0; i < subdivisions; i++)
			{
				for (int j = 0; j < subdivisions; j++)
				{
					indices.Add(j + 1 + (i + 1) * (subdivisions + 1));
					indices.Add(j + 1 + i * (subdivisions + 1));
					indices.Add(j + i * (subdivisions + 1));
					indices.Add(j + (i + 1) * (subdivisions + 1));
					indices.Add(j + 1 + (i + 1) * (subdivisions + 1));
					indices.Add(j + i * (subdivisions + 1));
				}
			}
			// Normals are derived from the triangles because the heights vary.
			normals = new List<Vector3>(MathFHelper.CalcNormals(positions.ToArray(), indices.ToArray()));
			return new VertexData
			{
				Indices = indices,
				Positions = positions,
				Normals = normals,
				Uvs = uvs
			};
		}

		/// <summary>
		/// A quad in the XY plane at Z = 0 facing -Z, drawn as triangles (0,1,2) and (0,2,3).
		/// </summary>
		public static VertexData CreatePlane(float size = 1f)
		{
			List<int> indices = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			float halfSize = size / 2f;
            positions.Add(new Vector3(-halfSize, -halfSize, 0f));
            normals.Add(new Vector3(0f, 0f, -1f));
	        uvs.Add(new Vector2(0f, 0f));
            positions.Add(new Vector3(halfSize, -halfSize, 0f));
			normals.Add(new Vector3(0f, 0f, -1f));
			uvs.Add(new Vector2(1f, 0f));
            positions.Add(new Vector3(halfSize, halfSize, 0f));
			normals.Add(new Vector3(0f, 0f, -1f));
			uvs.Add(new Vector2(1f, 1f));
            positions.Add(new Vector3(-halfSize, halfSize, 0f));
			normals.Add(new Vector3(0f, 0f, -1f));
			uvs.Add(new Vector2(0f, 1f));
			indices.Add(0);
			indices.Add(1);
			indices.Add(2);
			indices.Add(0);
			indices.Add(2);
			indices.Add(3);
			return new VertexData
			{
				Indices = indices,
				Positions = positions,
				Normals = normals,
				Uvs = uvs
			};
		}

		private static Vector3 getPos(float angle, float radius, float p, float q)
		{
			float x = (float)Math.Cos(angle);
			float y = (float)Math.Sin(angle);
			// The point goes around Z by angle and around the tube by q/p times that. Its distance
			// from the Z axis ranges from radius/2 to 1.5 × radius, and z stays within ±radius/2.
			float secondAngle = q / p * angle;
			float cosSecondAngle = (float)Math.Cos(secondAngle);
			float x2 = radius * (2f + cosSecondAngle) * 0.5f * x;
			float y2 = radius * (2f + cosSecondAngle) * y * 0.5f;
			float z = radius * (float)Math.Sin(secondAngle) * 0.5f;
			return new Vector3(x2, y2, z);
		}

		public static VertexData CreateTorusKnot(float radius = 2f, float tube = 0.5f, int radialSegments = 32, int tubularSegments = 32, int p = 2, int q = 3)
		{
			List<int> indices = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			for (int i = 0; i <= radialSegments; i++)
			{
				// The angle covers 0..2πp, so the curve closes after p turns. The modulo makes row
				// radialSegments repeat row 0's angle.
				float angle = (float)(i % radialSegments) / (float)radialSegments * 2f * (float)p * 3.1415927f;
				Vector3 pos = getPos(angle, radius, p, q);
                // The tangent comes from a finite step of 0.01 rad. The two cross products then
                // give a normal and binormal at right angles to it, which position the tube
                // circle.
                Vector3 nearPos = getPos(angle + 0.01f, radius, p, q);
				Vector3 tangent = nearPos - pos;
				Vector3 normal = nearPos + pos;
				Vector3 binormal = Vector3.Cross(tangent, normal);
				normal = Vector3.Cross(binormal, tangent);
				binormal.Normalize();
				normal.Normalize();
				// Each row has tubularSegments vertices with no seam copy, so the defaults give 33
				// × 32 = 1056 vertices.
				for (int j = 0; j < tubularSegments; j++)
				{
					float radians = (float)(j % tubularSegments) / (float)tubularSegments * 2f * 3.1415927f;
					float x = -tube * (float)Math.Cos(radians);
					float y = tube * (float)Math.Sin(radians);
                    positions.Add(new Vector3(pos.X + x * normal.X + y * binormal.X, pos.Y + x * normal.Y + y * binormal.Y, pos.Z + x * normal.Z + y * binormal.Z));
					uvs.Add(new Vector2((float)i / (float)radialSegments, (float)j / (float)tubularSegments));
				}
			}
			for (int k = 0; k < radialSegments; k++)
			{
				for (int l = 0; l < tubularSegments; l++)
				{
					// The tube direction wraps with % tubularSegments. The rows do not wrap; the
					// last row of quads joins the repeated row radialSegments.
					int nextSegment = (l + 1) % tubularSegments;
					int vertex = k * tubularSegments + l;
					int nextRingVertex = (k + 1) * tubularSegments + l;
					int nextRingNextVertex = (k + 1) * tubularSegments + nextSegment;
					int nextVertex = k * tubularSegments + nextSegment;
					indices.Add(nextVertex);
					indices.Add(nextRingVertex);
					indices.Add(vertex);
					indices.Add(nextVertex);
					indices.Add(nextRingNextVertex);
					indices.Add(nextRingVertex);
				}
			}
			normals = new List<Vector3>(MathFHelper.CalcNormals(positions.ToArray(), indices.ToArray()));
			return new VertexData
			{
				Indices = indices,
				Positions = positions,
				Normals = normals,
				Uvs = uvs
			};
		}

		/// <summary>
		/// Corners run bottom-left, top-left, top-right, bottom-right, with v2 on the bottom edge
		/// and v1 on the top. The triangles are (0,3,1) and (1,3,2), and no normals are set.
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

		public static Point3[] CalcPolyBoxMesh(Point3[] topPoints, Point3[] bottomPoints)
		{
			List<Point3> trianglePoints = new List<Point3>();
			// Returns null when the two outlines differ in length.
			if (topPoints.Length != bottomPoints.Length)
			{
				return null;
			}
			// Each consecutive pair of points adds two triangles as six points, so n points give
			// 6(n - 1) points. The last point is not joined back to the first, and empty input
			// returns an empty array.
			for (int i = 0; i < topPoints.Length - 1; i++)
			{
				Point3 top = topPoints[i];
				Point3 nextTop = topPoints[i + 1];
				Point3 bottom = bottomPoints[i];
				Point3 nextBottom = bottomPoints[i + 1];
				trianglePoints.Add(top);
				trianglePoints.Add(bottom);
				trianglePoints.Add(nextTop);
				trianglePoints.Add(bottom);
				trianglePoints.Add(nextBottom);
				trianglePoints.Add(nextTop);
			}
			return trianglePoints.ToArray();
		}
	}
}
