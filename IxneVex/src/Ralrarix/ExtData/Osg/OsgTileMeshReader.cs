/*
 * Loads OSGB files through OsgMeshSource for the tile reader interfaces. A file that fails to load
 * or holds no meshes gives null; otherwise the reader returns the whole group or only its first
 * mesh.
 */
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class OsgTileMeshReader : ITileMeshReader, IMeshReader<TileMesh>
    {
        public TileMesh ReadMesh(string fileName)
        {
            var group = OsgMeshSource.FromFile(fileName);
            if (group == null || group.Meshes.Count <= 0)
            {
                return null;
            }
            return group.Meshes[0];
        }
        public TileMeshGroup ReadMeshGroup(string fileName)
        {
            var meshGroup = OsgMeshSource.FromFile(fileName);
            if (meshGroup == null || meshGroup.Meshes.Count <= 0)
            {
                return null;
            }
            return meshGroup;
        }
    }

}
