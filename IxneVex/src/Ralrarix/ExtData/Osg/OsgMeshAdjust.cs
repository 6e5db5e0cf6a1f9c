/*
 * Converts TileMesh data in place, unless the mesh, its positions or its UVs are null. Positions
 * get Y and Z swapped, and texture V becomes 1 - V, so 0.25 becomes 0.75. When there are positions
 * and the radius is not positive, the center and radius are computed from the converted positions.
 * AdjsutCenter applies the same Y-Z swap to a single point.
 */
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class OsgMeshAdjust
    {
        /// <summary>
        /// 调整有效的顶点，用当前坐标系
        /// </summary>
        /// <param name="mesh"></param>
        public static void VerifyMeshData(TileMesh mesh)
        {
            if (mesh == null)
                return;

            if (mesh.Positions == null || mesh.Uvs == null)
                return;

            // The arrays are changed in place, so running VerifyMeshData twice on one mesh swaps
            // the axes back and restores the original V values.
            AdjustVertexes(mesh.Positions);

            AdjustTextureCoords(mesh.Uvs);

            if (mesh.Positions.Length > 0 && mesh.Radius <= 0)
            {
                var range = Box.CalcRange(mesh.Positions.ToPoints().ToArray());
                mesh.Center = range.Center;
                mesh.Radius = range.Radius;
            }
        }

        public static void AdjsutCenter(ref Point3 center)
        {
            double temp = center.Z;
            center.Z = center.Y;
            center.Y = temp;
        }

        private static void AdjustVertexes(Vector3[] verts)
        {
            for (int i = 0; i < verts.Length; i++)
            {
                Vector3 pt = verts[i];

                float temp = pt.Z;
                pt.Z = pt.Y;
                pt.Y = temp;

                verts[i] = pt;
            }
        }

        public static void AdjustTextureCoords(Vector2[] verts)
        {
            for (int i = 0; i < verts.Length; i++)
            {
                Vector2 pt = verts[i];
                pt.Y = 1.0f - pt.Y;
                verts[i] = pt;
            }
        }
    }
}
