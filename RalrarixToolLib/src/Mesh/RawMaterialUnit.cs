/*
 * Holds one material as raw text fields and converts between that form and MeshMaterialDefine.
 * PrepareColors fills the color and power fields from Lines and normalizes their separators;
 * FromMaterialDefine works the other way, formatting colors and power with the invariant culture.
 * PraseColor parses color text back into a ColorF.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.ToolLib.Mesh
{
    class RawMaterialUnit
    {
        public string Name = "";
        public string FileName = "";
        public List<string> Lines = new List<string>();
        public string FaceColor = "";
        public string Power = "";
        public string SpecularColor = "";
        public string EmissiveColor = "";
        public string TexParam1 = "";
        public string TexParam2 = "";

        /// <summary>
        /// 替换掉有问题的字符
        /// </summary>
        public void PrepareColors()
        {
            // Lines[1] to Lines[4] are face color, power, specular and emissive color, and
            // Lines[0] is not read; with fewer than five lines every field stays as it was. At the
            // end the name is cut to its first 255 characters.
            if (Lines == null || Lines.Count < 5)
                return;

            FaceColor = Lines[1];
            Power = Lines[2];
            SpecularColor = Lines[3];
            EmissiveColor = Lines[4];
            FaceColor = ReplaceChar(FaceColor);
            Power = ReplaceChar(Power);
            SpecularColor = ReplaceChar(SpecularColor);
            EmissiveColor = ReplaceChar(EmissiveColor);

            // A trailing comma left by the replacements is dropped from power, e.g. "20;" becomes
            // "20," and then "20".
            if (Power[Power.Length - 1] == ',')
                Power = Power.Substring(0, Power.Length - 1);

            // prepare name length
            if (Name.Length > 255)
                Name = Name.Substring(0, 255);
        }

        private string ReplaceChar(string str)
        {
            // Order matters: ";;" is removed before single ';' become ',', so "1;0.5;0.2;;" ends
            // as "1,0.5,0.2" instead of gaining two trailing commas.
            str = str.Replace(";;", "");
            str = str.Replace(";", ",");
            str = str.Trim();
            return str;
        }

        public static List<RawMaterialUnit> FromMaterialDefine(List<MeshMaterialDefine> materials)
        {
            List<RawMaterialUnit> outUnits = new List<RawMaterialUnit>();

            foreach (MeshMaterialDefine mat in materials)
            {
                RawMaterialUnit unit = new RawMaterialUnit();
                unit.Name = mat.Name;
                unit.FileName = mat.TextureFile;

                float[] vals = mat.DiffuseColor.ToFloats();
                // Face color keeps all four components; specular and emissive below keep only the
                // first three, so their alpha is dropped. InvariantCulture gives '.' decimals,
                // which keeps the ',' separators unambiguous.
                unit.FaceColor = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", vals[0], vals[1], vals[2], vals[3]);

                vals = mat.SpecularColor.ToFloats();
                unit.SpecularColor = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", vals[0], vals[1], vals[2]);

                vals = mat.EmissiveColor.ToFloats();
                unit.EmissiveColor = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", vals[0], vals[1], vals[2]);

                // ToString uses the invariant culture's decimal separator.
                unit.Power = mat.Power.ToString(CultureInfo.InvariantCulture);

                // Lines and the TexParam fields are not filled by this conversion.
                outUnits.Add(unit);
            }
            return outUnits;
        }


        public static ColorF PraseColor(string colorStr)
        {
            // Same rule as ModelDefineParser's color parsing: empty text gives
            // ColorF(255,255,255,255).
            ColorF color = new ColorF(255, 255, 255, 255);
            if (string.IsNullOrEmpty(colorStr))
            {
                return color;
            }
            char[] sep = { ',' };
            float[] rgba = StringHelper.ParseFloat(colorStr, sep, 4);

            return new ColorF(rgba[0], rgba[1], rgba[2], rgba[3]);
        }
    }
}
