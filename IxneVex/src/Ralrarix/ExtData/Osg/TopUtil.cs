/*
 * Computes bounding boxes and ground-plane rectangles for tiled meshes, selects meshes by range
 * and splits a set of meshes into a quadtree of tiles. Throughout, X and Z form the horizontal
 * plane: a Rect's Y holds Z, and a Box's Y is height. TopHelper takes the bounds of points,
 * triangle boxes or mesh lists, filters meshes by a rectangle, and reads a level number from a
 * file name. TopSplit builds a square range around all meshes and subdivides it recursively. It
 * sorts each mesh into the quadrant that holds its center, then returns only the non-empty leaf
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Ralrarix.Kernel;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Tile;
using Ralrarix.Kernel.Helper;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class TopHelper
    {
        /// <summary>
        /// Reads the text between the first "_L" and the next underscore as the level. For example,
        /// "tile_L12_3" gives begin 4, end 8 and Substring(6, 2) = "12". A name with no "_L", or
        /// one starting with "_L", returns -1.
        /// </summary>
        public static int ExtractLevel(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return -1;
            }
            int begin = fileName.IndexOf("_L");
            if (begin > 0)
            {
                int end = fileName.IndexOf('_', begin+1);
                return NumberHelper.ToInt(fileName.Substring(begin+2, end-begin-2));
            }
            return -1;

        }


        public static Box CalcBounds(Vector3[] points)
        {
            // A null or empty input returns a default Box and not an inverted min/max box.
            if (points == null || points.Length == 0) { return new Box(); }

            // The minimums start at double.MaxValue and the maximums at double.MinValue, so the
            // first point replaces both.
            double maxValue = double.MaxValue;

            double minX = maxValue, minY = maxValue, minZ = maxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;

            for (int i = 0; i < points.Length; i++)
            {
                Vector3 vt = points[i];
                minX = Math.Min(minX, vt.X);
                minY = Math.Min(minY, vt.Y);
                minZ = Math.Min(minZ, vt.Z);

                maxX = Math.Max(maxX, vt.X);
                maxY = Math.Max(maxY, vt.Y);
                maxZ = Math.Max(maxZ, vt.Z);
            }

            return Box.CreateFromDouble(minX, minY, minZ, maxX, maxY, maxZ);
        }
        /// <summary>
        /// 三角形的面片坐标
        /// </summary>
        /// <param name="triBounds"></param>
        /// <returns></returns>
        public static Box CalcBounds(BoundingBox[] triBounds)
        {
            // Unions the per-triangle boxes: it takes the smallest of every Min and the largest of
            // every Max on each axis.
            if (triBounds == null || triBounds.Length == 0) { return new Box(); }

            double minValue = double.MaxValue;

            double minX = minValue, minY = minValue, minZ = minValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;

            for (int i = 0; i < triBounds.Length; i++)
            {
                BoundingBox bound = triBounds[i];
                minX = Math.Min(minX, bound.Min.X);
                minY = Math.Min(minY, bound.Min.Y);
                minZ = Math.Min(minZ, bound.Min.Z);

                maxX = Math.Max(maxX, bound.Max.X);
                maxY = Math.Max(maxY, bound.Max.Y);
                maxZ = Math.Max(maxZ, bound.Max.Z);
            }

            return Box.CreateFromDouble(minX, minY, minZ, maxX, maxY, maxZ);
        }

        public static float CalcRadius(BoundingBox bounds)
        {
            // Returns the full diagonal length from Min to Max, not half of it. For example, Min
            // (0,0,0) and Max (3,0,4) give 5.
            return Vector3.Distance(bounds.Min, bounds.Max);
        }

        public static Vector3 CalcCenter(BoundingBox bounds)
        {
            // Interpolating halfway between Min and Max gives the box midpoint.
            return Vector3.Lerp(bounds.Min, bounds.Max, 0.5f);
        }

        public static Rect ToRect(BoundingBox bounds)
        {
            // Drops Y and maps the box's X/Z footprint into a Rect, with Min.Z as the Rect's Y and
            // the Z extent as its height.
            return new Rect(bounds.Min.X, bounds.Min.Z, bounds.Max.X - bounds.Min.X, bounds.Max.Z - bounds.Min.Z);
        }

        /// <summary>
        /// 小块范围
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static Box CalcMeshesBounds(List<TileMesh> meshes)
        {
            // The first mesh's Bounds seed the result, so the default Box is never unioned in. An
            // empty list returns the default Box.
            Box box = new Box();
            for (int i = 0; i < meshes.Count; i++)
            {
                TileMesh mesh = meshes[i];
                if (i == 0)
                {
                    box = mesh.Bounds;
                }
                else
                {
                    box = Box.Union(box, mesh.Bounds);
                }
            }

            return box;
        }

        public static Box CalcMeshesBounds(List<RefTileMesh> meshes)
        {
            Box box = new Box();
            for (int i = 0; i < meshes.Count; i++)
            {
                RefTileMesh mesh = meshes[i];
                // Same seeding as the TileMesh overload; an empty list returns the default Box.
                if (i == 0)
                {
                    box = mesh.Bounds;
                }
                else
                {
                    box = Box.Union(box, mesh.Bounds);
                }
            }

            return box;
        }

        /// <summary>
        /// 小块范围
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static Rect CalcMeshesRange(List<RefTileMesh> meshes)
        {
            // Takes the X/Z footprint of the union of all mesh bounds.
            return CalcMeshesBounds(meshes).ToRect();
        }

        /// <summary>
        /// 范围内影像的包围盒
        /// </summary>
        /// <param name="range"></param>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static Box CalcBoundsFromRange(Rect range, List<RefTileMesh> meshes)
        {
            // Only the meshes' vertical extent is used; their X/Z extent is replaced by the given
            // range.
            Box box = CalcMeshesBounds(meshes);

            // For example, range (0,0,10,4) has center (5,2), which gives min (0, box.Min.Y, 0)
            // and max (10, box.Max.Y, 4).
            Point center = RectHelper.CalcCenter(range);

            double halfWidth = range.Width * 0.5;
            double halfHeight = range.Height * 0.5;

            Point3 minPoint = new Point3(center.X - halfWidth, box.Min.Y, center.Y - halfHeight);
            Point3 maxPoint = new Point3(center.X + halfWidth, box.Max.Y, center.Y + halfHeight);

            return new Box(minPoint, maxPoint);
        }

        /// <summary>
        /// xs and zs are read as parallel arrays indexed by xs.Length. For example, xs {3,5} and zs
        /// {1,4} give Rect(3,1,2,3).
        /// </summary>
        public static Rect CalcUIntCoordRange(uint[] xs, uint[] zs)
        {
            uint minX = uint.MaxValue / 2;
            uint minZ = uint.MaxValue / 2;

            uint maxX = 0;
            uint maxZ = 0;

            for (int i = 0; i < xs.Length; i++)
            {
                uint x = xs[i];
                uint z = zs[i];
                if (x < minX) { minX = x; }
                if (x > maxX) { maxX = x; }

                if (z < minZ) { minZ = z; }
                if (z > maxZ) { maxZ = z; }
            }

            return new Rect(minX, minZ, maxX - minX, maxZ - minZ);
        }

        /// <summary>
        /// 所有与范围相交的网格
        /// </summary>
        /// <param name="range"></param>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static List<RefTileMesh> SelectOverlapMeshes(Rect range, List<RefTileMesh> meshes)
        {
            // Keeps, in input order, every mesh whose Range intersects the given range, so partly
            // overlapping meshes are included.
            List<RefTileMesh> _meshes = new List<RefTileMesh>();
            for (int i = 0; i < meshes.Count; i++)
            {
                RefTileMesh mesh = meshes[i];
                if (range.IntersectsWith(mesh.Range))
                {
                    _meshes.Add(mesh);
                }
            }

            return _meshes;
        }

        /// <summary>
        /// 范围内所有的网格
        /// </summary>
        /// <param name="range"></param>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static List<RefTileMesh> SelectContainedMeshes(Rect range, List<RefTileMesh> meshes)
        {
            // Tests only each mesh's center on X/Z, so a mesh that extends past the range still
            // counts when its center is inside.
            List<RefTileMesh> containedMeshes = new List<RefTileMesh>();
            for (int i = 0; i < meshes.Count; i++)
            {
                RefTileMesh mesh = meshes[i];
                if (range.Contains(new Point(mesh.Center.X, mesh.Center.Z)))
                {
                    containedMeshes.Add(mesh);
                }
            }

            return containedMeshes;
        }

        /// <summary>
        /// Returns the first info whose FileName contains name as a substring, or null if none
        /// does.
        /// </summary>
        public static TileInfo FindInfo(List<TileInfo> infos, string name)
        {
            for (int i = 0; i < infos.Count; i++)
            {
                TileInfo info = infos[i];
                if (info.FileName.IndexOf(name) >= 0)
                {
                    return info;
                }
            }

            return null;
        }

        public static int MaxLevel(List<RefTileMesh> meshes)
        {
            // With an empty list the seed -int.MaxValue (-2147483647) is returned as the level.
            int angle = -int.MaxValue;
            for (int i = 0; i < meshes.Count; i++)
            {
                angle = Math.Max(meshes[i]._Level, angle);
            }

            return angle;
        }

        public static Vector3[] GetTrianglePoints(Triangle3[] triangles, Vector3[] vertexes)
        {
            // An empty triangle array returns null, not an empty array.
            if (triangles.Length == 0) { return null; }

            // Flattens the triangles into three points each, in V0, V1, V2 order, so 2 triangles
            // give 6 points.
            Vector3[] triPoints = new Vector3[triangles.Length * 3];
            int index = 0;
            for (int i = 0; i < triangles.Length; i++)
            {
                Triangle3 tri = triangles[i];
                triPoints[index] = vertexes[tri.V0];
                triPoints[index + 1] = vertexes[tri.V1];
                triPoints[index + 2] = vertexes[tri.V2];

                index += 3;
            }

            return triPoints;
        }
    }

    /// <summary>
    /// 分块
    /// </summary>
    class TopSplit
    {
        /// <summary>
        /// 计算范围,根据宽度与高度正方体划分
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static Rect CalcSquareRootRange(List<RefTileMesh> meshes)
        {
            // Makes a square whose side is the larger of the footprint's width and height,
            // anchored at its Left/Top corner. For example, a 10 by 4 footprint at (0,0) becomes a
            // 10 by 10 square.
            Rect meshRange = TopHelper.CalcMeshesRange(meshes);

            double halfWidth = Math.Max(meshRange.Width, meshRange.Height) * 0.5;

            return new Rect(meshRange.Left, meshRange.Top, 2.0 * halfWidth, 2.0 * halfWidth);
        }

        /// <summary>
        /// Drops leaves that received no meshes during subdivision.
        /// </summary>
        private static List<TileTopNode> FilterEmptyGroup(List<TileTopNode> groups)
        {
            List<TileTopNode> validatedGroups = new List<TileTopNode>();

            for (int i = 0; i < groups.Count; i++)
            {
                TileTopNode node = groups[i];
                if (node.Meshes.Count > 0)
                {
                    validatedGroups.Add(node);
                }
            }

            return validatedGroups;
        }

        public static List<TileTopNode> Split(List<RefTileMesh> meshes, int maxDownLevel)
        {
            Rect range = CalcSquareRootRange(meshes);

            // The root starts at group 0, level 0 and indices (0,0). The root node's Meshes is
            // assigned the caller's list itself.
            TileTopNode rootNode = new TileTopNode(0, range, 0, 0, 0);
            rootNode.Meshes = meshes;

            return Split(rootNode, maxDownLevel);
        }

        public static List<TileTopNode> Split(TileTopNode rootNode, int maxDownLevel)
        {
            List<TileTopNode> resultNodes = new List<TileTopNode>();

            // Collects only leaf nodes: a node reaches resultNodes only when it stops subdividing.
            SplitRecursive(0, rootNode, maxDownLevel, resultNodes);

            // Empty quadrants are added as leaves during recursion, so they are removed here.
            resultNodes = FilterEmptyGroup(resultNodes);

            return resultNodes;
        }
        /// <summary>
        /// 分块递归
        /// </summary>
        /// <param name="downLevel"></param>
        /// <param name="node"></param>
        /// <param name="maxDownLevel"></param>
        /// <param name="resultNodes"></param>
        private static void SplitRecursive(int downLevel, TileTopNode node, int maxDownLevel,
            List<TileTopNode> resultNodes)
        {
            List<RefTileMesh> meshes = node.Meshes;

            // A node stops splitting at the depth limit or when it holds at most one mesh. With
            // maxDownLevel 0 the root is returned unsplit.
            if (downLevel >= maxDownLevel || meshes.Count <= 1)
            {
                resultNodes.Add(node);
                return;
            }

            TileTopNode[] newNodes = new TileTopNode[4];

            Rect range = node.Range;
            double halfWidth = range.Width * 0.5;
            double halfHeight = range.Height * 0.5;

            // The local groupId holds node.Level, so every child gets the parent's level plus one
            // and keeps the parent's GroupId.
            uint groupId = node.Level;
            uint rowIndex = node.XIndex;
            uint colIndex = node.ZIndex;

            // Child 0 covers the lower X and lower Y half. Child 1 covers lower X and upper Y,
            // child 2 upper X and lower Y, and child 3 both upper halves.
            newNodes[0] = new TileTopNode(node.GroupId, new Rect(range.X, range.Y, halfWidth, halfHeight),
                groupId + 1, rowIndex * 2, colIndex * 2);
            newNodes[1] = new TileTopNode(node.GroupId, new Rect(range.X, range.Y + halfHeight, halfWidth, halfHeight),
                groupId + 1, rowIndex * 2, colIndex * 2 + 1);
            newNodes[2] = new TileTopNode(node.GroupId, new Rect(range.X + halfWidth, range.Y, halfWidth, halfHeight),
                groupId + 1, rowIndex * 2 + 1, colIndex * 2);
            newNodes[3] = new TileTopNode(node.GroupId, new Rect(range.X + halfWidth, range.Y + halfHeight, halfWidth, halfHeight),
                groupId + 1, rowIndex * 2 + 1, colIndex * 2 + 1);

            // Each mesh goes to the first child whose range contains its X/Z center. Rect.Contains
            // includes edges, so a center on a shared boundary goes to the lower-numbered child. A
            // mesh whose center lies in no child is not carried further.
            for (int i = 0; i < meshes.Count; i++)
            {
                RefTileMesh mesh = meshes[i];
                Point p = new Point(mesh.Center.X, mesh.Center.Z);

                for (int j = 0; j < newNodes.Length; j++)
                {
                    TileTopNode childNode = newNodes[j];
                    if (childNode.Range.Contains(p))
                    {
                        childNode.Meshes.Add(mesh);
                        break;
                    }
                }
            }

            // All four children are recursed into, including empty ones. An empty child stops
            // immediately because it holds no more than one mesh.
            for (int i = 0; i < newNodes.Length; i++)
            {
                TileTopNode n = newNodes[i];
                SplitRecursive(downLevel + 1, n, maxDownLevel, resultNodes);
            }
        }
    }
}
