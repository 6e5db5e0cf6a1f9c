using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Meshes;

namespace Ralrarix.ToolLib.Tile
{
    /// <summary>
    /// 瓦片配置与索引的写出：camelCase JSON -> UTF-8 -> gzip(StorageHelper.Compress)
    /// </summary>
    public class TileInfoWriter
    {
        /// <summary>
        /// destDir + name + ".json.xz"; an empty name gives "tileset.json.xz".
        /// </summary>
        static string GetConfigFileName(string destDir, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "tileset";
            }
            return StorageHelper.ToValidDir(destDir) + name + ".json.xz";
        }

        static byte[] ToCompressedJson(object dataObject)
        {
            // 改驼峰形式, e.g. FileName is written as fileName.
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.ContractResolver = new CamelCasePropertyNamesContractResolver();

            string jsonStr = JsonConvert.SerializeObject(dataObject, setting);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
            return StorageHelper.Compress(bytes);
        }

        /// <summary>
        /// 写图层配置文件. The runtime type is serialized, so members of a derived config are
        /// written too.
        /// </summary>
        public static void WriteJsonConfig(TileLayerConfig config, string destDir, string name)
        {
            StorageHelper.WriteFileData(GetConfigFileName(destDir, name), ToCompressedJson(config));
        }

        /// <summary>
        /// 写结点索引文件 destDir\rootNodeName_index.json.xz; nothing is written when the folder
        /// does not exist.
        /// </summary>
        public static void WriteJsonIndex(string destDir, string rootNodeName, List<TileInfo> infos)
        {
            destDir = StorageHelper.ToValidDir(destDir);
            if (!System.IO.Directory.Exists(destDir))
            {
                return;
            }
            // 写的名称带上目录，确保文件名字唯一
            string indexFileName = destDir + rootNodeName + "_index.json.xz";
            StorageHelper.WriteFileData(indexFileName, ToCompressedJson(infos));
        }

        /// <summary>
        /// 所有 mesh 都是叶子(没有下级文件)的才判定为叶子节点
        /// </summary>
        protected static bool IsLeafNode<T>(MeshGroup<T> group) where T : Meshes.Mesh
        {
            foreach (T mesh in group.Meshes)
            {
                if (!mesh.IsLeaf())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
