/*
 * Removes unwanted triangles from a TileMesh and rebuilds its position and UV arrays so that only
 * vertices still in use remain. AlignFilterSmall snaps every position onto a coarse XZ lattice and
 * whole-unit heights, then drops triangles that are tiny on both X and Z. FilterSmallGroups
 * instead marks triangles in MeshInfo.TriRemoved: it uses a FlatTriIndex over triangle bounds,
 * first for isolated small triangles and then for small clusters. Both hand the kept list to
 * PackTriangles, which renumbers vertices in first-use order. AdjustVertical edits positions in
 * place so that steep edges stand vertical, and it leaves the triangles unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVex.Tile;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 用于当 TileMesh 中，部分三角形被过滤后，更新 Mesh 中的顶点数据
    /// </summary>
    internal class MeshProcess
    {
        #region Constants

        private const float SelYRadius = 1f;
        private const float SelXzExpand = 0.2f;

        /// <summary>
        /// TinySize: a neighbour at or under it on X or Z does not count. LargeSize: triangles
        /// under it on both X and Z are tested for removal, and groups whose corner distance is
        /// under it are removed. LargeRadius makes that group search window LargeSize wide.
        /// </summary>
        private const float TinySize = 1f;
        private const float LargeSize = 5f;
        private const float LargeRadius = 0.5f*LargeSize;

        #endregion

        #region Private static methods

        /// <summary>
        /// Returns the packed index of source vertex vNo and copies its position and UV on first
        /// use. vertexMapping holds 1-based result indexes, so the zero default means not yet
        /// copied. If source vertex 7 is met first, it is appended at index 0 and vertexMapping[7]
        /// becomes 1, so later references to 7 return 0 without a second copy.
        /// </summary>
        private static int MappingResultVertex(Vector3[] srcVertexes, Vector2[] srcTextureCoords,
            int vNo, Vector3[] modifiedVertexes, bool[] modifiedVertexMarks,
            List<Vector3> resultVertexes, List<Vector2> resultTextureCoords, int[] vertexMapping)
        {
            int vertexNo = vertexMapping[vNo];
            if (vertexNo <= 0)
            {
                if (modifiedVertexMarks[vNo])
                {
                    resultVertexes.Add(modifiedVertexes[vNo]);
                }
                else
                {
                    resultVertexes.Add(srcVertexes[vNo]);
                }

                resultTextureCoords.Add(srcTextureCoords[vNo]);

                vertexNo = resultVertexes.Count;
                vertexMapping[vNo] = vertexNo;
            }
            return vertexNo - 1;
        }

        /// <summary>
        /// Replaces the mesh's triangles with resultTris, which must index the current Positions.
        /// Positions and Uvs shrink to the vertices those triangles use, in first-use order, and
        /// the entries of resultTris are rewritten in place.
        /// </summary>
        private static void PackTriangles(TileMesh mesh, Triangle3[] resultTris)
        {
            // Old Data
            Vector3[] positions = mesh.Positions;
            Vector2[] textureCoords = mesh.Uvs;
            int posCount = positions.Length;
            var modifiedVertexes = new Vector3[posCount];
            var modifiedVertexMarks = new bool[posCount];
            Triangle3[] triangles = mesh.Triangles;
            // An equal triangle count is taken to mean nothing was filtered, so the mesh is left
            // untouched and resultTris is not assigned.
            if (resultTris.Length == triangles.Length)
            {
                return;
            }

            // Results
            var resultVertexes = new List<Vector3>();
            var resultTextureCoords = new List<Vector2>();
            
            var vertexMapping = new int[posCount];
            for (int i = 0; i < resultTris.Length; i++)
            {
                Triangle3 newTri = resultTris[i];
                newTri.V0 = MappingResultVertex(positions, textureCoords, newTri.V0, 
                    modifiedVertexes, modifiedVertexMarks, resultVertexes, resultTextureCoords, vertexMapping);
                newTri.V1 = MappingResultVertex(positions, textureCoords, newTri.V1, 
                    modifiedVertexes, modifiedVertexMarks, resultVertexes, resultTextureCoords, vertexMapping);
                newTri.V2 = MappingResultVertex(positions, textureCoords, newTri.V2, 
                    modifiedVertexes, modifiedVertexMarks, resultVertexes, resultTextureCoords, vertexMapping);
                resultTris[i] = newTri;
            }

            // Apply
            mesh.Triangles = resultTris;
            // Vertices that no kept triangle references are never copied, so they disappear here.
            mesh.Positions = resultVertexes.ToArray();
            mesh.Uvs = resultTextureCoords.ToArray();
        }

        /// <summary>
        /// Makes an edge vertical when it is far steeper than it is wide. The width is the larger
        /// of the X and Z differences. If the height difference exceeds both three times that width
        /// and 3 units, the lower vertex takes the higher one's X and Z. The change is written back
        /// into srcVertexes and true is returned.
        /// </summary>
        private static bool AdjustOneEdge(Vector3[] srcVertexes, int vNo0, int vNo1)
        {
            Vector3 v0 = srcVertexes[vNo0];
            Vector3 v1 = srcVertexes[vNo1];

            float xzDiff = Math.Max(Math.Abs(v0.X - v1.X), Math.Abs(v0.Z - v1.Z));
            float yDiff = Math.Abs(v0.Y - v1.Y);

            // Example: v0 (0,0,0) and v1 (1,10,0.5) give width 1 and height 10, which passes both
            // tests, so v0 becomes (1,0,0.5).
            if (yDiff > xzDiff * 3.0 && yDiff > 3.0) // 乘3，别太敏感
            {
                if (v0.Y < v1.Y)
                {
                    v0.X = v1.X;
                    v0.Z = v1.Z;
                    srcVertexes[vNo0] = v0;
                }
                else
                {
                    v1.X = v0.X;
                    v1.Z = v0.Z;
                    srcVertexes[vNo1] = v1;
                }
                return true;
            }
            return false;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// 调整连接两个点的边的高度差过大的情况，使两个点的实际距离能和相对高度相匹配。
        /// 这是因为在冒泡或简化网格的时候，会产生大量不相关的顶点属性。
        /// 另外，如果直接去掉三角形，但保留顶点数据的话，会导致后面的内存问题
        /// </summary>
        /// <param name="mesh"></param>
        public static void AdjustVertical(TileMesh mesh)
        {
            // Old Data
            Vector3[] positions = mesh.Positions;

            int posCount = positions.Length;
            Triangle3[] triangles = mesh.Triangles;

            // Compute
            int triangleCount = triangles.Length;
            // Edges are adjusted in triangle order against the live positions array. A vertex
            // moved by one edge is seen in its new place by later edges, and a shared vertex can
            // move more than once.
            for (int i = 0; i < triangleCount; i++)
            {
                Triangle3 triangle = triangles[i];
                AdjustOneEdge(positions, triangle.V0, triangle.V1);
                AdjustOneEdge(positions, triangle.V0, triangle.V2);
                AdjustOneEdge(positions, triangle.V1, triangle.V2);
            }
        }

		/// <summary>
		/// Snaps X and Z onto a lattice of spacing step, anchored half a step below the bounds'
		/// minimum, and truncates Y to whole units above the lowest height, writing back into
		/// mesh.Positions.
		/// </summary>
		private static void AlignCoordToGrid(TileMesh mesh, float step = 2.0f)
		{
            // Do align
            Vector3[] positions = mesh.Positions;
	        Box bnds = MathFHelper.CalcBounds(positions);
            var sizeX = (float)(bnds.Max.X - bnds.Min.X);
	        var sizeZ = (float)(bnds.Max.Z - bnds.Min.Z);
	        // A mesh with no extent on X or Z is left alone, since the scale factors below divide
	        // by these sizes.
	        if (sizeX <= 0 || sizeZ <= 0)
	        {
	            return;
	        }

            var minX = (float) bnds.Min.X;
            var minY = (float) bnds.Min.Y;
		    var minZ = (float) bnds.Min.Z;
			var half = 0.5f * step;
		    var unitY = 1.0f;//保留真实高度差
			minX -= half;
			minZ -= half;
			// Offsets are stretched by one step over the whole size before truncation. With step
			// 2, minX 0 and sizeX 10, the origin becomes -1 and coeX 1.2. X 0 gives 1·1.2/2 = 0.6
			// → 0 → -1, and X 10 gives 11·1.2/2 = 6.6 → 6 → 11.
			float coeX = 1f + step/sizeX;
		    float coeZ = 1f + step / sizeZ;
			for (int vNo = 0; vNo < positions.Length; vNo++)
			{
				Vector3 pos = positions[vNo];
				pos.X = minX + (int) ((pos.X - minX)*coeX/step) * step;
			    // The int cast applies to the offset before the division by unitY, so with unitY 1
			    // a height of minY+3.7 becomes minY+3.
			    pos.Y = minY + (int) (pos.Y - minY)/unitY*unitY;
                pos.Z = minZ + (int) ((pos.Z - minZ)*coeZ/step) * step;

				positions[vNo] = pos;
			}
		}

        /// <summary>
        /// 简单过滤，去掉 X/Z 方向上非常小的部分，用于对整个网格进行处理，增快后续计算效率
        /// </summary>
        /// <param name="mesh"></param>
        public static void AlignFilterSmall(TileMesh mesh)
        {
            // Alignment must run first, because MeshInfo measures triangles from the snapped
            // positions.
            AlignCoordToGrid(mesh);

            MeshInfo info = new MeshInfo(mesh);

            var OriginalDataOffer_WarterMask_OutputDataSize = 0.1f;
            // Old Data
            Triangle3[] srcTriangles = mesh.Triangles;
            var resultTriangles = new List<Triangle3>();

            for (int srcTriNo = 0; srcTriNo < srcTriangles.Length; srcTriNo++)
            {
                Vector3 triSize = info.TriSizes[srcTriNo];
                float triSubCount = info.TriMaxSizes[srcTriNo];
                // A triangle is dropped only when its size is under 0.1 on both X and Z; its Y
                // size is not considered.
                if (triSize.X < OriginalDataOffer_WarterMask_OutputDataSize && triSize.Z < OriginalDataOffer_WarterMask_OutputDataSize)
                {
                    continue;
                }

                Triangle3 srcTri = srcTriangles[srcTriNo];

                resultTriangles.Add(srcTri);
            }

            PackTriangles(mesh, resultTriangles.ToArray());
        }

        /// <summary>
        /// Removes small triangles that stand alone or form small clusters. All marks go into
        /// info.TriRemoved, which the helpers also read to skip marked triangles. Because of that,
        /// the group pass sees every removal made by the single pass.
        /// </summary>
        private static void FilterSmallGroups(TileMesh mesh)
        {
            MeshInfo info = new MeshInfo(mesh);

            // Old Data
            Triangle3[] srcTriangles = mesh.Triangles;
            var resultTriangles = new List<Triangle3>();

            #region Mark Removed, but use same memory

            var triIndex = new FlatTriIndex(info.TriBounds, 16, 16);
            for (int srcTriNo = 0; srcTriNo < srcTriangles.Length; srcTriNo++)
            {
                Vector3 triSize = info.TriSizes[srcTriNo];
                // Only triangles under LargeSize on both X and Z are tested; larger ones are never
                // marked here but still count as neighbours.
                if (triSize.X < LargeSize && triSize.Z < LargeSize)
                {
                    MarkSingleSelf(triIndex, info, srcTriNo);
                }
            }

            for (int srcTriNo = 0; srcTriNo < srcTriangles.Length; srcTriNo++)
            {
                Vector3 triSize = info.TriSizes[srcTriNo];
                if (triSize.X < LargeSize && triSize.Z < LargeSize)
                {
                    MarkSmallGroup(triIndex, info, srcTriNo);
                }
            }

            #endregion

            for (int srcTriNo = 0; srcTriNo < srcTriangles.Length; srcTriNo++)
            {
                if (info.TriRemoved[srcTriNo])
                { // 说明在 MarkSmallGroup 中已经被设置为移除的状态了
                    continue;
                }

                resultTriangles.Add(srcTriangles[srcTriNo]);
            }

            PackTriangles(mesh, resultTriangles.ToArray());
        }

        #endregion

        #region Non public static methods


        /// <summary>
        /// Returns a copy of the bounds widened by SelXzExpand on each XZ side, with Y replaced by
        /// a band of ±SelYRadius around the centre. For example, X 0..2 and Y 5..9 become X
        /// -0.2..2.2 and Y 6..8.
        /// </summary>
        private static BoundingBox PrepareExpendedSelectBounds(BoundingBox bounds)
        {
            Vector3 center = BoundsHelper.CalcCenter(bounds);
            var newBounds = new BoundingBox(bounds.Min, bounds.Max);
            newBounds.Min.X -= SelXzExpand;
            newBounds.Min.Z -= SelXzExpand;
            newBounds.Max.X += SelXzExpand;
            newBounds.Max.Z += SelXzExpand;

            newBounds.Min.Y = center.Y - SelYRadius;
            newBounds.Max.Y = center.Y + SelYRadius;

            return newBounds;
        }

        /// <summary>
        /// Builds a box of fixed half-sizes around the bounds' centre and ignores the original
        /// extent; with LargeRadius and SelYRadius it is 5 wide on X and Z and 2 high.
        /// </summary>
        private static BoundingBox PrepareBoundsWithSize(BoundingBox bounds, float yRadius, float xzRadius)
        {
            Vector3 center = BoundsHelper.CalcCenter(bounds);
            return new BoundingBox(new Vector3(
                center.X - xzRadius, center.Y - yRadius, center.Z - xzRadius), new Vector3(
                    center.X + xzRadius, center.Y + yRadius, center.Z + xzRadius));
        }

        /// <summary>
        /// Grows a group from srcTriNo by pulling in candidates whose bounds touch the group's
        /// widened bounds and merging their bounds in. Only the given candidate set is searched,
        /// not the index. The loop ends on a pass that adds nothing, and every productive pass
        /// shrinks the set, so it terminates. Members are returned in groupTriNos, starting with
        /// srcTriNo.
        /// </summary>
        private static BoundingBox CalcLargedGroupBounds(MeshInfo info, int srcTriNo, HashSet<int> triNosToMerge, out List<int> groupTriNos)
        {
            groupTriNos = new List<int> {srcTriNo};
            BoundingBox newBounds = info.TriBounds[srcTriNo];
            while (true)
            {
                // The widened box is fixed for a whole pass, so candidates reachable only through
                // bounds merged later in the same pass join on the next pass.
                BoundingBox newBounds1 = PrepareExpendedSelectBounds(new BoundingBox(newBounds.Min, newBounds.Max));
                int updated = 0;

                var newTriNosToMerge = new HashSet<int>();
                foreach (int tmpTriNo in triNosToMerge)
                {
                    BoundingBox bnds = info.TriBounds[tmpTriNo];
                    if (!bnds.Intersects(newBounds1))
                    {
                        newTriNosToMerge.Add(tmpTriNo);
                        continue;
                    }
                    groupTriNos.Add(tmpTriNo);

                    newBounds = BoundingBox.CreateMerged(newBounds, bnds);
                    updated++;
                }

                if (updated <= 0)
                {
                    break;
                }
                triNosToMerge = newTriNosToMerge;
            }
            return newBounds;
        }

        /// <summary>
        /// Returns the index hits other than srcTriNo, skipping triangles already marked removed
        /// and those at most TinySize on X or Z; an empty set means no usable neighbour.
        /// </summary>
        private static HashSet<int> SelectAndVerify(FlatTriIndex triIndex, MeshInfo info, BoundingBox selBounds, int srcTriNo)
        {
            var foundTriNos1 = new HashSet<int>();

            HashSet<int> foundTriNos = triIndex.SelectHash(selBounds);
            foundTriNos.Remove(srcTriNo);
            foreach (int tmpTriNo in foundTriNos)
            {
                if (info.TriRemoved[tmpTriNo])
                {
                    continue;
                }

                Vector3 triSize = info.TriSizes[tmpTriNo];
                if(triSize.X <= TinySize || triSize.Z <= TinySize)
                {
                    continue;
                }
                foundTriNos1.Add(tmpTriNo);
            }
            return foundTriNos1;
        }

        private static void MarkSingleSelf(FlatTriIndex triIndex, MeshInfo info, int srcTriNo)
        {
            if (info.TriRemoved[srcTriNo])
            {
                return;
            }

            // 赋值为自身的大小外扩，在XZ方向外扩
            BoundingBox selBounds = PrepareExpendedSelectBounds(info.TriBounds[srcTriNo]);
            HashSet<int> foundTriNos1 = SelectAndVerify(triIndex, info, selBounds, srcTriNo);
            if (foundTriNos1.Count <= 0)
            {
                info.TriRemoved[srcTriNo] = true;
                return;
            }
        }

        private static void MarkSmallGroup(FlatTriIndex triIndex, MeshInfo info, int srcTriNo)
        {
            if (info.TriRemoved[srcTriNo])
            {
                return;
            }

            // 赋值为自身的大小外扩，在XZ方向外扩
            BoundingBox selBounds = PrepareBoundsWithSize(info.TriBounds[srcTriNo], SelYRadius, LargeRadius);
            // The search window is a fixed LargeSize-wide box around the centre and is not scaled
            // to the triangle.
            HashSet<int> foundTriNos1 = SelectAndVerify(triIndex, info, selBounds, srcTriNo);
            if (foundTriNos1.Count <= 0)
            {
                info.TriRemoved[srcTriNo] = true;
                return;
            }

            List<int> groupTriNos;
            BoundingBox groupBounds = CalcLargedGroupBounds(info, srcTriNo, foundTriNos1, out groupTriNos);
             // When the distance between the group bounds' min and max XZ corners is under
             // LargeSize, every member is marked removed, srcTriNo included; otherwise all are
             // kept.
             if (Math2.Distance(groupBounds.Min.X, groupBounds.Min.Z, groupBounds.Max.X, groupBounds.Max.Z) < LargeSize)
             {
                 foreach (int groupTriNo in groupTriNos)
                 {
                     info.TriRemoved[groupTriNo] = true;
                 }
             }
        }

        #endregion
    }

}
