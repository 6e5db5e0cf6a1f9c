/*
 * Mesh keeps triangle geometry as arrays (triangles index into Positions, with normals and UVs
 * alongside) plus a center and a radius. Bounds are computed from Positions on the first read of
 * Bounds and then served from the cache. The copy helpers move array references rather than
 * contents, so copied meshes share storage. The static helpers either fold per-mesh boxes into one
 * union or build a box from a chosen subset of triangles.
 */
using System;
using System.Collections.Generic;

using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Meshes
{
    public abstract class Mesh : IBounds
    {
        public Point3 Center;
        public double Radius;
        /// <summary>
        /// Each entry's V0, V1 and V2 are indices into Positions, as CalcBoundsFromTriNos reads
        /// them.
        /// </summary>
        public Triangle3[] Triangles;
        public Vector3[] Positions;
        public Vector3[] Normals;
        public Vector2[] Uvs;

        /// <summary>
        /// Null until Bounds is first read; after that the stored box is returned without looking
        /// at Positions again.
        /// </summary>
        private Kernel.Box _bounds;

        /// <summary>
        /// 那些内部依赖其它的不算.(FromJoinNode可能找不到子孙)
        /// </summary>
        /// <returns></returns>
        public abstract bool IsLeaf();
        public abstract List<string> GetSubNames();

        /// <summary>
        /// Only references are assigned, so both meshes then point at the same arrays, and an
        /// in-place change through one, such as Translate, shows in the other.
        /// </summary>
        public virtual void ShallowCopyFrom(Mesh src)
        {
            Center = src.Center;
            Radius = src.Radius;
            Triangles = src.Triangles;
            Positions = src.Positions;
            Normals = src.Normals;
            Uvs = src.Uvs;
        }

        /// <summary>
        /// Assigns the same six fields as ShallowCopyFrom, so the arrays end up shared here as
        /// well.
        /// </summary>
        public virtual void CopyDataFrom(Mesh src)
        {
            Center = src.Center;
            Radius = src.Radius;
            Triangles = src.Triangles;
            Positions = src.Positions;
            Normals = src.Normals;
            Uvs = src.Uvs;
        }

        /// <summary>
        /// Builds through T's parameterless constructor; the virtual ShallowCopyFrom lets an
        /// override in T copy its own fields too.
        /// </summary>
        public static T CreateFromShallowCopy<T>(T src) where T : Mesh, new()
        {
            var newMesh = new T();
            newMesh.ShallowCopyFrom(src);
            return newMesh;
        }

        /// <summary>
        /// Only the four arrays are dropped; Center, Radius and any cached bounds stay, and
        /// IsEmptyData reports true afterwards.
        /// </summary>
        public void Dispose()
        {
            Triangles = null;
            Positions = null;
            Normals = null;
            Uvs = null;
        }

        public Kernel.Box Bounds
        {
            get
            {
                if (_bounds == null)
                {
                    _bounds = Ralrarix.ToolLib.Mat.MathFHelper.CalcBounds(Positions);
                }
                return _bounds;
            }
        }

        public void Translate(float xOffset, float yOffset, float zOffset)
        {
            // Positions must not be null. Every vertex and the Center move by the same offset,
            // e.g. (1,2,3) with offset (10,0,-1) becomes (11,2,2).
            for (int i = 0; i < Positions.Length; i++)
            {
                var pos = Positions[i];
                pos.X += xOffset;
                pos.Y += yOffset;
                pos.Z += zOffset;
                Positions[i] = pos;
            }
            Center.X += xOffset;
            Center.Y += yOffset;
            Center.Z += zOffset;
        }

        public bool IsEmptyData()
        {
            // Normals are not checked, so a mesh with triangles, positions and UVs but null
            // normals counts as having data.
            if (Triangles == null || Positions == null || Uvs == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mesh的utils
        /// </summary>
        public static Kernel.Box CalcMeshesBounds<T>(List<T> meshes) where T : Mesh
        {
            var cube = new Kernel.Box();
            for (int i = 0; i < meshes.Count; i++)
            {
                var mesh = (Mesh)meshes[i];
                // The first mesh's box seeds the union, so the default box is never merged in; an
                // empty list returns that default box.
                if (i == 0)
                {
                    cube = mesh.Bounds;
                }
                else
                {
                    cube = Kernel.Box.Union(cube, mesh.Bounds);
                }
            }
            return cube;
        }

        public static Kernel.Box CalcBoundsFromTriNos<T>(T mesh, int[] triNos) where T : Mesh
        {
            if (triNos == null || triNos.Length == 0)
            {
                return new Kernel.Box();
            }
            int count = triNos.Length;
            var vs = mesh.Positions;
            var ts = mesh.Triangles;
            
            // Minimums start at float.MaxValue and maximums at float.MinValue (the most negative
            // float), so the first vertex read replaces all six.
            const float Min = System.Single.MaxValue;
            float minx = Min, miny = Min, minz = Min;
            const float Max = System.Single.MinValue;
            float maxx = Max, maxy = Max, maxz = Max;
            for (int i = 0; i < count; i++)
            {
                var ti = triNos[i];
                var tri = ts[ti];
                var v0 = vs[tri.V0];
                var v1 = vs[tri.V1];
                var v2 = vs[tri.V2];

                minx = Math.Min(Math.Min(minx, v0.X), Math.Min(v1.X, v2.X));
                miny = Math.Min(Math.Min(miny, v0.Y), Math.Min(v1.Y, v2.Y));
                minz = Math.Min(Math.Min(minz, v0.Z), Math.Min(v1.Z, v2.Z));

                maxx = Math.Max(Math.Max(maxx, v0.X), Math.Max(v1.X, v2.X));
                maxy = Math.Max(Math.Max(maxy, v0.Y), Math.Max(v1.Y, v2.Y));
                maxz = Math.Max(Math.Max(maxz, v0.Z), Math.Max(v1.Z, v2.Z));

            }

            return Kernel.Box.CreateFromDouble(minx, miny, minz, maxx, maxy, maxz);
        }
    }
}
