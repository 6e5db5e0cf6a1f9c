using System.Collections.Generic;
using Ralrarix.ToolLib.Meshes;

namespace IxneVex.Tile
{
    /// <summary>
    /// Handle to a mesh that is read on demand (from a file or kept in memory).
    /// </summary>
    public abstract class RefMesh<T> where T : Mesh
    {
        public abstract T ReadMesh();

        public static List<T> ToMeshes(List<RefMesh<T>> infos)
        {
            List<T> meshes = new List<T>();

            for (int i = 0; i < infos.Count; i++)
            {
                // Entries can be null when a file can no longer be read.
                meshes.Add(infos[i].ReadMesh());
            }

            return meshes;
        }
    }
}
