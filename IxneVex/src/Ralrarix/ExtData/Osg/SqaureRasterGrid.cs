/*
 * Holds a square raster of (GridSize+1)² height samples and packed pixel values spread over
 * WorldRange, and turns it into textured TileMesh data. Sub-grids are cut either by grid index or
 * by world range; each copies samples into a new grid with its own range. ToMesh can thin and
 * smooth the heights, then triangulates through the supplied IGridToToTriangle and drops triangles
 * touching empty heights. It also maps grid coordinates to world XZ and UVs and encodes the full
 * pixel grid as the texture. Dispose releases both arrays, after which HeightGrid and PixelGrid
 * return null.
 */
#region


using System;
using System.Collections.Generic;
using System.Windows;
using IxneVex.Tile;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Terrain;
using Ralrarix.ToolLib.Tile;

#endregion

namespace Ralrarix.ExtData.Osg
{
	/// <summary>
	///     正方形的高程栅格对象（栅格的大小是 gridSize+1，但范围是 worldRange）
	/// </summary>
	internal class SqaureRasterGrid
	{
		#region Constants

		/// <summary>
		/// Size limit passed to the JPEG encoder for the mesh texture.
		/// </summary>
		public const int OuputTextureSize = 512;

		#endregion

		#region Fields

		private float[,] _heightGrid;

		/// <summary>
		/// One packed colour value per height sample, with the same dimensions as the height grid.
		/// </summary>
		private uint[,] _pixelGrid;

		public readonly Rect WorldRange;

		public readonly uint GridSize;

		#endregion

		#region Constructors

		/// <summary>
		///     构造方法
		/// </summary>
		/// <param name="worldRange">对应的真实世界的空间范围</param>
		/// <param name="gridSize">网格大小，不包括边界。正方形的栅格</param>
		public SqaureRasterGrid(Rect worldRange, uint gridSize)
		{
			WorldRange = worldRange;
			GridSize = gridSize;
			_heightGrid = new float[gridSize + 1, gridSize + 1];
			_pixelGrid = new uint[gridSize + 1, gridSize + 1]; // 象素等于颜色值
		}

		#endregion

		#region Methods

		public void Dispose()
		{
			_heightGrid = null;
			_pixelGrid = null;
		}

		#endregion

		#region Public properties

		public float[,] HeightGrid
		{
			get { return _heightGrid; }
		}

		public uint[,] PixelGrid
		{
			get { return _pixelGrid; }
		}

		/// <summary>
		/// 按照指定的步长获得简化网格（移动时可调用以提高速度）
		/// </summary>
		/// <param name="heightStep">步长</param>
		/// <returns>新栅格</returns>
		public float[,] GetSparseHeightGrid(uint heightStep)
		{
			// Takes every heightStep-th sample on both axes; GridSize 512 with step 2 gives a
			// 257×257 grid from indexes 0, 2, …, 512. Returns null when the step exceeds GridSize.
			uint sparseGridSize = GridSize / heightStep;
			if (sparseGridSize <= 0)
			{
				return null;
			}
			var sparseGrid = new float[sparseGridSize + 1, sparseGridSize + 1];

			for (uint x = 0; x <= sparseGridSize; x++)
			{
				for (uint y = 0; y <= sparseGridSize; y++)
				{
					sparseGrid[x, y] = _heightGrid[x * heightStep, y * heightStep];
				}
			}

			return sparseGrid;
		}

		private Rect CalcSubWorldRange(uint xOrg, uint zOrg, uint subSize)
		{
			// The origin is clamped to the last cell, and the range is the matching fraction of
			// WorldRange. WorldRange (0,0,1000,1000), GridSize 100, xOrg 50 and subSize 25 give X
			// 500 and width 250.
			xOrg = Math.Min(xOrg, GridSize - 1);
			zOrg = Math.Min(zOrg, GridSize - 1);

			Rect tWorldRange = WorldRange;
			double delta = 1.0 / GridSize;
			double x = tWorldRange.X + (xOrg * delta) * tWorldRange.Width;
			double y = tWorldRange.Y + (zOrg * delta) * tWorldRange.Height;
			double xOffset = tWorldRange.Width * subSize * delta;
			double yOffset = tWorldRange.Height * subSize * delta;

			return new Rect(x, y, xOffset, yOffset);
		}

