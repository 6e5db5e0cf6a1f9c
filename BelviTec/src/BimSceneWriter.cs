/*
 * Writes a finished scene to an output directory in a fixed order: it computes the node bounding
 * boxes, writes the textures, builds the JSON scene, then writes the tile set config, the
 * compressed node info and the material names. Bounds must come first because both the JSON scene
 * and the node info read them. The progress listener is optional.
 */
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Tile;

namespace BelviTec
{
    class BimSceneWriter
    {
        /// <summary>
        /// Every tile group written by WriteTileSetConfig uses this root name.
        /// </summary>
        private const string RootName = "top";

        public static void Write(string destDir, BimScene scene, List<TileInfo> rootInfos, ILongTaskListener listener)
        {
            // Runs before the JSON scene is built, because BimJsonScene.FromScene copies the root
            // node with its Bounds.
            scene.RootNode.PrepareBounds();
            // Textures are written before FromScene, so material suffixes and block mappings
            // changed during texture output are already in place when the materials are converted.
            scene.TextureWriter.WriteTextures(destDir, listener);
            if (listener != null) listener.OnProgress(null, new LongTaskEventArgs("生成配置"));
            BimJsonScene jsonScene = BimJsonScene.FromScene(scene);
            if (listener != null) listener.OnProgress(null, new LongTaskEventArgs("输出配置"));

            WriteTileSetConfig(destDir, rootInfos, jsonScene);
            WriteNodeInfos(destDir, scene);
            WriteMaterialInfos(destDir, scene);
        } // End of Write;

        /// <summary>
        /// Each root TileInfo becomes its own single-entry group under the root "top"; three root
        /// infos give three groups. The BIM scene is embedded in the same config, where
        /// BimJsonScene.LoadFromFile later finds it.
        /// </summary>
        private static void WriteTileSetConfig(string destDir, List<TileInfo> rootInfos, BimJsonScene jsonScene)
        {
            string root = RootName;
            List<TileInfoGroup> groups = new List<TileInfoGroup>();
            for (int a = 0; a < rootInfos.Count;a++)
            {
                TileInfo info = rootInfos[a];
                TileInfoGroup g = new TileInfoGroup();
                g.Root = root;
                g.Infos = new List<TileInfo>() { info }.ToArray();
                groups.Add(g);
            }

            TileLayerConfig config = new BimTileLayerConfig()
            {
                IsUseTop = true,
                Projection = null,
                Groups = groups.ToArray(),
                Scene = jsonScene,
            };

            TileInfoWriter.WriteJsonConfig(config, destDir, "bimtileset");
        }

        //把该场节点信息输出到配置文件,主要包括包围盒
        private static void WriteNodeInfos(string destDir, BimScene scene)
        {
            byte[] buff = BimMeshSerializer.SceneNodeInfoToBytes(scene);
            buff = StorageHelper.Compress(buff);
            StorageHelper.WriteFileData(destDir + "\\bimnodes.xz", buff, true);
        }

        /// <summary>
        /// Names are written in material-number order, and BimJsonScene.LoadMaterialNamesFile reads
        /// them back with the matching CommonHelper call.
        /// </summary>
        private static void WriteMaterialInfos(string destDir, BimScene scene)
        {
            List<string> materialNames = scene.EnumMaterialNames();
            BimMaterialConfig materialConfig = new BimMaterialConfig();
            materialConfig.Names = materialNames;
            CommonHelper.WriteJsonToFile(destDir + "\\bimmaterials.xz", materialConfig);
        }
    } // End of BimSceneWriter;
}
