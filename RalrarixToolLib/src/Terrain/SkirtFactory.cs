/*
 * SkirtFactory adds a strip of triangles along each border of a square grid. Vertices lying
 * exactly on x = 0, x = gridSize, y = 0 or y = gridSize are gathered with their original indices
 * and sorted along the border. Each border is then copied to the end of mergedXzs, and each
 * neighboring pair is joined to its copies by two triangles.
 */
using System.Collections.Generic;

using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Terrain
{
    public class SkirtFactory
    {
        public static void CreateSkirtList(List<Vector2> vertexes, int gridSize, List<Vector2> mergedXzs, 
            List<Triangle3> mergedTris)
        {
            if (vertexes == null || vertexes.Count == 0)
            {
                return;
            }

            List<Vector3> westVs = new List<Vector3>();
            List<Vector3> eastVs = new List<Vector3>();
            List<Vector3> southVs = new List<Vector3>();
            List<Vector3> northVs = new List<Vector3>();

            int count = vertexes.Count;
            for (int i = 0; i < count; i++)
            {
                Vector2 xz = vertexes[i];
                if (xz.X == 0)
                {
                    // Z carries the vertex's original index as a float; a corner vertex is added
                    // to two sides.
                    westVs.Add(new Vector3(0, xz.Y, i));
                }
                if (xz.X == gridSize)
                {
                    eastVs.Add(new Vector3(gridSize, xz.Y, i));
                }

                if (xz.Y == 0)
                {
                    southVs.Add(new Vector3(xz.X, 0, i));
                }
                if (xz.Y == gridSize)
                {
                    northVs.Add(new Vector3(xz.X, gridSize, i));
                }
            }

            // Sorting along the border makes consecutive entries neighbors, which the strip needs.
            westVs.Sort((a, b) => a.Y.CompareTo(b.Y));
            eastVs.Sort((a, b) => a.Y.CompareTo(b.Y));
            southVs.Sort((a, b) => a.X.CompareTo(b.X));
            northVs.Sort((a, b) => a.X.CompareTo(b.X));

            CreateFourSkirtLists(westVs, eastVs, northVs, southVs, mergedXzs, mergedTris);
        }

        /// <summary>
        /// Arguments arrive in the order west, east, north, south, but the parameters are named
        /// west, east, south, north. As a result the actual south list is built non-reversed and
        /// the actual north list reversed, both after west and east.
        /// </summary>
        private static void CreateFourSkirtLists(List<Vector3> westVs, List<Vector3> eastVs, List<Vector3> southVs,
            List<Vector3> northVs, List<Vector2> resultXzs, List<Triangle3> resultTris)
        {
            CreateOneSkirtList(westVs, true, resultXzs, resultTris);
            CreateOneSkirtList(eastVs, false, resultXzs, resultTris);
            CreateOneSkirtList(northVs, false, resultXzs, resultTris);
            CreateOneSkirtList(southVs, true, resultXzs, resultTris);
        }

        private static void CreateOneSkirtList(List<Vector3> sideVs, bool isReversed, List<Vector2> resultXzs, List<Triangle3> resultTris)
        {
            // startIndex is the index of this side's first copy; it moves up with thisVert, so it
            // always names thisVert's copy.
            int startIndex = resultXzs.Count;
            for (int i = 0; i < sideVs.Count; i++)
            {
                Vector3 v = sideVs[i];
                resultXzs.Add(new Vector2(v.X, v.Y));
            }

            // n border vertices give n - 1 segments and 2n - 2 triangles; a side with one vertex
            // adds its copy but no triangles.
            for (int i = 0; i < sideVs.Count - 1; i++)
            {
                Vector3 thisVert = sideVs[i];
                Vector3 nextVert = sideVs[i + 1];

                Triangle3 t1 = new Triangle3();
                Triangle3 t2 = new Triangle3();

                t1.V0 = (int)thisVert.Z;
                t2.V0 = (int)thisVert.Z;

                // Example with originals 5 and 9 and copies 100 and 101: non-reversed gives
                // (5,100,101) and (5,101,9), reversed gives (5,101,100) and (5,9,101), the same
                // quad with opposite winding.
                if (isReversed)
                {
                    t1.V1 = startIndex + 1;
                    t1.V2 = startIndex;

                    t2.V1 = (int)nextVert.Z;
                    t2.V2 = startIndex + 1;
                }
                else
                {
                    t1.V1 = startIndex;
                    t1.V2 = startIndex + 1;

                    t2.V1 = startIndex + 1;
                    t2.V2 = (int)nextVert.Z;
                }

                resultTris.Add(t1);
                resultTris.Add(t2);

                startIndex++;
            }
        }
    }
}
