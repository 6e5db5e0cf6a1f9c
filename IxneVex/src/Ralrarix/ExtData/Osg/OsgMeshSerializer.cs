/*
 * Packs textures, meshes and mesh groups into byte arrays built over a MemoryStream. GroupToBytes
 * writes a 0, the group name and the mesh count, then appends the MeshToBytes output for each
 * mesh. MeshToBytes writes a header through WriteConfig, followed by tagged, compressed blocks for
 * positions, UVs and triangles.
 */
using System.IO;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Mesh;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class OsgTextureSerializer : MeshBinaryWriterHelper
    {
        public static byte[] TextureToBytes(string name, byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new GeoBinaryWriter(ms);
            writer.Write(0);
            WriteStringBlock(writer, name);
            // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the
            // texture data runs to the end of the returned buffer.
            writer.Write(data);
            return ms.ToArray();
        }
    }

    class OsgMeshSerializer : MeshBinaryWriterHelper
    {
        private static byte[] MeshToBytes(TileMesh mesh)
        {
            MemoryStream ms = new MemoryStream();
            GeoBinaryWriter writer = new GeoBinaryWriter(ms);
            WriteConfig(mesh, writer);

            // The same range of 1024 is passed to the compressed int writers for both positions
            // and UVs.
            int csValueRange = 1024;

            writer.Write(VertexType);
            Ralrarix.ToolLib.Meshes.MeshCompressWriter.WriteVector3ToIntArray(writer, mesh.Positions, csValueRange);
            writer.Write(VertexTextureCoordType);
            Ralrarix.ToolLib.Meshes.MeshCompressWriter.WriteVector2ToIntArray(writer, mesh.Uvs, csValueRange);
            writer.Write(TriangleType);
            Ralrarix.ToolLib.Meshes.MeshCompressWriter.WriteTriangle3Array(writer, mesh.Triangles);

            return ms.ToArray();
        }

        public static byte[] GroupToBytes(TileMeshGroup group)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(0);
            WriteStringBlock(writer, group.Name);
            int meshCount = group.Meshes.Count;
            writer.Write(meshCount);
            for (int i = 0; i < meshCount; i++)
            {
                TileMesh mesh = group.Meshes[i];
                byte[] meshBytes = MeshToBytes(mesh);
                // Each mesh's bytes are appended raw with no length, so a reader must parse a
                // whole mesh to find where the next one starts.
                writer.Write(meshBytes); 
            }
            return ms.ToArray();
        }

        private static void WriteConfig(TileMesh mesh, GeoBinaryWriter writer)
        {
            // The field order here is part of the format: 1, center, radius, range list, range
            // data strings, then the texture file name.
            writer.Write(1);
            writer.Write(mesh.Center);
            writer.Write(mesh.Radius);
            writer.Write(mesh.RangeList);
            WriteStringBlockArray(writer, mesh.RangeDataList);
            WriteStringBlock(writer, mesh.TextureFileName);
        }
    }
}
