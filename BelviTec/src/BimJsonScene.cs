/*
 * Turns an in-memory BimScene into plain, serializable objects for the tile set configuration, and
 * reads the saved configuration and material names back from a scene directory. FromScene copies
 * the scene's root node and its texture-block flag, and converts each BimMaterial into a
 * JsonMaterial in list order, so a material's array index still equals its material number. It
 * also flattens each material group into a name and a number array. The loaders mirror the writer:
 * one reads the tile set config and returns its embedded scene, the other reads the list of
 * material names.
 */
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib;
using System.Collections.Generic;

namespace BelviTec
{
    /// <summary>
    /// Flat, serializable view of one BimMaterial as stored in the tile set config; block
    /// references are reduced to plain integers.
    /// </summary>
    class JsonMaterial
    {
        public float[] Diffuse;
        public string TextureFile;
        public int Wrap;
        public int ColorBlock; //-1为表示没有分块，0表示存在0块
        public int TexBlock;  //-1为表示没有分块，0表示存在0块
        public float Opacity=1.0f;
        /// <summary>
        /// Copies the colour fields as they are and turns the optional block objects into integers,
        /// using -1 when the material has no block of that kind.
        /// </summary>
        public static JsonMaterial FromBimMaterial(BimMaterial bimMaterial)
        {
            JsonMaterial mat = new JsonMaterial();
            mat.Diffuse = bimMaterial.Diffuse;
            mat.Opacity = bimMaterial.Opacity;
            // TextureFile gets the material's TextureSuffix, not its source texture path, so it
            // holds only what SetAsJpeg, SetAsPng or SetAsColorMaterial stored there.
            mat.TextureFile = bimMaterial.TextureSuffix;
            mat.Wrap = bimMaterial.Wrap;
            // A colour block is only recorded as present (0); its block number is not copied,
            // unlike the texture block below.
            if (bimMaterial.ColorBlockInfo != null)
            {
                mat.ColorBlock = 0;
            }
            else
            {
                mat.ColorBlock = -1;
            }
            if (bimMaterial.TexBlockInfo != null)
            {
                TextureBlockInfo blockInfo = bimMaterial.TexBlockInfo;
                // A texture block keeps its real block number, so materials mapped to block 3
                // serialize TexBlock = 3.
                mat.TexBlock = blockInfo.BlockNo;
            } 
            else 
            {
                mat.TexBlock = -1;
            }
            return mat;
        }
    }

    /// <summary>
    /// Serializable form of a material group: its name and the material numbers it holds, passed
    /// through CommonHelper.CompressOnePassIntArray.
    /// </summary>
    class JsonMaterialGroup
    {
        public string Name;
        public int[] Nos;

        /// <summary>
        /// A null input list gives an empty array rather than null, so the serialized
        /// MaterialGroups field is always present.
        /// </summary>
        public static JsonMaterialGroup[] FromBimMaterialGroups(List<MaterialGroup> bimMaterialGroups)
        {
            List<JsonMaterialGroup> list = new List<JsonMaterialGroup>();
            if (bimMaterialGroups != null)
            {
                for (int a = 0; a < bimMaterialGroups.Count;a++)
                {
                    MaterialGroup group = bimMaterialGroups[a];
                    JsonMaterialGroup jsonGroup = new JsonMaterialGroup();
                    jsonGroup.Name = group.Name;
                    jsonGroup.Nos = CommonHelper.CompressOnePassIntArray(group.GetNos());
                    list.Add(jsonGroup);
                }
            }
            return list.ToArray();
        }
    }

    class BimJsonScene
    {
        public BimSceneNode Root;
        public JsonMaterial[] Materials;
        public bool IsUseBlockTexture;
        public JsonMaterialGroup[] MaterialGroups;

        /// <summary>
        /// Root is assigned by reference, so the scene nodes (with their Bounds from PrepareBounds)
        /// are serialized as they stand when this runs.
        /// </summary>
        public static BimJsonScene FromScene(BimScene scene)
        {
            BimJsonScene jsonScene = new BimJsonScene();
            jsonScene.IsUseBlockTexture = scene.TextureManager.IsUseBlockTexture;
            jsonScene.Root = scene.RootNode;
            jsonScene.Materials = ToJsonMaterials(scene.EnumMaterials());
            jsonScene.MaterialGroups = JsonMaterialGroup.FromBimMaterialGroups(scene.MaterialGroups);
            return jsonScene;
        }

        /// <summary>
        /// Keeps list order, so element i is the material whose No is i.
        /// </summary>
        private static JsonMaterial[] ToJsonMaterials(List<BimMaterial> bimMaterials)
        {
            List<JsonMaterial> list = new List<JsonMaterial>();
            for (int a = 0; a < bimMaterials.Count;a++)
            {
                list.Add(JsonMaterial.FromBimMaterial(bimMaterials[a]));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads bimtileset.json.xz as a BimTileLayerConfig and returns only its Scene part; the
        /// file name is appended straight onto the normalized directory string.
        /// </summary>
        public static BimJsonScene LoadFromFile(string srcSceneDir)
        {
            srcSceneDir = StorageHelper.ToValidDir(srcSceneDir);
            string filepath = srcSceneDir + "bimtileset.json.xz";
            BimTileLayerConfig config = CommonHelper.ReadJsonFromFile<BimTileLayerConfig>(filepath);
            return config.Scene;
        }

        /// <summary>
        /// Reads bimmaterials.xz, which BimSceneWriter.WriteMaterialInfos writes, and returns the
        /// names in material-number order.
        /// </summary>
        public static string[] LoadMaterialNamesFile(string srcSceneDir)
        {
            srcSceneDir = StorageHelper.ToValidDir(srcSceneDir);
            string filepath = srcSceneDir + "bimmaterials.xz";
            BimMaterialConfig materialConfig = CommonHelper.ReadJsonFromFile<BimMaterialConfig>(filepath);
            return materialConfig.Names.ToArray();
        }
    }
}
