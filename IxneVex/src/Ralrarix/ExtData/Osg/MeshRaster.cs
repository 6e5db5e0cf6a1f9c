/*
 * Rasterizes textured tile meshes into a square grid of heights and texel colours covering a world
 * rectangle. GenerateGrid keeps the meshes that overlap the range and reads each one. It turns
 * each mesh into a RasterSource carrying the grid origin and cell steps, then hands it to
 * RenderTriangles. RenderOneTriangle walks each triangle row by row with scan lines, using
 * IntersectOneScanLine to find edge hits and FilterDuplicatedPoints3 to drop repeated ones. It
 * writes a cell only when the new height is greater than the stored one. Cells that no mesh
 * reached are filled at the end from their neighbours.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Mat;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Tile;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// Holds only static methods and no state, so calls share nothing except the grid passed
    /// through them.
    /// </summary>
    class MeshRaster
    {
        /// <summary>
        /// 将网格栅格化（不支持重叠区的精细优先测试）
        /// 输入待栅格化的网格
        /// 输出目标栅格
        /// </summary>
        public static SqaureRasterGrid GenerateGrid(
            Rect worldRange,
            List<RefTileMesh> allSrcRootMeshes,
            uint pixelSize
            ,ILongTaskListener listener
            ,string longTaskName)
        {
            // 只选择位于（layer的geowebjson文件内范围内）相交的mesh
            List<RefTileMesh> meshes = TopHelper.SelectOverlapMeshes(worldRange, allSrcRootMeshes);

            // 补偿最后一个点的偏移
            double xStep = worldRange.Width/(pixelSize - 1);
            // Dividing by pixelSize - 1 puts the first and last cells exactly on the range edges.
            // For example, a width of 1000 with pixelSize 11 gives a step of 100, so cell 0 lies
            // at X and cell 10 at X + 1000.
            double zStep = worldRange.Height / (pixelSize - 1);
            double xOrigin = worldRange.X;
            // 原点为"左下角第一个点"，因为某些数据以此为原点
            double zOrigin = worldRange.Y;

            // The result grid is shared by every mesh below, so overlapping meshes compete per
            // cell through the height test.
            var rasterResult = new SqaureRasterGrid(worldRange, pixelSize);
            // Starts every height at -32767 so the first covered surface always wins the height
            // test, and uncovered cells stay recognisable for the fill step.
            RasterHelper.InitValue(rasterResult.HeightGrid, -32767f);

            // The count of overlapping meshes, not all source meshes, is both the loop bound and
            // the progress total.
            int cnt = meshes.Count;
            for (int i = 0; i < cnt; i++)
            {
                RefTileMesh fileInfo = meshes[i];
                TileMesh tileMesh = fileInfo.ReadMesh();
                // Progress is reported with the zero-based index before mesh i is rasterized, so
                // the last report shows cnt - 1.
                if (listener != null)
                    listener.OnProgress(null, new LongTaskEventArgs(longTaskName, cnt, i, "栅格化"));
                // Meshes without texture bytes are logged and skipped, leaving their cells for the
                // fill step.
                if (tileMesh.TextureData.Length == 0)
                {
                    OsgTopBuilder._LogHelper.AppendLine("MeshRaster.RenderTriangles no texture: " + fileInfo._FileNameOnly);
                    continue;
                }
             
                // RenderOneTriangle uses the source's Xs and Zs directly as grid column and row
                // indices. The origin and steps passed here are what put the vertices into cell
                // units.
                RasterSource source = new RasterSource(tileMesh.Triangles, tileMesh.Positions, tileMesh.Uvs,
                                                       tileMesh.TextureData, 
                                                       new Point(xOrigin, zOrigin),
                                                       xStep,zStep);
                // A mesh that throws is logged and skipped; cells it had already written before
                // the exception stay in the grid.
                try
                {
                    // Writes straight into rasterResult, so nothing is rolled back per mesh.
                    RenderTriangles(source, rasterResult);
                }
                catch
                {
                    OsgTopBuilder._LogHelper.AppendLine("MeshRaster.RenderTriangles wrong mesh: " + fileInfo._FileNameOnly);

                }
            }
            // 尝试对未计算区域进行填充
            RasterHelper.FillEmptyPixels(rasterResult.PixelGrid, true);
            // Pixels and heights are filled by separate calls, each working on its own grid.
            RasterHelper.FillEmptyHeights(rasterResult.HeightGrid, true);
            return rasterResult;
        }

        /// <summary>
        /// 将三角形栅格化为图层
        /// 对梯形图元光栅化算法做了大小优先级测试和优化处理
        /// 经测试光栅化越粗略，效果越好
        /// 算法很简洁，一开始都没有处理垂直扫描线的情况，后来测试发现也没有什么问题
        /// </summary>
        private static void RenderTriangles(RasterSource rasterSource, SqaureRasterGrid rasterResult)
        {
            int[] indices = rasterSource.Indices;
            // Integer division ignores any trailing one or two indices that do not form a full
            // triangle.
            int triCnt = indices.Length/3;
            // 遍历将每个三角栅格化
            for (int triNo = 0; triNo < triCnt; triNo++)
            {
                // Because the height test is a strict greater-than, a later triangle with an equal
                // height never replaces an earlier one.
                RenderOneTriangle(rasterSource, rasterResult, triNo);
            }

        }

        /// <summary>
        /// 将一个三角形栅格化
        /// </summary>
        private static void RenderOneTriangle(RasterSource rasterSource, SqaureRasterGrid resultRasterGrid, int triNo)
        {
            // 获得三个顶点的顶点坐标和纹理ID
            int[] indices = rasterSource.Indices;
            int idx0 = indices[triNo*3];
            int idx1 = indices[triNo*3 + 1];
            int idx2 = indices[triNo*3 + 2];
            var Xs = rasterSource.Xs;
            var Zs = rasterSource.Zs;
            var Us = rasterSource.Us;
            var Vs = rasterSource.Vs;
            
            float[] Heights = rasterSource.Heights;
            float y0 = Heights[idx0];
            float y1 = Heights[idx1];
            float y2 = Heights[idx2];
            uint x0 = Xs[idx0];
            uint x1 = Xs[idx1];
            uint x2 = Xs[idx2];
            uint z0 = Zs[idx0];
            uint z1 = Zs[idx1];
            uint z2 = Zs[idx2];
            
            // idx为下标
            uint u0 = Us[idx0];
            uint u1= Us[idx1];
            uint u2 = Us[idx2];
            uint v0 = Vs[idx0];
            uint v1 = Vs[idx1];
            uint v2 = Vs[idx2];
            //得到三角最小外接正方形
            uint xMin = Math.Min(x0, Math.Min(x1, x2));
            uint xMax = Math.Max(x0, Math.Max(x1, x2));
            uint zMin = Math.Min(z0, Math.Min(z1, z2));
            uint zMax = Math.Max(z0, Math.Max(z1, z2));

            // 如果投影到栅格无覆盖像素区，可能是退化三角形
            if ((xMax - xMin) <= 1 || (zMax - zMin) <= 1)
                return;

            // The texture is indexed as [u, v], with u on the first dimension.
            uint[,] textureGrid = rasterSource.TextureGrid;
            float[,] resultHeightGrid = resultRasterGrid.HeightGrid;
            uint[,] resultPixelGrid = resultRasterGrid.PixelGrid;

            Point3 pt0 = new Point3(x0, y0, z0);
            Point3 pt1 = new Point3(x1, y1, z1);
            Point3 pt2 = new Point3(x2, y2, z2);

            Point uv0 = new Point(u0, v0);
            Point uv1 = new Point(u1, v1);
            Point uv2 = new Point(u2, v2);

            RasterIntersectInfo intersectInfo;

            // trunkNo为了性能在循环前转换好
            uint gridPixelCnt = resultRasterGrid.GridSize;
            // GetUpperBound gives the last valid index, so a texture 256 texels wide yields 255,
            // and U values above it are clamped to the edge texel.
            uint textureBoundX= (uint)textureGrid.GetUpperBound(0);
            uint textureBoundY = (uint)textureGrid.GetUpperBound(1);

            // 求出，扫描线与边的交点，取最靠近屏幕的一个像素作为栅格的一个像素
            for (uint j = zMin; j <= zMax; j++)
            {
                // Each scan row tests all three edges; a vertex on the row can produce two equal
                // hits, which the filter below removes.
                List<RasterIntersectInfo> interInfs = new List<RasterIntersectInfo>();

                // 如果扫描线与边有交点
                if (IntersectOneScanLine(xMin, xMax, j,pt0, pt1, uv0, uv1, out intersectInfo))
                {
                    // The edges are tested in the order 0-1, 0-2, 1-2. When vertex 0 lies on the
                    // row, its two equal hits come out adjacent, which is the only case the filter
                    // merges.
                    interInfs.Add(intersectInfo);
                }
                if (IntersectOneScanLine(xMin, xMax, j,pt0, pt2, uv0, uv2, out intersectInfo))
                {
                    interInfs.Add(intersectInfo);
                }
                if (IntersectOneScanLine(xMin, xMax, j, pt1, pt2, uv1, uv2, out intersectInfo))
                {
                    interInfs.Add(intersectInfo);
                }
                // Tolerance for treating two edge hits as the same point, such as a shared vertex
                // on the scan row.
                double near = 0.000000001;  // 重复点触发断言

                // The filter compares each hit only with the last one kept. If vertex 1 lies on
                // the row, edges 0-1 and 1-2 give equal hits that are not adjacent, so both
                // survive.
                var filteredIntersectInfos = FilterDuplicatedPoints3(interInfs, near);

                if (filteredIntersectInfos.Count >= 2)
                {
                    // Only the first two distinct hits are used; a third hit on the same row is
                    // ignored.
                    RasterIntersectInfo a = filteredIntersectInfos[0];
                    RasterIntersectInfo b = filteredIntersectInfos[1];
                    // 交点排序
                    if (a.Position.X > b.Position.X)
                    {
                        // Swaps so that a is the left hit, which lets the column loop interpolate
                        // from a to b.
                        var c = a;
                        a = b;
                        b = c;
                    }
                    double posXa = a.Position.X;
                    double posXb = b.Position.X;
                    double posYa = a.Position.Y;
                    double posYb = b.Position.Y;

                    double uA = a.Uv.X;
                    double uB = b.Uv.X;
                    double vA = a.Uv.Y;
                    double vB = b.Uv.Y;

                    // When both hits share the same X, subPos is zero and nothing is written for
                    // this row, which avoids dividing by zero.
                    double subPos = posXb - posXa;
                     if (subPos > 0) // 如果两个交点横坐标不同，否则不考虑
                     {
                        // Every column of the bounding box is visited, but only those between the
                        // two hits, compared as doubles, are written.
                        for (uint h = xMin; h <= xMax; h++)
                         {
                             // 如果线阔范围在两个交点之间
                             if (h >= posXa && h <= posXb)
                             {
                                 // Example: with posXa 2.5, posXb 6.5 and h 4, lerpAB is 1.5 / 4 =
                                 // 0.375. The height is then 0.625·posYa + 0.375·posYb.
                                 double lerpAB = (h - posXa)/subPos;   // 百分比，原为（h-posXa)/(posXb - posXa)
                                 float height = (float)((1 - lerpAB) * posYa + lerpAB * posYb);
                                 // Texture coordinates are truncated toward zero after
                                 // interpolation and then clamped to the last texel.
                                 uint tmpU = (uint)((1 - lerpAB) * uA + lerpAB * uB);
                                 uint tmpV = (uint)((1 - lerpAB) * vA + lerpAB * vB);
                                 // 将值约束到最大值
                                 tmpU = Math.Min(tmpU, textureBoundX);
                                 tmpV = Math.Min(tmpV, textureBoundY);

                                 // 位置坐标limit secure
                                 uint pos_x = Math.Min(h, gridPixelCnt);
                                 uint pos_y = Math.Min(j, gridPixelCnt);
                                 // The stored value is -32767 until some surface has written this
                                 // cell.
                                 float preHeight = resultHeightGrid[pos_x, pos_y];
                                 //把成绩写到投影结果图中
                                 if (height > preHeight) // 如果新的值更靠近摄像机
                                 {
                                     // Height and pixel are written together, so a cell's colour
                                     // always comes from the triangle that won its height test.
                                     resultHeightGrid[pos_x, pos_y] = height;
                                     resultPixelGrid[pos_x, pos_y] = textureGrid[tmpU, tmpV];
                                 }
                                 
                             }
                         }
                     }
                }
                else if (filteredIntersectInfos.Count == 1)
                {
                    // A single distinct hit, such as where the row passes through one vertex only,
                    // writes just that one cell.
                    RasterIntersectInfo item = filteredIntersectInfos[0];
                    // The hit's X is truncated toward zero to pick the column.
                    uint pos_x = (uint)item.Position.X;

                    float height = (float)item.Position.Y;
                    uint u = (uint)item.Uv.X;
                    uint v = (uint)item.Uv.Y;
                    // 限定（u，v）贴图范围
                    u = Math.Min(u, textureBoundX);
                    v = Math.Min(v, textureBoundY);


                    uint pos_x2 = Math.Min(pos_x, gridPixelCnt);
                    uint pos_y2 = Math.Min(j, gridPixelCnt);
                    float preHeight = resultHeightGrid[pos_x2, pos_y2];
                    if (height > preHeight)
                    {
                        resultHeightGrid[pos_x2, pos_y2] = height;
                        resultPixelGrid[pos_x2, pos_y2] = textureGrid[u, v];
                    }
                }
            }
            
        }
    
        /// <summary>
        /// 两个三角形边的绕行方向一致，所以不需要在指令中处理空间关系
        /// </summary>
        /// <param name="xMin"></param>
        /// <param name="xMax"></param>
        /// <param name="y"></param>
        /// <param name="pt0"></param>
        /// <param name="pt1"></param>
        /// <param name="uv0"></param>
        /// <param name="uv1"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private static bool IntersectOneScanLine(uint xMin, uint xMax, uint y,
            Point3 pt0, Point3 pt1, Point uv0, Point uv1,out RasterIntersectInfo result)
        {
            // Assigned up front so the out parameter is set on both early-false paths.
            result = new RasterIntersectInfo();

            // 如果垂直，新举算法似乎不会出现此问题
            if (pt0.Z == pt1.Z) return false;

            // 由于不做横向扫描，所以采取此法，将边重建回来
            double hitLambda, yLambda;
            Point intConPt;
            bool hit;
            // The scan line is the segment from (xMin, y) to (xMax, y) in the X-Z plane, and the
            // edge is projected onto the same plane. intConPt carries the hit as (X, Z).
            if (Line2.IntersectSegmentAdvance(
                // 扫描线
                xMin, y, xMax, y,
                // 被扫描的边
                pt0.X, pt0.Z, pt1.X, pt1.Z,
                // 输出
                out hitLambda, out yLambda, out intConPt, out hit))
            {
                // This is the position along the edge, from pt0 toward pt1.
                double hitYLambda = yLambda;

                // Height and UV are interpolated with the parameter along the edge, not along the
                // scan line.
                double posY2 = pt0.Y * (1 - hitYLambda) + pt1.Y * hitYLambda;
                double u2 = uv0.X * (1 - hitYLambda) + uv1.X * hitYLambda;
                double v2 = uv0.Y * (1 - hitYLambda) + uv1.Y * hitYLambda;
                // Example: for an edge with heights 10 and 20, a reported edge parameter of 0.25
                // gives a height of 0.75·10 + 0.25·20 = 12.5. The Y of intConPt becomes the Z of
                // the result.
                result = new RasterIntersectInfo(new Point3(intConPt.X, posY2, intConPt.Y),
                                                 new Point(u2, v2));
                return true;
            }
            else
            {
                return false;
            }

        }
   
        /// <summary>
        /// 过滤掉重复位置的交点
        /// </summary>
        /// <returns></returns>
        private static List<RasterIntersectInfo> FilterDuplicatedPoints3(List<RasterIntersectInfo> srcInfos
            , double minDis = 0.000000001, bool clearPolyBeginEnd = false)
        {
            // Always returns a new list, which is empty for null or empty input.
            List<RasterIntersectInfo> results = new List<RasterIntersectInfo>();
            // 外部若干检查
            if (srcInfos == null || srcInfos.Count <= 0)
                return results;

            // 遍历所有内部压入点，若有重复则跳过
            int totalCount = srcInfos.Count;
            // The first hit is always kept as the reference.
            RasterIntersectInfo lastInfo = srcInfos[0];
            results.Add(lastInfo);
            for (int i = 1; i < totalCount; i++)
            {
                RasterIntersectInfo info = srcInfos[i];
                //若不是特别接近则新建
                if (Math.Abs(info.Position.X - lastInfo.Position.X) > minDis || Math.Abs(info.Position.Y - lastInfo.Position.Y) > minDis
                    || Math.Abs(info.Position.Z - lastInfo.Position.Z) > minDis)
                {
                    // lastInfo moves only when a point is kept, so a run of near-equal points
                    // collapses onto its first member.
                    results.Add(info);
                    lastInfo = info;
                }
            }
            // 最终，若起始位置和结束位置是Poly类型（首尾相等），去重
            if (clearPolyBeginEnd && results.Count > 3 && Math2.NearEqualPoint3(results[0].Position, results[results.Count - 1].Position, 1e-13))
            {
                // Requires clearPolyBeginEnd and more than three kept points, and compares the
                // ends with its own tolerance of 1e-13.
                results.RemoveAt(results.Count - 1); // 移除末尾冗余点

            }
            return results;
        }
    }
    
}
