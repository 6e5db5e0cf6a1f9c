/*
 * Serialises tile mesh groups into one packed, compressed file per group, together with each
 * mesh's texture re-encoded as JPEG. WriteMeshGroupArray drives the loop over groups.
 * MeshGroupToXzBytes serialises a group, prefixes the header from AddMeshDataPreInfo and
 * compresses the result, then appends one texture segment per mesh that TextureToJpgBytes can
 * encode. The two constructor flags and the static high-quality switch decide how far textures are
 * shrunk.
 */
using System.Collections.Generic;
using System.IO;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Storage;
using Ralrarix.ExtData.Osg;

namespace IxneVex.Tile
{
    /// <summary>
    /// 瓦片模型组写入xz文件：每组一个文件 destDir + 组名(无后缀) + ".xz"
    /// 数据段0：压缩后的网格组(12字节头 + OsgMeshSerializer.GroupToBytes)
    /// 数据段1：每个有纹理的mesh一段，OsgTextureSerializer.TextureToBytes(纹理名, jpg)
    /// </summary>
    class TileMeshXzFileWriter : MeshXzFileWriter<TileMesh, TileMeshGroup>
    {
        /// <summary>
        /// 保持高清分辨率：不压缩的纹理保留原始尺寸
        /// </summary>
        public static bool IsUserHighQulity = false;

        /// <summary>
        /// 纹理最小边不大于此值（压缩纹理、或未选高清时）
        /// </summary>
        const int CompressTextureSize = 512;

        /// <summary>
        /// Segment type tags passed to XzDataPack.AddData, which tell the mesh segment apart from
        /// the texture segments.
        /// </summary>
        const int MeshGroupDataType = 0;
        const int TextureDataType = 1;

        //压缩纹理：始终缩到 512 以内
        readonly bool _isCompressTexture;
        //空亮度区域用最靠近的像素补黑
        readonly bool _isFillBlackPixel;

        public TileMeshXzFileWriter(bool compressTexture, bool fillBlackPixel)
        {
            _isCompressTexture = compressTexture;
            _isFillBlackPixel = fillBlackPixel;
        }

        /// <summary>
        /// 写入组到目录中, destDir 可不带结尾的分隔符
        /// </summary>
        public override void WriteMeshGroupArray(string destDir, List<TileMeshGroup> groups)
        {
            destDir = StorageHelper.ToValidDir(destDir);
            StorageHelper.CreateDir(destDir);
            for (int i = 0; i < groups.Count; i++)
            {
                TileMeshGroup group = groups[i];
                byte[] bytes = MeshGroupToXzBytes(group);
                // A group that fails to serialise is skipped, the others are still written.
                if (null == bytes) continue;
                StorageHelper.WriteFileData(GetXzFileName(group.Name, destDir), bytes, true);
            }
        }

        /// <summary>
        /// 添加预留字节：预留4字节(0x100)、版本号4字节(0)、数据类型4字节
        /// </summary>
        static byte[] AddMeshDataPreInfo(int groupType, byte[] meshGroupBytes)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // BinaryWriter writes each int as four little-endian bytes, so the header is always 12
            // bytes ahead of the group data.
            bw.Write((int)0x00000100);
            bw.Write((int)0x00000000);
            bw.Write((int)groupType);
            bw.Write(meshGroupBytes);
            return StorageHelper.StreamToBytes(ms);
        }

        byte[] MeshGroupToXzBytes(TileMeshGroup group)
        {
            try
            {
                byte[] rawData = OsgMeshSerializer.GroupToBytes(group);
                rawData = AddMeshDataPreInfo((int)group.GetGroupType(), rawData);
                // Compression runs after the header is added, so the header sits inside the
                // compressed data rather than in front of it.
                rawData = StorageHelper.Compress(rawData);
                XzDataPack package = new XzDataPack();
                package.AddData(rawData, MeshGroupDataType);
                for (int i = 0; i < group.Meshes.Count; i++)
                {
                    TileMesh mesh = group.Meshes[i];
                    byte[] texBytes = TextureToJpgBytes(mesh.TextureData);
                    // A mesh whose texture is missing or can't be encoded gets no segment, so
                    // there can be fewer texture segments than meshes. Position therefore doesn't
                    // identify the mesh; each segment carries its texture name.
                    if (texBytes == null) continue;
                    package.AddData(OsgTextureSerializer.TextureToBytes(mesh.TextureFileName, texBytes), TextureDataType);
                }
                return package.ToBytes();
            }
            catch
            {
            }
            // Reached when any step above throws; the caller skips groups that return null.
            return null;
        }

        /// <summary>
        /// 纹理转 jpg；无纹理或无法解码时返回 null
        /// </summary>
        byte[] TextureToJpgBytes(byte[] textureData)
        {
            if (textureData == null || textureData.Length == 0)
            {
                return null;
            }
            int maxSize = CompressTextureSize;
            // The size limit is lifted only when this writer doesn't compress and the high-quality
            // switch is on. compress=false with IsUserHighQulity=true keeps full size, while
            // compress=true caps at 512 whatever the switch says. The switch is static, so it
            // applies to every writer instance.
            if (!_isCompressTexture && IsUserHighQulity)
            {
                maxSize = int.MaxValue;
            }
            return TileTextureHelper.CompressTexture(textureData, _isFillBlackPixel, maxSize);
        }
    }
}
