/*
 * Precomputes per-triangle data for a TileMesh in parallel arrays indexed by triangle number. The
 * arrays hold the axis-aligned size, the largest extent, the bounding box, and the index of the
 * vertex with the greatest Y. All arrays are filled once in the constructor from the mesh's
 * positions and triangles.
 */
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using System;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class MeshInfo
    {
        public const int MaxTriNoCount = 10;

        public Vector3[] TriSizes;//x,y,z
        public float[] TriMaxSizes;
        public BoundingBox[] TriBounds;
        public int[] TriHighVertexNos;
        /// <summary>
        /// Every entry starts as false, and nothing in this class changes it.
        /// </summary>
        public bool[] TriRemoved;
        public TileMesh _mesh;

        public MeshInfo(TileMesh mesh)
        {
            _mesh = mesh;
            Init(mesh);
        }

        private void Init(TileMesh mesh)
        {
            Vector3[] positions = mesh.Positions;
            Triangle3[] triangles = mesh.Triangles;

            TriSizes = new Vector3[triangles.Length];
            TriMaxSizes = new float[triangles.Length];
            TriBounds = new BoundingBox[triangles.Length];
            TriHighVertexNos = new int[triangles.Length];
            TriRemoved = new bool[triangles.Length];

            for (int tri = 0; tri < triangles.Length; tri++)
            {
                var tri3 = triangles[tri];

                var p0 = positions[tri3.V0];
                var p1 = positions[tri3.V1];
                var p2 = positions[tri3.V2];
                float minX = (float)Math.Min(Math.Min(p0.X, p1.X), p2.X);
                float minY = (float)Math.Min(Math.Min(p0.Y, p1.Y), p2.Y);
                float minZ = (float)Math.Min(Math.Min(p0.Z, p1.Z), p2.Z);

                float maxX = (float)Math.Max(Math.Max(p0.X, p1.X), p2.X);
                float maxY = (float)Math.Max(Math.Max(p0.Y, p1.Y), p2.Y);
                float maxZ = (float)Math.Max(Math.Max(p0.Z, p1.Z), p2.Z);

                float sizeX = maxX - minX;
                float sizeY = maxY - minY;
                float sizeZ = maxZ - minZ;

                TriSizes[tri] = new Vector3(sizeX, sizeY, sizeZ);
                TriMaxSizes[tri] = Math.Max(sizeX, Math.Max(sizeY, sizeZ));

                // Ties go to V0, then V1. For p0 (0,0,0), p1 (2,1,0) and p2 (1,3,4), neither p0.Y
                // nor p1.Y reaches maxY 3, so V2 is chosen. TriSizes gets (2,3,4) and TriMaxSizes
                // gets 4.
                if (p0.Y >= maxY)
                    TriHighVertexNos[tri] = tri3.V0;
                else if (p1.Y >= maxY)
                    TriHighVertexNos[tri] = tri3.V1;
                else
                    TriHighVertexNos[tri] = tri3.V2;

                TriBounds[tri] = new BoundingBox(
                    new Vector3(minX, minY, minZ),
                    new Vector3(maxX, maxY, maxZ));

            }
        }
    }
}