		/// <summary>
		///     截取子栅格数据, Z方向为瓦片上递南下
		/// </summary>
		/// <param name="xOrg">子栅格的【网格左下角】起点对应的整体栅格坐标</param>
		/// <param name="zOrg">子栅格的【网格左下角】起点对应的整体栅格坐标</param>
		/// <param name="subSize">子栅格的大小， 不能为 0</param>
		public SqaureRasterGrid GetSubGrids(uint xOrg, uint zOrg, uint subSize)
		{
			// Copies a (subSize+1)² block from the origin, so blocks started subSize apart share
			// their edge row and column.
			xOrg = Math.Min(xOrg, GridSize - 1);
			zOrg = Math.Min(zOrg, GridSize - 1);

			// 原始栅格数据
			float[,] oldHeightGird = _heightGrid;
			uint[,] oldPixelGrid = _pixelGrid;
			// Source indexes are capped at GridSize, the last sample row and column of this grid.
			uint oldXEnd = GridSize;
			uint oldZEnd = GridSize;

			// 子栅格数据
			Rect subWorldRange = CalcSubWorldRange(xOrg, zOrg, subSize);
			var subGrid = new SqaureRasterGrid(subWorldRange, subSize);
			float[,] subHeightGrid = subGrid._heightGrid;
			uint[,] subPixelGrid = subGrid._pixelGrid;

			for (uint x = 0; x <= subSize; x++)
			{
				for (uint z = 0; z <= subSize; z++)
				{
					uint oldX = Math.Min(xOrg + x, oldXEnd);
					uint oldZ = Math.Min(zOrg + z, oldZEnd);

					subHeightGrid[x, z] = oldHeightGird[oldX, oldZ];
					subPixelGrid[x, z] = oldPixelGrid[oldX, oldZ];
				}
			}
			return subGrid;
		}

		/// <summary>
		/// 使用给定范围，获取子栅格数据，范围自动与本对象相交。
		/// </summary>
		public SqaureRasterGrid GetSubGridsByWorldRange(uint subSize, Rect subWorldRange)
		{
			// The range is first clipped to this grid's range, and the sub-grid spreads subSize
			// cells evenly over the clipped range.
			subWorldRange = Rect.Intersect(WorldRange, subWorldRange);

			double originX = WorldRange.X;
			double originZ = WorldRange.Y;
			double gridStepX = WorldRange.Width / GridSize;
			double gridStepZ = WorldRange.Height / GridSize;

			double subStepX = subWorldRange.Width / subSize;
			double subStepZ = subWorldRange.Height / subSize;

			// 原始栅格数据
			float[,] oldHeightGird = _heightGrid;
			uint[,] oldPixelGrid = _pixelGrid;
			uint oldXEnd = GridSize - 1;
			uint oldZEnd = GridSize - 1;

			// 子栅格数据
			var subGrid = new SqaureRasterGrid(subWorldRange, subSize);
			float[,] subHeightGrid = subGrid._heightGrid;
			uint[,] subPixelGrid = subGrid._pixelGrid;

			// Example: WorldRange (0,0,1000,1000) with GridSize 100 has a source step of 10. A sub
			// range (500,0,500,500) with subSize 50 also steps 10, so x 0 reads column 50 and x 50
			// reads 99 after capping.
			for (uint x = 0; x <= subSize; x++)
			{
				for (uint z = 0; z <= subSize; z++)
				{
					// Nearest-lower sampling: the fractional grid position is truncated, then
					// capped at GridSize-1. Sub-grids cut from adjacent ranges
					// therefore read the same sources at their shared edge.
					uint gridX = Math.Min((uint)((subWorldRange.X - originX + x * subStepX) / gridStepX), oldXEnd);
					uint gridZ = Math.Min((uint)((subWorldRange.Y - originZ + z * subStepZ) / gridStepZ), oldZEnd);

					subHeightGrid[x, z] = oldHeightGird[gridX, gridZ];
					subPixelGrid[x, z] = oldPixelGrid[gridX, gridZ];
				}
			}

			return subGrid;
		}

