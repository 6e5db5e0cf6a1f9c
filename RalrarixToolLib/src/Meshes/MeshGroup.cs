/*
 * MeshGroup holds a list of meshes of one type and applies dispose, translation, bounds and
 * triangle counting to all of them; subclasses report the group type.
 */
using System.Collections.Generic;

using Ralrarix.Kernel;

namespace Ralrarix.ToolLib.Meshes
{
    public abstract class MeshGroup<T> where T : Mesh
    {
        /// <summary>
        /// 加载使用的名称,因为要分开加载,所以hash换成名称(截取如xczh.s)
        /// </summary>
        public string Name = "";

        public abstract MeshGroupType GetGroupType();
        protected List<T> _meshes = new List<T>();
        public List<T> Meshes
        {
            // Returns the internal list itself, so callers that add through it bypass the null
            // check in AddMesh.
            get { return _meshes; }
        }

        public void Dispose()
        {
            for (int i = 0; i < _meshes.Count; i++)
            {
                _meshes[i].Dispose();
            }
            _meshes.Clear();
        }

        public void AddMesh(T mesh)
        {
            if (mesh == null)
            {
                return;
            }
            _meshes.Add(mesh);
        }

        public void Translate(float xOffset, float yOffset, float zOffset)
        {
            for (int i = 0; i < Meshes.Count; i++)
            {
                Meshes[i].Translate(xOffset, yOffset, zOffset);
            }
        }

        /// <summary>
        /// Only the bounds are produced, as a union over all meshes; an empty group gives a default
        /// Box.
        /// </summary>
        public void CalcCenterAndRadius(out Kernel.Box bounds)
        {
            bounds = Mesh.CalcMeshesBounds(_meshes);
        }

        public int GetTotalTriangleCount()
        {
            int allTri = 0;
            for (int i = 0; i < _meshes.Count; i++)
            {
                // Throws when any mesh's Triangles is null, as it is after that mesh's Dispose.
                allTri += _meshes[i].Triangles.Length;
            }
            return allTri;
        }
    }

}
