using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxneVex;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Tile;
using Xunit;

namespace Ralrarix.Tests.IxneVex
{
    /// <summary>
    /// 008 IxneVex (OsgbProcessForm) jobs 1–5 and the hidden "Texture" button, run through the form's own handlers.
    /// OsgConvert.MaxLevel, TileMeshXzFileWriter.IsUserHighQulity and OsgTopBuilder._LogHelper are static, so the
    /// IxneVex tests run one at a time. Needs osgconv (openscenegraph), libOsgRead.so beside the test dll, MONO_IOMAP=all.
    /// </summary>
    [Collection("IxneVex")]
    public class IxneVexJobTests
    {
        const string TopDone = "建顶结束!";
        const string ProcessDone = "数据转换结束!";
        static readonly string Tile0 = IxneVexTestData.TileName(0, 0);
        static readonly string Tile1 = IxneVexTestData.TileName(1, 0);

        /// <summary>
        /// Job 1: the program's entry point opens the window with its tabs, controls and defaults.
        /// </summary>
        [Fact]
        public void StartOpensWindowWithTabsAndControls()
        {
            MethodInfo main = typeof(OsgbProcessForm).Assembly.EntryPoint;
            Assert.Equal("IxneVex.Program", main.DeclaringType.FullName);
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                Assert.True(d.Form.Visible);
                Assert.Equal("Ralrarix Osgb工具", d.Form.Text);
                Assert.NotNull(d.Form.Icon);
                TabControl tabs = d.Field<TabControl>("tabDataSource");
                Assert.Equal(new[] { "目录", "批量" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());
                Assert.Equal("", d.Field<TextBox>("textSrcDir").Text);
                Assert.Equal("", d.Field<TextBox>("textResultDir").Text);
                Assert.Equal("", d.Field<TextBox>("textBatch").Text);
                Assert.Equal("4", d.Field<TextBox>("textThread").Text);
                Assert.Equal("32", d.Field<TextBox>("textMinDirCount").Text);
                Assert.Equal("", d.Field<TextBox>("textMaxLevel").Text);
                Assert.True(d.Field<CheckBox>("checkBuildTop").Checked);
                Assert.False(d.Field<CheckBox>("checkUseHighQuality").Checked);
                Assert.False(d.Field<CheckBox>("checkAutoShutDown").Checked);
                Assert.Equal("只建顶", d.Field<Button>("buttonConfig").Text);
                Assert.Equal("开始处理", d.Field<Button>("cmdProcess").Text);
                Assert.Equal("退出", d.Field<Button>("cmdCancel").Text);
                Assert.False(d.Field<Button>("buttonExtractOsgb").Visible);
            }
        }

        /// <summary>
        /// Job 2: "只建顶" writes top/*.xz, the group index naming every one of them, and tileset.json.xz with the top
        /// group and the projection of metadata.xml; the leaves point at the tiles' root files; no tile is converted.
        /// </summary>
        [Fact]
        public void BuildTopWritesTopFilesIndexAndTileset()
        {
            string src = IxneVexTestData.MakeOsgbProject(2, 1);
            string dest = Path.Combine(IxneVexTestData.NewFolder("top"), "out");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textSrcDir", src);
                d.SetText("textResultDir", dest);
                d.Click("buttonConfig_Click");
                Assert.Equal(new[] { TopDone }, d.Messages.ToArray());
            }
            AssertTop(dest);
            Assert.Equal(new[] { "top", }, Directory.GetDirectories(dest).Select(Path.GetFileName).ToArray());
            Assert.False(File.Exists(Path.Combine(dest, "errorLog.txt")));
        }

