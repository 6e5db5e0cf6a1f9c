/*
 * Turns a JSON model-layer config, passed as bytes, into material definitions and model object
 * definitions. ParseXml extracts the config with ModelDefineJsonParserHelper and hands it to
 * ParseMaterials and ParseModelObjects, which read comma-separated text fields for colors, texture
 * blocks, bounds and pack numbers. Materials without a name and objects without a file are
 * skipped.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.ToolLib.Mesh
{
    /// <summary>
    /// 解析model的定义
    /// </summary>
    public class ModelDefineParser
    {
        public static void ParseXml(string baseUrl, byte[] configData,
                        out List<ModelObjectDefine> objectDefines, out List<MeshMaterialDefine> materialDefines)
        {
            // Both out lists are assigned first, as out parameters require, and then replaced by
            // the parse results.
            objectDefines = new List<ModelObjectDefine>();
            materialDefines = new List<MeshMaterialDefine>();

            JsonModelLayerConfig config = ModelDefineJsonParserHelper.ExtractConfig(configData);

            materialDefines = ParseMaterials(baseUrl, config);
            objectDefines = ParseModelObjects(baseUrl, config);
        }

        private static List<MeshMaterialDefine> ParseMaterials(string baseUrl, JsonModelLayerConfig config)
        {
            List<MeshMaterialDefine> materials = new List<MeshMaterialDefine>();

            for (int i = 0; i < config.materials.Count; i++)
            {
                JsonMaterial matElement = config.materials[i];

                // Only the diffuse, specular and emissive colors come from the config;
                // AmbientColor keeps whatever MeshMaterialDefine gives it. The texparam strings
                // fill LOD slots 1 and 2 of LodTextureInfos, and an absent or short one stores
                // null.
                if (matElement != null && !string.IsNullOrEmpty(matElement.name))
                {
                    MeshMaterialDefine material = new MeshMaterialDefine();
                    material.Name = matElement.name;
                    material.TextureFile = matElement.file;
                    material.DiffuseColor = PraseColor(matElement.facecolor);
                    material.SpecularColor = PraseColor(matElement.specularcolor);
                    material.EmissiveColor = PraseColor(matElement.emissivecolor);
                    material.Power = (float)NumberHelper.ToDouble(matElement.power);
                    material.LodTextureInfos[1] = ParseTextureBlockInfo(matElement.texparam1);
                    material.LodTextureInfos[2] = ParseTextureBlockInfo(matElement.texparam2);

                    materials.Add(material);
                }
            }

            return materials;
        }

        private static TextureBlockInfo ParseTextureBlockInfo(string infoStr)
        {
            if (string.IsNullOrEmpty(infoStr))
                return null;

            // Expects at least five comma-separated fields: file, origin x, origin y, scale x,
            // scale y; extra fields are ignored and fewer give null. Example: "wall.png,0,0,2,2"
            // gives file wall.png, origin (0,0), scale (2,2).
            char[] charSep = {','};
            string[] items = infoStr.Split(charSep);
            if (items != null)
            {
                if (items.Length >= 5)
                {
                    return new TextureBlockInfo{
                        TextureFile = items[0],
                        TexOrgX = NumberHelper.ToInt(items[1]),
                        TexOrgY = NumberHelper.ToInt(items[2]),
                        TexScaleX = NumberHelper.ToInt(items[3]),
                        TexScaleY = NumberHelper.ToInt(items[4])
                    };
                }
            }
            return null;
        }       

        private static ColorF PraseColor(string colorStr)
        {
            // Missing text gives ColorF(255,255,255,255); otherwise four floats are parsed from
            // the comma-separated text in r, g, b, a order.
            ColorF color = new ColorF(255, 255, 255, 255);
            if (string.IsNullOrEmpty(colorStr))
            {
                return color;
            }
            char[] sep = { ',' };
            float[] rgba = StringHelper.ParseFloat(colorStr, sep, 4);

            return new ColorF(rgba[0], rgba[1], rgba[2], rgba[3]);
        }

        private static List<ModelObjectDefine> ParseModelObjects(string baseUrl, JsonModelLayerConfig config)
        {
            List<ModelObjectDefine> objects = new List<ModelObjectDefine>();
            string legendUrl;
            char[] sep = { ',' };

            for (int i = 0; i < config.objects.Count; i++)
            {
                JsonModelDefine modelElement = config.objects[i];

                if (modelElement != null && !string.IsNullOrEmpty(modelElement.file))
                {
                    //美工images下面不按样式分目录，暂时写死，以后根据情况扩展
                    legendUrl = baseUrl + "/model/" + modelElement.file;

                    // LegendUrl joins baseUrl, "/model/" and the file, e.g. base "base" with file
                    // "a.x" gives "base/model/a.x".
                    ModelObjectDefine obj = new ModelObjectDefine();
                    obj.LegendUrl = legendUrl;
                    obj.File = modelElement.file;


                    // bounds holds six comma-separated numbers: the lower corner x, y, z then the
                    // upper corner x, y, z. Only an exactly empty string leaves UseBounds unset.
                    if (modelElement.bounds != "")
                    {
                        double[] vals = StringHelper.ParseDouble(modelElement.bounds, sep, 6);
                        double llx = vals[0];
                        double lly = vals[1];
                        double llz = vals[2];
                        double urx = vals[3];
                        double ury = vals[4];
                        double urz = vals[5];

                        obj.Llx = llx;
                        obj.Lly = lly;
                        obj.Llz = llz;
                        obj.Urx = urx;
                        obj.Ury = ury;
                        obj.Urz = urz;
                        obj.UseBounds = true;
                    }
                    if (!string.IsNullOrEmpty(modelElement.pack))
                    {
                        // pack is parsed as four comma-separated ints.
                        obj.PackNos = StringHelper.ParseInt(modelElement.pack, sep, 4);
                    }

                    objects.Add(obj);
                }
                               
            }
            return objects;
        }

    }
}