		/// <summary>
		///     转换为Mesh数据结构
		/// </summary>
		/// <param name="smooth">是否平滑</param>
		/// <param name="maxHeightGridSize">简化到width/height不大于该值</param>
		/// <returns>顶点数据</returns>
		public TileMesh ToMesh(IGridToToTriangle gridToTriangle, bool smooth, uint maxHeightGridSize = 256)
		{
			// 高度图保证是方形的
			uint heightStep;
			// heightStep is how many source cells one used cell spans. A null grid means the step
			// exceeds GridSize, and then no mesh is made.
			float[,] useHeightGrid = PrepareUseHeightGrid(maxHeightGridSize, out heightStep);
			if (useHeightGrid == null)
			{
				return null;
			}

			// sparseGridSize is the used grid's cell count, so Width / sparseGridSize is its cell
			// spacing in world units for smoothing.
			uint sparseGridSize = GridSize / heightStep;
 
			if (smooth)
			{
				RasterHelper.Smooth(useHeightGrid, (float) WorldRange.Width / sparseGridSize);
			}

			Triangle3[] triangles;
			Vector3[] srcVertexes;
			// Vertex X and Z are read below as indexes into useHeightGrid, so the empty-height
			// checks must run before GetTransformedVertexes turns them into world coordinates.
			gridToTriangle.CreateTriangles(useHeightGrid, out triangles, out srcVertexes);
			List<Vector3> vertexes;
			List<Vector2> textureCoords;

			//用于可能存在接边孔洞
			if (HasZeroHeightTriangles(triangles, srcVertexes, useHeightGrid))
			{
				List<Vector3> newVertexs; // 如果存在因缺失导致的洞，则进行删除
				triangles = FilterZeroHeightTriangles(triangles, srcVertexes, useHeightGrid, out newVertexs);
				srcVertexes = newVertexs.ToArray();
			}
			GetTransformedVertexes(sparseGridSize, srcVertexes, out vertexes, out textureCoords);

			return CreateMesh(triangles, vertexes, textureCoords);
		}

		/// <summary>
		/// 准备用于创建Mesh的高度图
		/// </summary>
		private float[,] PrepareUseHeightGrid(uint maxHeightGridSize, out uint heightStep)
		{
			// The step is an integer quotient, so thinning starts only when GridSize is at least
			// twice maxHeightGridSize. For example, 500 against 256 gives step 1 and keeps all
			// samples, while 512 gives step 2.
			heightStep = 1;
			float[,] useHeightGrid;
			if (maxHeightGridSize < GridSize)
			{
				heightStep = GridSize / maxHeightGridSize;
				if (heightStep > 0)
				{
					useHeightGrid = GetSparseHeightGrid(heightStep);
				}
				else // 如果大于currentHeightSize，则直接使用整网面（可能不高效）
				{
					useHeightGrid = _heightGrid;
				}
			}
			else
			{
				useHeightGrid = _heightGrid;
			}
			return useHeightGrid;
		}

