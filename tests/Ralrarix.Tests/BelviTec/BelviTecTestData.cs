/*
 * Makes the BelviTec test inputs and reads their outputs: tiny ASCII FBX files and PNG textures in
 * fresh temp folders, plus readers for compressed files and data packs and a WebP header check.
 * ImportLikeForm replays the importer and tile builder calls for a folder without any UI.
 * FormDriver instead runs BimProcessForm itself: it looks up private text boxes and handlers by
 * name through reflection, and a timer on the same UI thread closes the message boxes a handler
 * opens and keeps their text. A FormDriver must be disposed so that its form is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BelviTec;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.Tests.BelviTec
{
    /// <summary>
    /// One model of a test FBX file: triangles given corner by corner (x, y, z in metres), one material.
    /// </summary>
    internal class TinyFbxModel
    {
        /// <summary>
        /// Names both the FBX Geometry and Model objects.
        /// </summary>
        public string Name;
        /// <summary>
        /// Three floats per corner; each three corners make one triangle.
        /// </summary>
        public float[] Corners;
        /// <summary>
        /// Two floats per corner, in the same order as Corners; null writes no UV layer.
        /// </summary>
        public float[] Uvs;
        public string Material;
        public float[] Diffuse = { 0.5f, 0.5f, 0.5f };
        /// <summary>
        /// Written as given into the FBX; null writes no Texture object and no texture link.
        /// </summary>
        public string TextureFile;
    }

    /// <summary>
    /// Test data made by the tests: small ASCII FBX files (read by the FbxRead stand-in through Assimp),
    /// PNG textures, box and grid meshes.
    /// </summary>
    internal static class BelviTecTestData
    {
        public static string NewFolder(string name)
        {
            // Eight hex digits of a new GUID keep folders from different tests and runs apart; the
            // folders are never deleted here.
            string dir = Path.Combine(Path.GetTempPath(), "belvitec_" + name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// ASCII FBX 7.5 in metres (UnitScaleFactor 100); every model is a child of the FBX root.
        /// </summary>
        public static void WriteFbx(string path, params TinyFbxModel[] models)
        {
            // Invariant culture so that every number is written with '.' as decimal point,
            // whatever the machine's locale.
            CultureInfo ci = CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder();
            sb.Append("; FBX 7.5.0 project file\nFBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 7500\n}\n");
            sb.Append("GlobalSettings:  {\n\tVersion: 1000\n\tProperties70:  {\n\t\tP: \"UnitScaleFactor\", \"double\", \"Number\", \"\", 100\n\t}\n}\n");
            sb.Append("Objects:  {\n");
            StringBuilder links = new StringBuilder();
            for (int m = 0; m < models.Length; m++)
            {
                TinyFbxModel model = models[m];
                // Object ids are spaced by 10 per model: model 0 uses 1000 (geometry), 1001
                // (model), 1002 (material), 1003 (texture); model 1 starts at 1010.
                long geoId = 1000 + m * 10, modelId = geoId + 1, matId = geoId + 2, texId = geoId + 3;
                int n = model.Corners.Length / 3;
                StringBuilder idx = new StringBuilder();
                for (int i = 0; i < n; i++)
                {
                    // FBX marks the last corner of a polygon by writing -(index) - 1, so 6 corners
                    // give 0,1,-3,3,4,-6: two triangles.
                    idx.Append(i > 0 ? "," : "").Append(i % 3 == 2 ? -i - 1 : i);
                }
                sb.AppendFormat("\tGeometry: {0}, \"Geometry::{1}\", \"Mesh\" {{\n", geoId, model.Name);
                // The "*N" before an array is its element count, here the number of floats.
                sb.AppendFormat("\t\tVertices: *{0} {{\n\t\t\ta: {1}\n\t\t}}\n", model.Corners.Length, Join(model.Corners, ci));
                sb.AppendFormat("\t\tPolygonVertexIndex: *{0} {{\n\t\t\ta: {1}\n\t\t}}\n\t\tGeometryVersion: 124\n", n, idx);
                if (model.Uvs != null)
                {
                    // One UV pair per polygon corner, listed directly in corner order, matching
                    // the Uvs layout.
                    sb.AppendFormat("\t\tLayerElementUV: 0 {{\n\t\t\tVersion: 101\n\t\t\tName: \"map1\"\n\t\t\tMappingInformationType: \"ByPolygonVertex\"\n\t\t\tReferenceInformationType: \"Direct\"\n\t\t\tUV: *{0} {{\n\t\t\t\ta: {1}\n\t\t\t}}\n\t\t}}\n", model.Uvs.Length, Join(model.Uvs, ci));
                }
                // AllSame with the single index 0: the whole geometry uses the model's one
                // material.
                sb.Append("\t\tLayerElementMaterial: 0 {\n\t\t\tVersion: 101\n\t\t\tName: \"\"\n\t\t\tMappingInformationType: \"AllSame\"\n\t\t\tReferenceInformationType: \"IndexToDirect\"\n\t\t\tMaterials: *1 {\n\t\t\t\ta: 0\n\t\t\t}\n\t\t}\n");
                sb.Append("\t\tLayer: 0 {\n\t\t\tVersion: 100\n\t\t\tLayerElement:  {\n\t\t\t\tType: \"LayerElementMaterial\"\n\t\t\t\tTypedIndex: 0\n\t\t\t}\n");
                if (model.Uvs != null)
                {
                    sb.Append("\t\t\tLayerElement:  {\n\t\t\t\tType: \"LayerElementUV\"\n\t\t\t\tTypedIndex: 0\n\t\t\t}\n");
                }
                sb.Append("\t\t}\n\t}\n");
                sb.AppendFormat("\tModel: {0}, \"Model::{1}\", \"Mesh\" {{\n\t\tVersion: 232\n\t}}\n", modelId, model.Name);
                sb.AppendFormat("\tMaterial: {0}, \"Material::{1}\", \"\" {{\n\t\tVersion: 102\n\t\tShadingModel: \"phong\"\n\t\tProperties70:  {{\n\t\t\tP: \"DiffuseColor\", \"Color\", \"\", \"A\", {2}\n\t\t}}\n\t}}\n", matId, model.Material, Join(model.Diffuse, ci));
                // Connections: the model goes under the scene root (id 0), and the geometry and
                // material go under the model.
                links.AppendFormat("\tC: \"OO\", {0}, 0\n\tC: \"OO\", {1}, {0}\n\tC: \"OO\", {2}, {0}\n", modelId, geoId, matId);
                if (model.TextureFile != null)
                {
                    sb.AppendFormat("\tTexture: {0}, \"Texture::t{0}\", \"\" {{\n\t\tType: \"TextureVideoClip\"\n\t\tFileName: \"{1}\"\n\t\tRelativeFilename: \"{1}\"\n\t}}\n", texId, model.TextureFile);
                    // An object-to-property link, so the texture feeds the material's
                    // DiffuseColor.
                    links.AppendFormat("\tC: \"OP\", {0}, {1}, \"DiffuseColor\"\n", texId, matId);
                }
            }
            sb.Append("}\nConnections:  {\n").Append(links).Append("}\n");
            File.WriteAllText(path, sb.ToString());
        }

        static string Join(float[] values, CultureInfo ci)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // "R" writes a float so that it reads back to the same value.
                parts[i] = values[i].ToString("R", ci);
            }
            return string.Join(",", parts);
        }

        /// <summary>
        /// A quad in the X–Y plane (2 triangles) with UVs 0..1.
        /// </summary>
        public static TinyFbxModel Quad(string name, float size, string material, string textureFile)
        {
            // Two triangles (0,0)–(s,0)–(s,s) and (0,0)–(s,s)–(0,s), with UVs equal to the corners
            // divided by size.
            return new TinyFbxModel
            {
                Name = name,
                Corners = new float[] { 0, 0, 0, size, 0, 0, size, size, 0, 0, 0, 0, size, size, 0, 0, size, 0 },
                Uvs = new float[] { 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1 },
                Material = material,
                TextureFile = textureFile,
            };
        }

        /// <summary>
        /// A flat grid on y = 0 over [x0, x0+size] × [z0, z0+size], cells × cells squares, 2 triangles each.
        /// </summary>
        public static TinyFbxModel Grid(string name, float x0, float z0, float size, int cells, string material)
        {
            List<float> c = new List<float>();
            // For example, size 100 with 20 cells gives 5 m squares and 20 × 20 × 2 = 800
            // triangles.
            float step = size / cells;
            for (int i = 0; i < cells; i++)
            {
                for (int j = 0; j < cells; j++)
                {
                    float xa = x0 + i * step, xb = xa + step, za = z0 + j * step, zb = za + step;
                    c.AddRange(new[] { xa, 0, za, xb, 0, za, xb, 0, zb, xa, 0, za, xb, 0, zb, xa, 0, zb });
                }
            }
            return new TinyFbxModel { Name = name, Corners = c.ToArray(), Material = material };
        }

        /// <summary>
        /// A closed box (12 triangles) from (x0, 0, z0) to (x0+w, h, z0+w).
        /// </summary>
        public static TinyFbxModel Box(string name, float x0, float z0, float w, float h, string material)
        {
            // Corners 0–3 are the bottom at y = 0 and 4–7 the top at y = h, in the same order
            // around.
            float[][] p =
            {
                new[] { x0, 0, z0 }, new[] { x0 + w, 0, z0 }, new[] { x0 + w, 0, z0 + w }, new[] { x0, 0, z0 + w },
                new[] { x0, h, z0 }, new[] { x0 + w, h, z0 }, new[] { x0 + w, h, z0 + w }, new[] { x0, h, z0 + w },
            };
            // 36 indices make 12 triangles, two per face: bottom, top, then the four sides.
            int[] tris = { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7 };
            List<float> c = new List<float>();
            foreach (int t in tris)
            {
                c.AddRange(p[t]);
            }
            return new TinyFbxModel { Name = name, Corners = c.ToArray(), Material = material };
        }

        public static void WritePng(string path, Color a, Color b)
        {
            // 64 × 32 pixels: the left half (x < 32) has colour a and the right half colour b.
            using (Bitmap bmp = new Bitmap(64, 32, PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < 64; x++)
                {
                    for (int y = 0; y < 32; y++)
                    {
                        bmp.SetPixel(x, y, x < 32 ? a : b);
                    }
                }
                bmp.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// A folder with textured.fbx ("wall": quad with texture brick.png; "roof": untextured quad) and
        /// plain.fbx ("tri": one red triangle).
        /// </summary>
        public static string MakeFbxFolder()
        {
            string dir = NewFolder("fbx");
            WritePng(Path.Combine(dir, "brick.png"), Color.Firebrick, Color.Gray);
            TinyFbxModel roof = Quad("roof", 3, "roofing", null);
            // A distinct diffuse colour for the untextured quad, so tests can tell its material
            // from the grey default.
            roof.Diffuse = new float[] { 0.2f, 0.4f, 0.9f };
            WriteFbx(Path.Combine(dir, "textured.fbx"), Quad("wall", 5, "brick", "brick.png"), roof);
            WriteFbx(Path.Combine(dir, "plain.fbx"), new TinyFbxModel
            {
                Name = "tri",
                Corners = new float[] { 0, 0, 0, 10, 0, 0, 0, 10, 0 },
                Material = "red",
                Diffuse = new float[] { 1, 0, 0 },
            });
            return dir;
        }

        /// <summary>
        /// The form's own folder form: absolute, the separator the program adds is '\'.
        /// </summary>
        public static string ProgramDir(string dir)
        {
            // Only passes the folder through StorageHelper.ToValidDir, the same as the program
            // does with its folders.
            return StorageHelper.ToValidDir(dir);
        }

        public static byte[] ReadGzip(string file)
        {
            // The whole file is read into memory and returned after StorageHelper.Uncompress.
            return StorageHelper.Uncompress(File.ReadAllBytes(file));
        }

        /// <summary>
        /// Reads an XzDataPack: repeated [int type][int length][bytes].
        /// </summary>
        public static List<byte[]> ReadDataPack(string file)
        {
            List<byte[]> result = new List<byte[]>();
            using (BinaryReader br = new BinaryReader(File.OpenRead(file)))
            {
                while (br.BaseStream.Position < br.BaseStream.Length)
                {
                    // The record type is read and dropped; only the payloads are kept, in file
                    // order.
                    br.ReadInt32();
                    int len = br.ReadInt32();
                    // ReadBytes returns fewer bytes than len when the file ends early, so a
                    // cut-off last record gives a short array rather than an error.
                    result.Add(br.ReadBytes(len));
                }
            }
            return result;
        }

        public static bool IsWebP(byte[] data)
        {
            // The WebP container starts with "RIFF", a 4-byte size, then "WEBP" at offset 8; the
            // length check stops short arrays from making GetString throw.
            return data.Length > 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WEBP";
        }

        /// <summary>
        /// Runs the classes "开始处理" calls, in its order (BimProcessForm.ImportFromDir), without the form.
        /// </summary>
        public static void ImportLikeForm(string srcDir, string destDir, bool isMerge, string mergeName)
        {
            srcDir = StorageHelper.ToValidDir(srcDir);
            destDir = StorageHelper.ToValidDir(destDir);
            // Only *.fbx files directly in srcDir, not in subfolders.
            string[] files = Directory.GetFiles(srcDir, "*.fbx");
            BimTopBuilder topBuilder = new BimTopBuilder(null);
            if (isMerge)
            {
                // A fresh scene for each build, while one BimTopBuilder serves every build.
                BimScene scene = new BimScene("");
                new FbxImporter(scene).Import(new List<string>(files), null);
                // In merge mode mergeName is appended directly to destDir as ToValidDir returned
                // it, while the per-file branch puts '\' between them.
                topBuilder.BuildTop(scene, destDir + mergeName);
                return;
            }
            foreach (string file in files)
            {
                BimScene scene = new BimScene("");
                new FbxImporter(scene).Import(new List<string>() { file }, null);
                topBuilder.BuildTop(scene, destDir + "\\" + Path.GetFileNameWithoutExtension(file));
            }
        }
    }

    /// <summary>
    /// Drives BimProcessForm through its own handlers: sets its text boxes, calls a handler, and closes
    /// (and records) every message box the handler shows. Needs an X display: starts Xvfb when DISPLAY is unset.
    /// </summary>
    internal class FormDriver : IDisposable
    {
        public readonly BimProcessForm Form;
        /// <summary>
        /// The text of every message box closed during Click, in the order closed; it builds up
        /// over all clicks of this driver.
        /// </summary>
        public readonly List<string> Messages = new List<string>();

        public FormDriver()
        {
            // Makes sure a display exists before the first form is created.
            FormTestHelper.EnsureDisplay();
            Form = new BimProcessForm();
            Form.Show();
            // Lets the form handle the messages its Show posts before the test changes it.
            Application.DoEvents();
        }

        public T Field<T>(string name)
        {
            // Reads a private instance field by name; a wrong name makes GetField return null and
            // GetValue throw, and a wrong T makes the cast throw.
            return (T)typeof(BimProcessForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        public void SetText(string textBoxName, string text)
        {
            Field<TextBox>(textBoxName).Text = text;
        }

        /// <summary>
        /// Calls the handler as a click does; message boxes are read and closed by a timer of the same UI thread.
        /// </summary>
        public void Click(string handlerName)
        {
            // A WinForms timer ticks on this UI thread's message loop, and a modal message box
            // runs its own loop, so ticks still come every 50 ms while the handler waits in the
            // box.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate { FormTestHelper.CloseMessageBoxes(Messages); };
            timer.Start();
            try
            {
                // The handler gets the form as sender and EventArgs.Empty, as on a click; an
                // exception it throws comes out wrapped in a TargetInvocationException.
                typeof(BimProcessForm).GetMethod(handlerName, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Form, new object[] { Form, EventArgs.Empty });
            }
            finally
            {
                // Stopped in finally so that no tick fires after the handler has returned or
                // thrown.
                timer.Stop();
                timer.Dispose();
            }
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            // Lets the close and dispose messages be handled before the next test makes a form.
            Application.DoEvents();
        }
    }
}
