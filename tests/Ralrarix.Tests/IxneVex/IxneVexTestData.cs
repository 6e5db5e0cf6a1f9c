/*
 * Builds test data on disk and reads back the outputs under test. MakeOsgbProject writes a small
 * oblique-photography project: MakeTile writes each tile's three levels as OpenSceneGraph ASCII
 * text and converts them to binary .osgb by running osgconv. The string builders Geometry, Array,
 * Plod and Group share one ref counter, so each UniqueID is distinct within a file. The readers
 * cover gzip blocks, gzipped JSON, type-length data packs, tile .xz files with embedded JPEGs, and
 * folder listings. OsgbFormDriver runs the form on the test thread, with a timer that closes
 * message boxes and records their texts so waits can watch for them.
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
using Newtonsoft.Json;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.Tests.IxneVex
{
    /// <summary>
    /// Test data made by the tests: a small oblique-photography project (metadata.xml and Data/Tile_+00X_+00Y/*.osgb)
    /// written as .osgt text and converted by OpenSceneGraph's osgconv (Debian openscenegraph), read back by the
    /// OsgRead stand-in (libOsgRead.so beside the test dll).
    /// Per tile: Tile.osgb (1 PagedLOD → Tile_L15_0.osgb) → Tile_L15_0.osgb (2 PagedLODs → Tile_L16_0/1.osgb) →
    /// 2 leaves; every node one textured Geometry over the tile's 100 × 100 square (tile-local Z-up), JPEG embedded.
    /// </summary>
    internal static class IxneVexTestData
    {
        /// <summary>
        /// Eight hex digits of a new GUID make the folder name unlikely to repeat across runs; the
        /// folder exists on return.
        /// </summary>
        public static string NewFolder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ixnevex_" + name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string TileName(int x, int y)
        {
            // Zero-pads both indices to three digits: (3, 12) gives "Tile_+003_+012".
            return string.Format("Tile_+{0:000}_+{1:000}", x, y);
        }

        /// <summary>
        /// Writes the project into a new folder and returns it (absolute, no trailing separator); the L16 leaves get
        /// square textures of leafTextureSize pixels, the other nodes 16 pixels.
        /// </summary>
        public static string MakeOsgbProject(int tilesX, int tilesY, int leafTextureSize = 32)
        {
            string dir = NewFolder("src");
            File.WriteAllText(Path.Combine(dir, "metadata.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ModelMetadata version=\"1\">\n\t<SRS>EPSG:4547</SRS>\n" +
                "\t<SRSOrigin>500000,3000000,10</SRSOrigin>\n</ModelMetadata>\n");
            // A scratch folder for the .osgt and .jpg inputs, deleted in finally even when osgconv
            // throws; the textures are embedded in the .osgb files, so they are not needed
            // afterwards.
            string work = NewFolder("osgt");
            try
            {
                for (int ty = 0; ty < tilesY; ty++)
                {
                    for (int tx = 0; tx < tilesX; tx++)
                    {
                        // All tiles go under dir/Data, one subfolder per tile.
                        MakeTile(Path.Combine(dir, "Data"), work, tx, ty, leafTextureSize);
                    }
                }
            }
            finally
            {
                Directory.Delete(work, true);
            }
            return dir;
        }

        static void MakeTile(string dataDir, string work, int tx, int ty, int leafTextureSize)
        {
            string tile = TileName(tx, ty);
            string tileDir = Path.Combine(dataDir, tile);
            Directory.CreateDirectory(tileDir);
            // Each tile covers a 100 × 100 square offset by its index: tile (2, 1) spans x
            // 200..300 and y 100..200.
            double x0 = 100.0 * tx, y0 = 100.0 * ty;
            // Even columns are red and odd ones blue, so neighbouring tiles differ.
            Color color = tx % 2 == 0 ? Color.Red : Color.Blue;
            // ids restarts for each output file, since UniqueIDs need only be distinct within one
            // file.
            int ids = 0;

            // root: one PagedLOD, child L15_0
            WriteTexture(work, tile + "_root.jpg", color, 16);
            // The root geometry is a single cell over the whole tile; the PagedLOD is centred on
            // the tile centre and names L15_0 as its child.
            string root = Plod(ref ids, Geometry(ref ids, x0, y0, x0 + 100, y0 + 100, 1, tile + "_root.jpg"),
                tile + "_L15_0.osgb", x0 + 50, y0 + 50, 71);
            // The group count 1 matches the single PagedLOD passed in.
            Convert(work, tileDir, tile, Group(ref ids, 1, root));

            // L15_0: west and east halves, children L16_0, L16_1
            ids = 0;
            string halves = "";
            for (int k = 0; k < 2; k++)
            {
                // k = 0 gives the west half x0..x0+50, k = 1 the east half.
                double hx0 = x0 + 50 * k;
                string tex = tile + "_L15_0_" + k + ".jpg";
                WriteTexture(work, tex, color, 16);
                halves += Plod(ref ids, Geometry(ref ids, hx0, y0, hx0 + 50, y0 + 100, 2, tex),
                    tile + "_L16_" + k + ".osgb", hx0 + 25, y0 + 50, 56);
            }
            // The count 2 matches the two PagedLODs concatenated above.
            Convert(work, tileDir, tile + "_L15_0", Group(ref ids, 2, halves));

            // L16 leaves: a plain Geode each
            for (int k = 0; k < 2; k++)
            {
                // Each leaf is its own file, so ids restarts here too.
                ids = 0;
                double hx0 = x0 + 50 * k;
                string tex = tile + "_L16_" + k + ".jpg";
                WriteTexture(work, tex, color, leafTextureSize);
                // Arguments are evaluated left to right, so the Geode takes ids 1 and its Geometry
                // numbers from 2; the doubled braces are format escapes.
                string geode = string.Format("osg::Geode {{\n UniqueID {0}\n Drawables 1 {{\n{1} }}\n}}\n", ++ids,
                    Geometry(ref ids, hx0, y0, hx0 + 50, y0 + 100, 2, tex));
                // Group takes its id last, after all its children.
                Convert(work, tileDir, tile + "_L16_" + k, Group(ref ids, 1, geode));
            }
        }

        /// <summary>
        /// A colour gradient with a black corner (the texture helpers fill black pixels).
        /// </summary>
        static void WriteTexture(string work, string name, Color color, int size)
        {
            // 24-bit RGB.
            using (Bitmap bmp = new Bitmap(size, size, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        // f rises with x from 128; at size 16, x = 15 gives 128 + 1905 / 16 = 128
                        // + 119 = 247 (integer division).
                        int f = 128 + 127 * x / size;
                        // The 4 × 4 black patch sits in the top-left corner.
                        Color c = (x < 4 && y < 4) ? Color.Black
                            : Color.FromArgb(color.R * f / 255, (64 + 128 * y / size), color.B * f / 255);
                        bmp.SetPixel(x, y, c);
                    }
                }
                bmp.Save(Path.Combine(work, name), ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// Lays a cells × cells grid over the rectangle and writes it as one textured
        /// osg::Geometry, two triangles per cell.
        /// </summary>
        static string Geometry(ref int ids, double x0, double y0, double x1, double y1, int cells, string texture)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            List<string> pts = new List<string>(), uvs = new List<string>(), idx = new List<string>();
            // (cells + 1)² vertices in row-major order, rows along y; UVs run 0..1 across the
            // grid.
            for (int j = 0; j <= cells; j++)
            {
                for (int i = 0; i <= cells; i++)
                {
                    double x = x0 + (x1 - x0) * i / cells, y = y0 + (y1 - y0) * j / cells;
                    // A sine-cosine wave gives the surface relief within ±5 in z.
                    double z = 5 * Math.Sin(x / 37.0) * Math.Cos(y / 23.0);
                    // Invariant culture keeps "." as the decimal point, whatever the thread
                    // culture.
                    pts.Add(string.Format(ci, "{0} {1} {2}", x, y, z));
                    uvs.Add(string.Format(ci, "{0} {1}", (double)i / cells, (double)j / cells));
                }
            }
            for (int j = 0; j < cells; j++)
            {
                for (int i = 0; i < cells; i++)
                {
                    // a is a cell's lower-left index, b its right neighbour, c upper-right, d
                    // upper-left; with cells = 2 the first cell gives triangles (0, 1, 4) and (0,
                    // 4, 3).
                    int a = j * (cells + 1) + i, b = a + 1, c = a + cells + 2, d = a + cells + 1;
                    idx.Add(string.Format("{0} {1} {2} {0} {2} {3}", a, b, c, d));
                }
            }
            // Five ids are taken in this order; the two arrays written below take two more.
            int geomId = ++ids, stateId = ++ids, texId = ++ids, imgId = ++ids, primId = ++ids;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("osg::Geometry {{\n UniqueID {0}\n StateSet TRUE {{\n  osg::StateSet {{\n   UniqueID {1}\n", geomId, stateId);
            sb.Append("   TextureModeList 1 {\n    Data 1 {\n     GL_TEXTURE_2D ON\n    }\n   }\n");
            sb.AppendFormat("   TextureAttributeList 1 {{\n    Data 1 {{\n     osg::Texture2D {{\n      UniqueID {0}\n", texId);
            sb.Append("      WRAP_S CLAMP_TO_EDGE\n      WRAP_T CLAMP_TO_EDGE\n      MIN_FILTER LINEAR\n      MAG_FILTER LINEAR\n");
            // The image is named by file name only; osgconv resolves it against the working
            // directory that Convert sets to the scratch folder.
            sb.AppendFormat("      Image TRUE {{\n       ClassName osg::Image\n       UniqueID {0}\n       FileName \"{1}\"\n       WriteHint 0 2\n      }}\n", imgId, texture);
            sb.Append("     }\n     Value OFF\n    }\n   }\n  }\n }\n");
            // Each cell adds six indices, hence idx.Count * 6.
            sb.AppendFormat(" PrimitiveSetList 1 {{\n  osg::DrawElementsUInt {{\n   UniqueID {0}\n   Mode TRIANGLES\n   vector {1} {{\n{2}\n   }}\n  }}\n }}\n",
                primId, idx.Count * 6, string.Join(" ", idx.ToArray()));
            sb.AppendFormat(" VertexArray TRUE {{\n{0} }}\n", Array(ref ids, "Vec3Array", pts));
            sb.AppendFormat(" TexCoordArrayList 1 {{\n{0} }}\n}}\n", Array(ref ids, "Vec2Array", uvs));
            return sb.ToString();
        }

        static string Array(ref int ids, string kind, List<string> items)
        {
            // Writes the element count, then the items one per line.
            return string.Format("osg::{0} {{\n UniqueID {1}\n Binding BIND_PER_VERTEX\n vector {2} {{\n{3}\n }}\n}}\n",
                kind, ++ids, items.Count, string.Join("\n", items.ToArray()));
        }

        static string Plod(ref int ids, string geometry, string child, double cx, double cy, double radius)
        {
            // By the time Plod runs, the caller has already built the geometry argument, so the
            // geometry's ids are lower than these two.
            int plodId = ++ids, geodeId = ++ids;
            // The two ranges pair with the two RangeDataList entries: an empty name for the
            // embedded Geode child and the child file for the second; UserCenter gives x, y, 0 and
            // the radius.
            return string.Format(CultureInfo.InvariantCulture,
                "osg::PagedLOD {{\n UniqueID {0}\n CenterMode USER_DEFINED_CENTER\n UserCenter {1} {2} 0 {3}\n" +
                " RangeList 2 {{\n  0 400\n  400 1e+30\n }}\n DatabasePath FALSE\n RangeDataList 2 {{\n  \"\"\n  \"{4}\"\n }}\n" +
                " PriorityList 2 {{\n  0 1\n  0 1\n }}\n Children 1 {{\n  osg::Geode {{\n   UniqueID {5}\n   Drawables 1 {{\n{6}   }}\n  }}\n }}\n}}\n",
                plodId, cx, cy, radius, child, geodeId, geometry);
        }

        static string Group(ref int ids, int count, string children)
        {
            // The group id is taken after its children were built, so it is the highest in the
            // file.
            return string.Format("osg::Group {{\n UniqueID {0}\n Children {1} {{\n{2} }}\n}}\n", ++ids, count, children);
        }

        /// <summary>
        /// work/name.osgt → tileDir/name.osgb; the textures (in work) are embedded in the .osgb.
        /// </summary>
        static void Convert(string work, string tileDir, string name, string body)
        {
            // The .osgt file starts with a plain-text scene header.
            File.WriteAllText(Path.Combine(work, name + ".osgt"),
                "#Ascii Scene\n#Version 161\n#Generator OpenSceneGraph 3.6.5\n\n" + body);
            // The input is named relative to the working directory and the output by full path;
            // WriteImageHint=IncludeFile embeds the textures in the .osgb.
            ProcessStartInfo psi = new ProcessStartInfo("osgconv",
                "\"" + name + ".osgt\" \"" + Path.Combine(tileDir, name + ".osgb") + "\" -O WriteImageHint=IncludeFile");
            psi.WorkingDirectory = work;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // Disabling the optimizer keeps osgconv from restructuring the scene, so the .osgb
            // keeps the node layout written above.
            psi.EnvironmentVariables["OSG_OPTIMIZER"] = "OFF";
            using (Process p = Process.Start(psi))
            {
                // Both streams are read so that osgconv's messages go into the exception text.
                string err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A non-zero exit code or a missing output file both count as failure.
                if (p.ExitCode != 0 || !File.Exists(Path.Combine(tileDir, name + ".osgb")))
                {
                    throw new InvalidOperationException("osgconv " + name + ": " + err);
                }
            }
        }

        public static byte[] ReadGzip(string file)
        {
            return StorageHelper.Uncompress(File.ReadAllBytes(file));
        }

        /// <summary>
        /// *.json.xz = gzip(camelCase JSON).
        /// </summary>
        public static T ReadJsonXz<T>(string file)
        {
            // The decompressed bytes are decoded as UTF-8 before JSON deserialisation.
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(ReadGzip(file)));
        }

        /// <summary>
        /// Reads an XzDataPack: repeated [int type][int length][bytes].
        /// </summary>
        public static List<KeyValuePair<int, byte[]>> ReadDataPack(string file)
        {
            List<KeyValuePair<int, byte[]>> result = new List<KeyValuePair<int, byte[]>>();
            using (BinaryReader br = new BinaryReader(File.OpenRead(file)))
            {
                // Reads records until the stream ends; every block is kept with its type,
                // uninterpreted.
                while (br.BaseStream.Position < br.BaseStream.Length)
                {
                    int type = br.ReadInt32();
                    int len = br.ReadInt32();
                    result.Add(new KeyValuePair<int, byte[]>(type, br.ReadBytes(len)));
                }
            }
            return result;
        }

        /// <summary>
        /// The JPEG of a texture block (int 0, string block, JPEG bytes): found by its SOI marker.
        /// </summary>
        public static Size JpegSizeOfTextureBlock(byte[] block)
        {
            // Starts at 4 to skip the leading int, then looks for the first FF D8 pair; returns
            // Size.Empty when none is found.
            for (int i = 4; i < block.Length - 1; i++)
            {
                if (block[i] == 0xFF && block[i + 1] == 0xD8)
                {
                    // The image is read from the marker to the end of the block.
                    using (Image img = Image.FromStream(new MemoryStream(block, i, block.Length - i)))
                    {
                        return img.Size;
                    }
                }
            }
            return Size.Empty;
        }

        /// <summary>
        /// A tile .xz of TileMeshXzFileWriter: block 0 (type 0) = gzip([0x100][0][group type] + group bytes: int 0, name,
        /// mesh count, ...), then one block (type 1) per textured mesh: int 0, texture name, JPEG.
        /// </summary>
        public static TileXz ReadTileXz(string file)
        {
            List<KeyValuePair<int, byte[]>> pack = ReadDataPack(file);
            TileXz result = new TileXz();
            // Only the first block is decompressed here; it is taken to be the type-0 header
            // block.
            using (BinaryReader br = new BinaryReader(new MemoryStream(StorageHelper.Uncompress(pack[0].Value))))
            {
                // The four ints are read into Header before the name.
                result.Header = new[] { br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), br.ReadInt32() };
                // The name is length-prefixed UTF-8.
                result.GroupName = Encoding.UTF8.GetString(br.ReadBytes(br.ReadInt32()));
                result.MeshCount = br.ReadInt32();
            }
            result.BlockTypes = new List<int>();
            result.TextureSizes = new List<Size>();
            foreach (KeyValuePair<int, byte[]> block in pack)
            {
                result.BlockTypes.Add(block.Key);
                // Only type-1 blocks hold textures, so TextureSizes follows their order and skips
                // the header.
                if (block.Key == 1)
                {
                    result.TextureSizes.Add(JpegSizeOfTextureBlock(block.Value));
                }
            }
            return result;
        }

        /// <summary>
        /// Relative file names under dir, '/'-separated and sorted.
        /// </summary>
        public static string[] ListFiles(string dir)
        {
            List<string> names = new List<string>();
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                // Cuts dir plus one separator from each path, so dir must have no trailing
                // separator, as NewFolder and MakeOsgbProject give; backslashes become '/'.
                names.Add(f.Substring(dir.Length + 1).Replace('\\', '/'));
            }
            // Ordinal sort keeps the order the same under any culture.
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }
    }

    /// <summary>
    /// Holds what ReadTileXz parses: the header ints, the group name, the mesh count, the block
    /// types in order and the texture sizes in order.
    /// </summary>
    internal class TileXz
    {
        public int[] Header;
        public string GroupName;
        public int MeshCount;
        public List<int> BlockTypes;
        public List<Size> TextureSizes;
    }

    /// <summary>
    /// Drives OsgbProcessForm through its own handlers on the test thread: sets its controls, calls a handler as a
    /// click does, pumps messages while the workers run, and closes (and records) every message box.
    /// Needs an X display: starts Xvfb when DISPLAY is unset.
    /// </summary>
    internal class OsgbFormDriver : IDisposable
    {
        /// <summary>
        /// global:: is needed because inside Ralrarix.Tests the name IxneVex would resolve to the
        /// Ralrarix.Tests.IxneVex namespace.
        /// </summary>
        public readonly global::IxneVex.OsgbProcessForm Form;
        /// <summary>
        /// Filled by the timer as it closes message boxes; the wait methods poll it.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        readonly System.Windows.Forms.Timer _timer;
        readonly SynchronizationContext _oldContext;

        public OsgbFormDriver()
        {
            FormTestHelper.EnsureDisplay();
            // BackgroundWorker posts progress and completion to the context of the thread that starts it
            _oldContext = SynchronizationContext.Current;
            // Set before the form exists; Dispose restores the previous context.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Form = new global::IxneVex.OsgbProcessForm();
            Form.Show();
            // Lets the form process its pending messages after Show.
            Application.DoEvents();
            _timer = new System.Windows.Forms.Timer();
            // A Windows Forms timer ticks only while messages are pumped, including inside a
            // message box's own modal loop, which is how a box gets closed and its text recorded.
            _timer.Interval = 50;
            _timer.Tick += delegate { FormTestHelper.CloseMessageBoxes(Messages); };
            _timer.Start();
        }

        public T Field<T>(string name)
        {
            // Reads a private instance field by its exact name; a wrong name leaves GetField null,
            // and the call throws.
            return (T)typeof(global::IxneVex.OsgbProcessForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        public void SetText(string textBoxName, string text)
        {
            Field<TextBox>(textBoxName).Text = text;
        }

        public void Click(string handlerName)
        {
            // Calls the handler as a click would, with the form as sender and EventArgs.Empty; a
            // throw inside the handler reaches the caller wrapped in TargetInvocationException.
            typeof(global::IxneVex.OsgbProcessForm).GetMethod(handlerName, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Form, new object[] { Form, EventArgs.Empty });
        }

        /// <summary>
        /// Pumps messages until the given message box has been shown (and closed), or the time is up.
        /// </summary>
        public bool WaitForMessage(string message, int seconds = 120)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Messages grows only on timer ticks, which run during DoEvents, so the loop must keep
            // pumping.
            while (!Messages.Contains(message) && sw.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Returns false when time runs out without the message.
            return Messages.Contains(message);
        }

        /// <summary>
        /// Pumps messages for a while (lets queued worker callbacks run).
        /// </summary>
        public void Pump(int milliseconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // The timer stops before the form closes; the old synchronization context is restored
            // last.
            _timer.Stop();
            _timer.Dispose();
            Form.Close();
            Form.Dispose();
            Application.DoEvents();
            SynchronizationContext.SetSynchronizationContext(_oldContext);
        }
    }
}
