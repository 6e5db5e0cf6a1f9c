/*
 * Definition records for model content. They cover a read-only placement of a group of model
 * objects, mutable per-object and material settings with defaults, and per-level texture mapping
 * info. There is also a small record of a mesh file with a center and radius. Apart from field
 * storage, the only logic is TextureBlockInfo.Clone and MeshMaterialDefine.IsTransparent.
 */
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.ToolLib.Mesh;
using System;

namespace Ralrarix.ToolLib.MeshData
{
    public class ModelObjectGroupDefine
    {
        public readonly string BaseUrl;
        public readonly Point3 Position;
        public readonly Boolean IsAutoMatchGround;
        public readonly double GroundHeight;
        public readonly ModelObjectType ObjectType;
        public readonly Boolean IsSelectable;

        /// <summary>
        /// Every field is readonly and set only here. Omitted arguments give ground matching on,
        /// ground height 0, not selectable, and ModelObjectType.None.
        /// </summary>
        public ModelObjectGroupDefine(string baseUrl, Point3 position, Boolean isAutoMatchGround =true, double groundHeight =0, 
            bool isSelectable = false, ModelObjectType objectType = ModelObjectType.None)
        {
            this.BaseUrl = baseUrl;
            this.Position = position;
            this.IsAutoMatchGround = isAutoMatchGround;
            this.GroundHeight = groundHeight;
            this.IsSelectable = isSelectable;
            this.ObjectType = objectType;
        }
    }

    public class ModelObjectDefine
    {
        public String LegendUrl;
        public string File;
        //0为最高级数
        public int[] PackNos;
        public Boolean UseBounds;
        public double Llx, Lly, Llz, Urx, Ury, Urz;
        public ModelObjectType ObjectType;
        public Boolean IsSelectable;

        public ModelObjectDefine()
        {
            // LegendUrl and File start as empty strings, not null.
            this.LegendUrl = "";
            this.File = "";
            // The four pack numbers are all zero until set.
            this.PackNos = new Int32[4];
            // The six bound values start at zero, and UseBounds starts false. IsSelectable is not
            // set here, so it keeps the language default of false.
            this.Llx = this.Lly = this.Llz = this.Urx = this.Ury = this.Urz = 0;
            this.UseBounds = false;
            this.ObjectType = ModelObjectType.None;
        }
    }

    public class TextureBlockInfo
    {
        public string TextureFile;
        public int TexOrgX;
        public int TexOrgY;
        public int TexScaleX;
        public int TexScaleY;

        public static TextureBlockInfo Clone(TextureBlockInfo srcInfo)
        {
            // A null source gives null instead of throwing.
            if (srcInfo == null)
                return null;
            // This is a field-by-field copy, so later changes to the copy's fields do not affect
            // the source object.
            return new TextureBlockInfo {
                TextureFile = srcInfo.TextureFile,
                TexOrgX = srcInfo.TexOrgX,
                TexOrgY = srcInfo.TexOrgY,
                TexScaleX = srcInfo.TexScaleX,
                TexScaleY = srcInfo.TexScaleY,
            };
        }
    }

    public class MeshMaterialDefine
    {
        public String Name;
        public String TextureFile;
        public ColorF AmbientColor;
        public ColorF DiffuseColor;
        public ColorF SpecularColor;
        public ColorF EmissiveColor;
        public float Power;
        //每个Lod层级的纹理和映射
        public TextureBlockInfo[] LodTextureInfos;

        public MeshMaterialDefine()
        {
            Name = "";
            TextureFile = "";
            // The defaults are an opaque white diffuse color, zero for ambient, specular and
            // emissive (alpha included), and a Power of 3.2.
            AmbientColor = new ColorF(0, 0, 0, 0);
            DiffuseColor = new ColorF(1, 1, 1, 1);
            SpecularColor = new ColorF(0, 0, 0, 0);
            EmissiveColor = new ColorF(0, 0, 0, 0);
            Power = 3.2f;
            // There are four level slots, all null until filled.
            LodTextureInfos = new TextureBlockInfo[4];
        }

        public bool IsTransparent()
        {
            // The material counts as transparent if the lower-cased suffix is ".png" (so ".PNG"
            // also counts) or if the diffuse alpha is below 0.99. For example, a ".jpg" texture
            // with alpha 0.995 is treated as opaque.
            if (StringHelper.ExtractFileSuffix(TextureFile).ToLower() == ".png" || DiffuseColor.Alpha < 0.99)
                return true;
            return false;
        }
    }

    public class JsonLevelMeshDefine
    {
        public String file { get; set; }
        public Point3 center { get; set; }
        public double radius { get; set; }
    }
}
