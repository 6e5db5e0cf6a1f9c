/*
 * Declares readers that load a mesh, or a tile mesh group, from a file.
 */
using Ralrarix.ToolLib.Meshes;

namespace IxneVex.Tile
{
    public interface IMeshReader<T> where T : Mesh
    {
        T ReadMesh(string fileName);
    }

    public interface ITileMeshReader : IMeshReader<TileMesh>
    {
        TileMeshGroup ReadMeshGroup(string fileName);
    }
}