        static void AssertTop(string dest)
        {
            TileLayerConfig config = IxneVexTestData.ReadJsonXz<TileLayerConfig>(Path.Combine(dest, "tileset.json.xz"));
            Assert.True(config.IsUseTop);
            Assert.Equal("EPSG:4547", config.Projection.SRS);
            Assert.Equal(500000f, config.Projection.SrsOrigin.X);
            Assert.Equal(10f, config.Projection.SrsOrigin.Y);
            Assert.Equal(3000000f, config.Projection.SrsOrigin.Z);
            Assert.Single(config.Groups);
            Assert.Equal("top", config.Groups[0].Root);
            Assert.Equal("0_0_0_0", config.Groups[0].Infos.Single().FileName);

            string top = Path.Combine(dest, "top");
            List<TileInfo> index = IxneVexTestData.ReadJsonXz<List<TileInfo>>(Path.Combine(top, "0_0_0_0_index.json.xz"));
            string[] xzFiles = Directory.GetFiles(top, "*.xz").Select(Path.GetFileName)
                .Where(n => !n.EndsWith(".json.xz")).OrderBy(n => n).ToArray();
            Assert.Equal(xzFiles, index.Select(i => i.FileName + ".xz").OrderBy(n => n).ToArray());
            Assert.Equal("0_0_0_0", index[0].FileName);
            Assert.Equal(index[0].Subs, config.Groups[0].Infos[0].Subs);
            // the leaves of the top tree point back at the tiles' root files (_L15_), one sub per root
            string[] leafSubs = index.Where(i => i.SubCenters != null).SelectMany(i => i.Subs).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "../" + Tile0 + "/" + Tile0 + "_L15_0", "../" + Tile1 + "/" + Tile1 + "_L15_0" }, leafSubs);
            foreach (string name in xzFiles)
            {
                TileXz xz = IxneVexTestData.ReadTileXz(Path.Combine(top, name));
                Assert.Equal(new[] { 0x100, 0, (int)MeshGroupType.TileNode, 0 }, xz.Header);
                Assert.Equal(Path.GetFileNameWithoutExtension(name), xz.GroupName);
                Assert.True(xz.MeshCount >= 1);
                Assert.Equal(0, xz.BlockTypes[0]);
                // each node's terrain mesh carries its texture, at most 512 px
                Assert.NotEmpty(xz.TextureSizes);
                Assert.All(xz.TextureSizes, s => Assert.True(s.Width > 0 && s.Width <= 512 && s.Height <= 512));
            }
        }

        /// <summary>
        /// Job 2/3: in "开始处理" the tile-folder count decides: more folders than the number (with the box ticked)
        /// build the top, else the config file is written; the tiles are converted either way.
        /// </summary>
        [Theory]
        [InlineData(true, "1", true)]
        [InlineData(true, "2", false)]
        [InlineData(false, "0", false)]
        public void FolderThresholdDecidesTopOrConfig(bool buildTop, string minDirCount, bool expectTop)
        {
            string src = IxneVexTestData.MakeOsgbProject(2, 1);
            string dest = IxneVexTestData.NewFolder("threshold");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textSrcDir", src);
                d.SetText("textResultDir", dest);
                d.Field<CheckBox>("checkBuildTop").Checked = buildTop;
                d.SetText("textMinDirCount", minDirCount);
                d.Click("cmdProcess_Click");
                Assert.True(d.WaitForMessage(ProcessDone));
                Assert.Equal(new[] { ProcessDone }, d.Messages.ToArray());
            }
            Assert.Equal(expectTop, Directory.Exists(Path.Combine(dest, "top")));
            Assert.Equal(expectTop, IxneVexTestData.ReadJsonXz<TileLayerConfig>(Path.Combine(dest, "tileset.json.xz")).IsUseTop);
            Assert.True(File.Exists(Path.Combine(dest, Tile0, Tile0 + "_index.json.xz")));
            Assert.True(File.Exists(Path.Combine(dest, Tile1, Tile1 + "_index.json.xz")));
        }

        /// <summary>
        /// Job 3: one pair in config mode: tileset.json.xz with one group per tile (its root chain), then every tile
        /// folder's .xz files and index through the worker manager; the label counts the folders.
        /// </summary>
        [Fact]
        public void ProcessOnePairWritesConfigTilesAndIndexes()
        {
            string src = IxneVexTestData.MakeOsgbProject(2, 1);
            string dest = IxneVexTestData.NewFolder("process");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textSrcDir", src);
                d.SetText("textResultDir", dest);
                d.SetText("textThread", "2");
                d.Click("cmdProcess_Click");
                Assert.True(d.WaitForMessage(ProcessDone));
                Assert.StartsWith("数据转换  目录:2 完成:2", d.Field<Label>("lblConvertCount").Text);
                Assert.Equal("Ralrarix Osgb工具", d.Form.Text);
            }

            TileLayerConfig config = IxneVexTestData.ReadJsonXz<TileLayerConfig>(Path.Combine(dest, "tileset.json.xz"));
            Assert.False(config.IsUseTop);
            Assert.Equal("EPSG:4547", config.Projection.SRS);
            Assert.Equal(new[] { Tile0, Tile1 }, config.Groups.Select(g => g.Root).OrderBy(n => n).ToArray());
            foreach (TileInfoGroup group in config.Groups)
            {
                string t = group.Root;
                Assert.Equal(new[] { t, t + "_L15_0" }, group.Infos.Select(i => i.FileName).ToArray());
                Assert.Equal(new[] { t + "_L15_0" }, group.Infos[0].Subs);
                Assert.Equal(new[] { t + "_L16_0", t + "_L16_1" }, group.Infos[1].Subs);
                // the child's bounds are the bounds its parent recorded
                Assert.Equal(group.Infos[0].Bounds, group.Infos[1].Bounds);
            }

            foreach (string t in new[] { Tile0, Tile1 })
            {
                string dir = Path.Combine(dest, t);
                Assert.Equal(new[] { t + ".xz", t + "_L15_0.xz", t + "_L16_0.xz", t + "_L16_1.xz", t + "_index.json.xz" },
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
                // the index holds the non-leaf files; the L15 file's bounds come from the root's mesh
                List<TileInfo> index = IxneVexTestData.ReadJsonXz<List<TileInfo>>(Path.Combine(dir, t + "_index.json.xz"));
                Assert.Equal(new[] { t, t + "_L15_0" }, index.Select(i => i.FileName).OrderBy(n => n).ToArray());
                TileInfo l15 = index.Single(i => i.FileName == t + "_L15_0");
                Assert.Equal(new[] { t + "_L16_0", t + "_L16_1" }, l15.Subs);
                Assert.Equal(2, l15.Count);
                Assert.Equal(index.Single(i => i.FileName == t).Bounds, l15.Bounds);

                TileXz l15Xz = IxneVexTestData.ReadTileXz(Path.Combine(dir, t + "_L15_0.xz"));
                Assert.Equal(new[] { 0x100, 0, (int)MeshGroupType.TileNode, 0 }, l15Xz.Header);
                Assert.Equal(t + "_L15_0.osgb", l15Xz.GroupName);
                Assert.Equal(2, l15Xz.MeshCount);
                Assert.Equal(new[] { 0, 1, 1 }, l15Xz.BlockTypes.ToArray());
                Assert.Equal(new Size(16, 16), l15Xz.TextureSizes[0]);
            }
            Assert.False(File.Exists(Path.Combine(dest, "errorLog.txt")));
        }

        /// <summary>
        /// Job 3: "最大层级" converts only files up to that level and clears the subs of the index entries at it;
        /// "保持高清分辨率" keeps leaf textures above 512 px at full size.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("", true)]
        [InlineData("15", false)]
        public void MaxLevelAndHighQualityTakeEffect(string maxLevel, bool highQuality)
        {
            string src = IxneVexTestData.MakeOsgbProject(1, 1, 600);
            string dest = IxneVexTestData.NewFolder("options");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textSrcDir", src);
                d.SetText("textResultDir", dest);
                d.SetText("textMaxLevel", maxLevel);
                d.Field<CheckBox>("checkUseHighQuality").Checked = highQuality;
                d.Click("cmdProcess_Click");
                Assert.True(d.WaitForMessage(ProcessDone));
            }
            string dir = Path.Combine(dest, Tile0);
            List<TileInfo> index = IxneVexTestData.ReadJsonXz<List<TileInfo>>(Path.Combine(dir, Tile0 + "_index.json.xz"));
            TileInfo l15 = index.Single(i => i.FileName == Tile0 + "_L15_0");
            if (maxLevel == "15")
            {
                Assert.Equal(new[] { Tile0 + ".xz", Tile0 + "_L15_0.xz", Tile0 + "_index.json.xz" },
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
                Assert.Empty(l15.Subs);
                Assert.Equal(0, l15.Count);
                Assert.Equal(new[] { Tile0 + "_L15_0" }, index.Single(i => i.FileName == Tile0).Subs);
                return;
            }
            Assert.Equal(2, l15.Subs.Length);
            Size leafTexture = IxneVexTestData.ReadTileXz(Path.Combine(dir, Tile0 + "_L16_0.xz")).TextureSizes.Single();
            Assert.Equal(highQuality ? new Size(600, 600) : new Size(512, 512), leafTexture);
        }

        /// <summary>
        /// Job 4: two pairs in the batch box are processed one after the other; the box is the queue (after the click
        /// it holds what is left); the pair whose source has no Data folder is dropped; one message at the end.
        /// </summary>
        [Fact]
        public void BatchProcessesPairsInTurnAndSkipsInvalidPair()
        {
            string src1 = IxneVexTestData.MakeOsgbProject(1, 1);
            string src2 = IxneVexTestData.MakeOsgbProject(2, 1);
            string root = IxneVexTestData.NewFolder("batch");
            string dest1 = Path.Combine(root, "a"), dest2 = Path.Combine(root, "b"), dest3 = Path.Combine(root, "c");
            string bad = IxneVexTestData.NewFolder("nodata");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textBatch", src1 + "\r\n" + dest1 + "\r\n\r\n  " + bad + "\r\n" + dest3 + "\r\n" + src2 + "\r\n" + dest2 + "\r\n" + src1);
                d.Click("cmdProcess_Click");
                // the first pair runs; the box holds the rest, the invalid pair and the odd last line are gone
                Assert.Equal(src2 + "\\\r\n" + dest2 + "\\\r\n\r\n", d.Field<TextBox>("textBatch").Text);
                Assert.True(Directory.Exists(dest1));
                Assert.False(Directory.Exists(dest2));
                Assert.True(d.WaitForMessage(ProcessDone));
                d.Pump(200);
                Assert.Equal(new[] { ProcessDone }, d.Messages.ToArray());
                Assert.Equal("", d.Field<TextBox>("textBatch").Text);
                Assert.False((bool)typeof(OsgbProcessForm).GetField("_isBatchProcessMode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(d.Form));
            }
            Assert.False(Directory.Exists(dest3));
            Assert.Empty(Directory.GetFileSystemEntries(bad));
            Assert.Single(IxneVexTestData.ReadJsonXz<TileLayerConfig>(Path.Combine(dest1, "tileset.json.xz")).Groups);
            Assert.Equal(2, IxneVexTestData.ReadJsonXz<TileLayerConfig>(Path.Combine(dest2, "tileset.json.xz")).Groups.Length);
            Assert.Equal(5, Directory.GetFiles(Path.Combine(dest1, Tile0)).Length);
            Assert.Equal(5, Directory.GetFiles(Path.Combine(dest2, Tile0)).Length);
            Assert.Equal(5, Directory.GetFiles(Path.Combine(dest2, Tile1)).Length);
        }

        /// <summary>
        /// Job 4: "只建顶" in batch mode builds the top of every valid pair and shows its message after the last one.
        /// </summary>
        [Fact]
        public void BatchBuildTopBuildsEveryPair()
        {
            string src1 = IxneVexTestData.MakeOsgbProject(1, 1);
            string src2 = IxneVexTestData.MakeOsgbProject(2, 1);
            string root = IxneVexTestData.NewFolder("batchtop");
            string dest1 = Path.Combine(root, "a"), dest2 = Path.Combine(root, "b");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textBatch", src1 + "\r\n" + dest1 + "\r\n" + root + "\r\n" + root + "\r\n" + src2 + "\r\n" + dest2);
                d.Click("buttonConfig_Click");
                Assert.Equal(new[] { TopDone }, d.Messages.ToArray());
                Assert.Equal("", d.Field<TextBox>("textBatch").Text);
            }
            Assert.True(IxneVexTestData.ReadJsonXz<TileLayerConfig>(Path.Combine(dest1, "tileset.json.xz")).IsUseTop);
            AssertTop(dest2);
            Assert.Equal(new[] { "a", "b" }, Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        }

        /// <summary>
        /// Job 5: without a result folder neither button does anything; batch text without a valid pair ends the batch
        /// at once, silently; a missing source folder stops "开始处理" with the exception of the folder scan (the
        /// form's null test never fires) after the result folder was made, and leaves the form usable.
        /// </summary>
        [Fact]
        public void FormChecksMissingFolders()
        {
            string src = IxneVexTestData.MakeOsgbProject(1, 1);
            string root = IxneVexTestData.NewFolder("checks");
            string[] srcEntries = IxneVexTestData.ListFiles(src);
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textSrcDir", src);
                d.SetText("textResultDir", "  ");
                d.Click("cmdProcess_Click");
                d.Click("buttonConfig_Click");
                d.Pump(100);
                Assert.Empty(d.Messages);
                Assert.Equal(srcEntries, IxneVexTestData.ListFiles(src));

                d.SetText("textBatch", Path.Combine(root, "missing") + "\r\n" + Path.Combine(root, "x"));
                d.Click("cmdProcess_Click");
                d.Pump(100);
                Assert.Empty(d.Messages);
                Assert.Equal("", d.Field<TextBox>("textBatch").Text);
                Assert.Empty(Directory.GetFileSystemEntries(root));

                string dest = Path.Combine(root, "out");
                d.SetText("textSrcDir", Path.Combine(root, "missing"));
                d.SetText("textResultDir", dest);
                TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => d.Click("cmdProcess_Click"));
                Assert.IsType<DirectoryNotFoundException>(ex.InnerException);
                Assert.True(Directory.Exists(dest));
                Assert.Empty(Directory.GetFileSystemEntries(dest));

                d.SetText("textSrcDir", src);
                d.Click("cmdProcess_Click");
                Assert.True(d.WaitForMessage(ProcessDone));
                Assert.True(File.Exists(Path.Combine(dest, Tile0, Tile0 + "_index.json.xz")));
            }
        }

        /// <summary>
        /// Job 5: while the workers run, both buttons are ignored; while the top is built (clicks arrive through the
        /// message pump of the progress calls) the buttons and "退出" are ignored.
        /// </summary>
        [Fact]
        public void FormIgnoresClicksWhileBusy()
        {
            string src = IxneVexTestData.MakeOsgbProject(2, 1);
            string root = IxneVexTestData.NewFolder("busy");
            string dest = Path.Combine(root, "a"), other = Path.Combine(root, "b");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textSrcDir", src);
                d.SetText("textResultDir", dest);
                d.Click("cmdProcess_Click");
                d.SetText("textResultDir", other);
                d.Click("cmdProcess_Click");
                d.Click("buttonConfig_Click");
                Assert.True(d.WaitForMessage(ProcessDone));
                d.Pump(200);
                Assert.Equal(new[] { ProcessDone }, d.Messages.ToArray());
                Assert.False(Directory.Exists(other));

                // clicks during the top build
                d.Messages.Clear();
                List<string> clicked = new List<string>();
                System.Windows.Forms.Timer clicker = new System.Windows.Forms.Timer { Interval = 1 };
                clicker.Tick += delegate
                {
                    if (clicked.Count == 0 && (bool)typeof(OsgbProcessForm).GetField("_isBuildingTopOrConfig", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(d.Form))
                    {
                        clicked.Add("busy");
                        d.SetText("textResultDir", other);
                        d.Click("buttonConfig_Click");
                        d.Click("cmdProcess_Click");
                        d.Click("cmdCancel_Click");
                    }
                };
                d.SetText("textResultDir", dest);
                clicker.Start();
                d.Click("buttonConfig_Click");
                clicker.Stop();
                clicker.Dispose();
                Assert.Equal(new[] { "busy" }, clicked.ToArray());
                Assert.Equal(new[] { TopDone }, d.Messages.ToArray());
                Assert.False(d.Form.IsDisposed);
                Assert.True(d.Form.Visible);
                Assert.False(Directory.Exists(other));
                Assert.True(File.Exists(Path.Combine(dest, "top", "0_0_0_0.xz")));
            }
        }

        /// <summary>
        /// Job 5: "退出" is not blocked while the workers convert: the window closes, the workers finish their folders.
        /// </summary>
        [Fact]
        public void ExitWhileWorkersRunClosesTheWindow()
        {
            string src = IxneVexTestData.MakeOsgbProject(2, 1);
            string dest = IxneVexTestData.NewFolder("exit");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                d.SetText("textSrcDir", src);
                d.SetText("textResultDir", dest);
                d.Click("cmdProcess_Click");
                d.Click("cmdCancel_Click");
                Assert.True(d.Form.IsDisposed || !d.Form.Visible);
                d.WaitForMessage(ProcessDone, 10);
            }
            Assert.True(File.Exists(Path.Combine(dest, Tile0, Tile0 + "_index.json.xz")));
            Assert.True(File.Exists(Path.Combine(dest, Tile1, Tile1 + "_index.json.xz")));
        }

        /// <summary>
        /// The hidden "Texture" button: for one tile folder, an info line per mesh, each mesh's texture as the reader
        /// gives it (BMP bytes) under its original name, and a Fill_ JPEG with the black pixels filled.
        /// </summary>
        [Fact]
        public void TextureButtonExtractsTexturesOfOneTileFolder()
        {
            string src = IxneVexTestData.MakeOsgbProject(1, 1);
            string dest = IxneVexTestData.NewFolder("tex");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                Assert.False(d.Field<Button>("buttonExtractOsgb").Visible);
                d.SetText("textSrcDir", Path.Combine(src, "Data", Tile0));
                d.SetText("textResultDir", dest);
                d.Click("buttonExtractOsgb_Click");
            }
            string[] lines = File.ReadAllLines(Path.Combine(dest, Tile0 + "_Info.txt")).Where(l => l.Length > 0).ToArray();
            Assert.Equal(5, lines.Length);
            Assert.Contains(lines, l => l.StartsWith(Tile0 + ".osgb radius:") && l.Contains("triCount:2"));
            Assert.Equal(2, lines.Count(l => l.StartsWith(Tile0 + "_L15_0.osgb ") && l.Contains("triCount:8")));
            foreach (string tex in new[] { "_root", "_L15_0_0", "_L15_0_1", "_L16_0", "_L16_1" })
            {
                byte[] raw = File.ReadAllBytes(Path.Combine(dest, Tile0 + tex + ".jpg"));
                Assert.Equal((byte)'B', raw[0]);
                Assert.Equal((byte)'M', raw[1]);
                byte[] fill = File.ReadAllBytes(Path.Combine(dest, "Fill_" + Tile0 + tex + ".jpg"));
                Assert.Equal(0xFF, fill[0]);
                Assert.Equal(0xD8, fill[1]);
                // the black 4 × 4 corner of the source (every channel under 0x20) is filled from its neighbours
                int width;
                Assert.True(CountEmptyPixels(raw, out width) >= 1);
                Assert.Equal(0, CountEmptyPixels(fill, out width));
                Assert.Equal(tex.StartsWith("_L16") ? 32 : 16, width);
            }
        }

        static int CountEmptyPixels(byte[] image, out int width)
        {
            int count = 0;
            using (Bitmap bmp = new Bitmap(new MemoryStream(image)))
            {
                width = bmp.Width;
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        if (((c.R | c.G | c.B) & 0xE0) == 0)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }
    }
}