		/// <summary>
		/// Maps used-grid coordinates to world XZ over WorldRange inflated by an eighth of a cell
		/// on every side, so the mesh slightly overlaps its neighbours. Width 1000 with 100 cells
		/// inflates by 1.25 per side and steps 10.025, putting index 0 at -1.25 and index 100 at
		/// 1001.25 from the left edge. Heights pass through unchanged.
		/// </summary>
		private void GetTransformedVertexes(uint gridSize, Vector3[] srcVertexes, out List<Vector3> vertexes,
			out List<Vector2> textureCoords)
		{
			//Vector Info
			Rect worldRangeExpended = WorldRange;
			double extX = worldRangeExpended.Width/gridSize/8.0;
			worldRangeExpended.Inflate(extX, extX);

			double originX = worldRangeExpended.X;
			double originZ = worldRangeExpended.Y;
			double stepX = worldRangeExpended.Width / gridSize;
			double stepZ = worldRangeExpended.Height / gridSize;
			double stepTexX = 1.0/ gridSize;
			double stepTexZ = 1.0/ gridSize;//使用gridSize，而不是 sparseGridSize

			vertexes = new List<Vector3>();
			textureCoords = new List<Vector2>();
			// The limits keep UVs half of 1/255 inside the texture, about 0.002 from 0 and 1.
			float minLimit = (1f/255)*0.5f;//为了兼容修改前ET，否则到边界处会出现高度渐变
			float maxLimit = 1 - minLimit;
			foreach (Vector3 srcVertex in srcVertexes)
			{
				var vertex = new Vector3();
				vertex.X = (float) (originX + srcVertex.X*stepX);
				vertex.Z = (float) (originZ + srcVertex.Z*stepZ);
				vertex.Y = srcVertex.Y;

				var texCoor = new Vector2();
				texCoor.X = MathHelper.Clamp((float) (srcVertex.X*stepTexX), minLimit, maxLimit);
				// V runs opposite to grid Z: Z 0 gives V near 1, and Z equal to gridSize gives V
				// near 0.
				texCoor.Y = MathHelper.Clamp((float) (1 - srcVertex.Z*stepTexZ), minLimit, maxLimit);

				vertexes.Add(vertex);
				textureCoords.Add(texCoor);
			}
		}

		/// <summary>
		/// The texture is encoded from the full pixel grid whatever step the heights used. Centre
		/// and radius come from the bounds of the final positions, and the texture name and range
		/// fields get fixed values.
		/// </summary>
		private TileMesh CreateMesh(Triangle3[] triangles, List<Vector3> vertexes, List<Vector2> textureCoords)
		{
			var mesh = new TileMesh
			{
				Triangles = triangles,
				Positions = vertexes.ToArray(),
				Uvs = textureCoords.ToArray(),
				TextureData = TileTextureHelper.ToJpgBytesRestrictSize(_pixelGrid, OuputTextureSize)
			};

			Box bounds = MathFHelper.ToBox(MathFHelper.CalcBoundingBox(mesh.Positions));
			mesh.Center = bounds.Center;
			mesh.Radius = bounds.Radius;

			mesh.TextureFileName = "0";
			mesh.RangeList = new float[4];
			mesh.RangeDataList = new List<string>().ToArray();

			return mesh;
		}

