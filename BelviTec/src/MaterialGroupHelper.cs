/*
 * Builds named material groups from a directory tree: each subdirectory is one group, named after
 * the subdirectory and listing its file names. A file name is matched against the material names,
 * and the index of each matching name becomes one of the group's material numbers.
 * PrepareMaterialGroups stores the groups on an in-memory scene, and UpdateMaterialGroupToScene
 * rewrites them into a stored scene's tileset config.
 */
using System;
using System.Collections.Generic ;
using System.Linq;
using System.IO;
using System.Windows;

using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;

using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Mat;

using BelviTec.Properties ;

namespace BelviTec
{
    class MaterialGroup
    {
        public readonly string Name;
        HashSet<string> _textureNames ;
        /// <summary>
        /// Null until PrepareGetNos runs, so GetNos must not be called before it.
        /// </summary>
        int[] _nos;

        public MaterialGroup(string name, List<string> textureNames)
        {
            this.Name = name;
            this._textureNames = new HashSet<string>(textureNames);
        }

        public int[] GetNos()
        {
            return _nos;
        }

        public void PrepareGetNos(List<string> materialNames)
        {
            List<int> result = new List<int>();
            // A material's number is its index in materialNames; with names [wall.jpg, roof.png,
            // wall.jpg] and a group holding wall.jpg, the numbers are 0 and 2.
            for (int i = 0; i < materialNames.Count; i++)
            {
                if (_textureNames.Contains(materialNames[i]))
                {
                    result.Add(i);
                }
            }
            result.Sort();
            _nos = result.ToArray();
        }
    }

    class MaterialGroupHelper
    {
        public static void PrepareMaterialGroups(BimScene scene, string materialGroupDir)
        {
            List<string> materialNames = scene.EnumMaterialNames();
            scene.MaterialGroups = CreateGroups(materialNames, materialGroupDir);
        }

        public static List<MaterialGroup> CreateGroups(List<string> materialNames, string materialGroupDir)
        {
            List<MaterialGroup> groups = new List<MaterialGroup>();
            // Only direct subdirectories become groups; files placed directly in materialGroupDir
            // are ignored.
            string[] subDirs = Directory.GetDirectories(materialGroupDir);
            foreach (string dir in subDirs)
            {
                MaterialGroup g = CreateOneGroup(dir , materialNames);
                if (g != null)
                {
                    groups.Add(g);
                }
            }
            return groups;
        }

        static MaterialGroup CreateOneGroup(string dir, List<string> materialNames)
        {
            string groupName = StringHelper.ExtractFinalDirectoryNamePart(dir);
            List<string> fileNames = GetFileNames(dir);
            // An empty subdirectory yields no group.
            if (fileNames.Count > 0)
            {
                MaterialGroup g = new MaterialGroup(groupName, fileNames);
                g.PrepareGetNos(materialNames);
                // A group that matches no material of this layer is left out (an empty number list
                // can't be delta-encoded).
                if (g.GetNos().Length > 0)
                {
                    return g;
                }
            }
            return null;
        }

        static List<string> GetFileNames(string dir)
        {
            List<string> result = new List<string>();
            // Only the top level of each group folder is read; nested folders are not searched.
            string[] fileNames = Directory.GetFiles(dir, "*.*");
            foreach (string f in fileNames)
            {
                result.Add(Path.GetFileName(f));
            }
            return result;
        }

        public static bool UpdateMaterialGroupToScene(string srcSceneDir, string materialGroupDir)
        {
            srcSceneDir = StorageHelper.ToValidDir(srcSceneDir);
            string layerConfigFile = srcSceneDir + "bimtileset.json.xz";
            BimTileLayerConfig layerConfig = CommonHelper.ReadJsonFromFile<BimTileLayerConfig>(layerConfigFile);
            // Material numbers come from the order of Names in this file, which must match the
            // scene's material numbering.
            BimMaterialConfig materialConfig = CommonHelper.ReadJsonFromFile<BimMaterialConfig>(srcSceneDir + "bimmaterials.xz");
            // Either config failing to load returns false before anything is written.
            if (layerConfig == null || materialConfig == null)
                return false;

            List<MaterialGroup> groups = CreateGroups(materialConfig.Names, materialGroupDir);
            layerConfig.Scene.MaterialGroups = JsonMaterialGroup.FromBimMaterialGroups(groups);
            // Overwrites the tileset config in place.
            CommonHelper.WriteJsonToFile(layerConfigFile, layerConfig);
            return true;
        }
    }
}