		/// <summary>
		/// Removes triangles on or next to empty heights in three passes and compacts the vertices.
		/// Pass one drops any triangle with a corner at or below -32767 and flags its three
		/// vertices. Pass two drops survivors touching a flagged vertex, widening the hole by one
		/// ring, and counts how many kept triangles use each vertex. Pass three keeps only
		/// triangles whose three vertices are each used more than once and renumbers vertices in
		/// first-use order.
		/// </summary>
		private static Triangle3[] FilterZeroHeightTriangles(Triangle3[] srcTriangles, Vector3[] srcVertexes,
			float[,] heightGrid, out List<Vector3> resultVertexes)
		{
			var resultTris = new List<Triangle3>();
			var reindex1 = new bool[srcVertexes.Length];

			foreach (Triangle3 tri in srcTriangles)
			{
				Vector3 v0 = srcVertexes[tri.V0];
				Vector3 v1 = srcVertexes[tri.V1];
				Vector3 v2 = srcVertexes[tri.V2];
				int xv0 = (int) v0.X;
				int zv0 = (int) v0.Z;
				float h0 = heightGrid[xv0, zv0];
				float h1 = heightGrid[(int) v1.X, (int) v1.Z];
				float h2 = heightGrid[(int) v2.X, (int) v2.Z];

				// 防止正好读到空值，也不添加到后台
				if (h0 <= -32767f || h1 <= -32767f || h2 <= -32767f)
				{
					reindex1[tri.V0] = true;
					reindex1[tri.V1] = true;
					reindex1[tri.V2] = true;
				}
				else
				{
					resultTris.Add(tri);
				}
			}
			srcTriangles = resultTris.ToArray();

			resultTris = new List<Triangle3>();
			var vertexReferedCountMapping = new int[srcVertexes.Length];
			foreach (Triangle3 tri in srcTriangles)
			{
				if (!reindex1[tri.V0] && !reindex1[tri.V1] && !reindex1[tri.V2])
				{
					vertexReferedCountMapping[tri.V0]++;
					vertexReferedCountMapping[tri.V1]++;
					vertexReferedCountMapping[tri.V2]++;
					resultTris.Add(tri);
				}
			}
			srcTriangles = resultTris.ToArray();

			// 防止顶点孤立的情况
			resultTris = new List<Triangle3>();
			resultVertexes = new List<Vector3>();
			var vertexMapping = new int[srcVertexes.Length];
			// The use counts come from pass two and are not updated as pass three drops triangles.
			foreach (Triangle3 tri in srcTriangles)
			{
				Triangle3 newTri = tri;
				if (vertexReferedCountMapping[tri.V0] > 1 && vertexReferedCountMapping[tri.V1] > 1 &&
				    vertexReferedCountMapping[tri.V2] > 1)
				{
					newTri.V0 = GetMappingVertexNo(tri.V0, vertexMapping, resultVertexes, srcVertexes);
					newTri.V1 = GetMappingVertexNo(tri.V1, vertexMapping, resultVertexes, srcVertexes);
					newTri.V2 = GetMappingVertexNo(tri.V2, vertexMapping, resultVertexes, srcVertexes);
					resultTris.Add(newTri);
				}
			}

			return resultTris.ToArray();
		}

		/// <summary>
		/// Uses the same 1-based scheme as the vertex mapping in MeshProcess: zero means not yet
		/// copied, and the returned index is 0-based.
		/// </summary>
		private static int GetMappingVertexNo(int oldVertexNo, int[] vertexMapping, List<Vector3> resultVertexes,
			Vector3[] srcVertexes)
		{
			int newVertexNo = vertexMapping[oldVertexNo];
			if (newVertexNo <= 0)
			{
				resultVertexes.Add(srcVertexes[oldVertexNo]);
				newVertexNo = resultVertexes.Count;
				vertexMapping[oldVertexNo] = newVertexNo;
			}
			return newVertexNo - 1;
		}

		private static bool HasZeroHeightTriangles(Triangle3[] srcTriangles, Vector3[] srcVertexes, float[,] heightGrid)
		{
			// Returns at the first triangle with an empty corner, so the filter runs only when one
			// exists; an empty triangle list gives false.
			foreach (Triangle3 tri in srcTriangles)
			{
				Vector3 v0 = srcVertexes[tri.V0];
				Vector3 v1 = srcVertexes[tri.V1];
				Vector3 v2 = srcVertexes[tri.V2];
				float h0 = heightGrid[(int) v0.X, (int) v0.Z];
				float h1 = heightGrid[(int) v1.X, (int) v1.Z];
				float h2 = heightGrid[(int) v2.X, (int) v2.Z];

				// 防止正好读到空值，也不添加到后台
				if (h0 <= -32767f || h1 <= -32767f || h2 <= -32767f)
				{
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
