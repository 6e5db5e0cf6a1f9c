using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using IxneVex;
using IxneVex.Tile;
using Ralrarix.ExtData.Osg;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Tile;
using Xunit;

namespace Ralrarix.Tests.IxneVex
{
    /// <summary>
    /// The rules 008's jobs rest on: the top split of the root models, the terrain raster grid, the config and index
    /// writing, the LOD level filter, the worker count.
    /// </summary>
    [Collection("IxneVex")]
    public class IxneVexRuleTests
    {
        /// <summary>
        /// A flat square X [x0, x0+size] × Z [z0, z0+size] at height y (Y up), two triangles, a solid-colour PNG texture.
        /// </summary>
        static TileMesh Square(float x0, float z0, float size, float y, System.Drawing.Color color)
        {
            TileMesh mesh = new TileMesh();
            mesh.Positions = new[]
            {
                new Vector3(x0, y, z0), new Vector3(x0 + size, y, z0),
                new Vector3(x0 + size, y, z0 + size), new Vector3(x0, y, z0 + size)
            };
            mesh.Uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            mesh.Triangles = new[] { new Triangle3(0, 1, 2), new Triangle3(0, 2, 3) };
            mesh.Center = new Point3(x0 + size / 2, y, z0 + size / 2);
            mesh.Radius = size * 0.7071;
            using (Bitmap bmp = new Bitmap(8, 8, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(color);
                }
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                mesh.TextureData = ms.ToArray();
            }
            return mesh;
        }

        /// <summary>
        /// Top split: a quadtree over the square range of the roots; a root goes to the child holding its centre; a node
        /// with at most one root is not split further; empty nodes are dropped; the depth is the given split level.
        /// </summary>
        [Fact]
        public void TopSplitGroupsRootsByCentre()
        {
            List<RefTileMesh> roots = new List<RefTileMesh>
            {
                RefTileMesh.FromMesh(Square(0, 0, 40, 0, System.Drawing.Color.Red)),
                RefTileMesh.FromMesh(Square(50, 0, 40, 0, System.Drawing.Color.Red)),
                RefTileMesh.FromMesh(Square(160, 0, 40, 0, System.Drawing.Color.Red)),
                RefTileMesh.FromMesh(Square(160, 160, 40, 0, System.Drawing.Color.Red)),
            };

            List<TileTopNode> level0 = TileTopSplit.Split(roots, 0);
            Assert.Single(level0);
            Assert.Equal(4, level0[0].Meshes.Count);
            Assert.Equal(new Rect(0, 0, 200, 200), level0[0].Range);

            // one level: the two western roots share the south-west quarter; the north-west quarter is empty
            List<TileTopNode> level1 = TileTopSplit.Split(roots, 1);
            Assert.Equal(3, level1.Count);
            Assert.All(level1, n => Assert.Equal(1u, n.Level));
            Assert.Equal(new[] { 1, 1, 2 }, level1.Select(n => n.Meshes.Count).OrderBy(c => c).ToArray());
            foreach (TileTopNode node in level1)
            {
                Assert.All(node.Meshes, m => Assert.True(node.Range.Contains(new System.Windows.Point(m.Center.X, m.Center.Z))));
            }

            // two levels: only the shared quarter splits again, into its two inhabited eighths
            List<TileTopNode> level2 = TileTopSplit.Split(roots, 2);
            Assert.Equal(4, level2.Count);
            Assert.All(level2, n => Assert.Single(n.Meshes));
            Assert.Equal(new uint[] { 1, 1, 2, 2 }, level2.Select(n => n.Level).OrderBy(l => l).ToArray());
            Assert.Equal(level2.Count, level2.Select(n => n.Name).Distinct().Count());
        }

        /// <summary>
        /// Raster grid: every root overlapping the range is scan-converted into a height grid (Y) and a colour grid
        /// (its texture) of pixelSize + 1 samples a side spread over the range.
        /// </summary>
        [Fact]
        public void RasterGridTakesHeightsAndColoursOfTheRoots()
        {
            List<RefTileMesh> roots = new List<RefTileMesh>
            {
                RefTileMesh.FromMesh(Square(0, 0, 10, 2, System.Drawing.Color.FromArgb(220, 0, 0))),
                RefTileMesh.FromMesh(Square(10, 0, 10, 6, System.Drawing.Color.FromArgb(0, 0, 220))),
                RefTileMesh.FromMesh(Square(500, 500, 10, 50, System.Drawing.Color.White)),
            };
            SqaureRasterGrid grid = MeshRaster.GenerateGrid(new Rect(0, 0, 20, 10), roots, 32, null, "test");
            Assert.Equal(32u, grid.GridSize);
            Assert.Equal(33, grid.HeightGrid.GetLength(0));

            // cell (x, z) = world (x·20/31, z·10/31)
            AssertCell(grid, 4, 16, 2, 220, 0, 0);     // world (2.6, 5.2): the red square
            AssertCell(grid, 27, 16, 6, 0, 0, 220);    // world (17.4, 5.2): the blue square
            for (int x = 0; x <= 32; x++)
            {
                for (int z = 0; z <= 32; z++)
                {
                    // every cell has the height of the square under it (the far white one is not in the range)
                    float worldX = x * 20f / 31;
                    if (worldX < 9.5 || worldX > 10.5)
                    {
                        Assert.Equal(worldX < 10 ? 2f : 6f, grid.HeightGrid[x, z], 2);
                    }
                }
            }
        }

        /// <summary>
        /// Raster grid: cells no root covers stay empty (-32767) or take heights of the roots around them, never values
        /// between the empty marker and a root's height.
        /// </summary>
        [Fact]
        public void RasterGridFillsGapsOnlyWithRootHeights()
        {
            List<RefTileMesh> roots = new List<RefTileMesh>
            {
                RefTileMesh.FromMesh(Square(0, 0, 12, 2, System.Drawing.Color.Red)),
                RefTileMesh.FromMesh(Square(28, 28, 12, 6, System.Drawing.Color.Blue)),
            };
            SqaureRasterGrid grid = MeshRaster.GenerateGrid(new Rect(0, 0, 40, 40), roots, 64, null, "test");
            foreach (float height in grid.HeightGrid)
            {
                Assert.True(height <= -32767 || (height >= 2 && height <= 6), height.ToString());
            }
        }

        static void AssertCell(SqaureRasterGrid grid, int x, int z, float height, int r, int g, int b)
        {
            Assert.Equal(height, grid.HeightGrid[x, z], 2);
            uint argb = grid.PixelGrid[x, z];
            Assert.True(Math.Abs((int)((argb >> 16) & 0xFF) - r) < 8 && Math.Abs((int)((argb >> 8) & 0xFF) - g) < 8
                && Math.Abs((int)(argb & 0xFF) - b) < 8, x + "," + z + ": " + argb.ToString("X8"));
        }

        static TileMeshGroup Group(string name, float x0, params string[] subs)
        {
            TileMeshGroup group = new TileMeshGroup();
            group.Name = name + ".osgb";
            TileMesh mesh = Square(x0, 0, 10, x0, System.Drawing.Color.Gray);
            mesh.RangeDataList = subs.Length == 0 ? null : subs;
            group.Meshes.Add(mesh);
            return group;
        }

        /// <summary>
        /// Index writing: one entry per non-leaf file (name without extension, its subs); a child's bounds become the
        /// bounds its parent's mesh recorded, whatever order the files come in; leaves get no entry.
        /// </summary>
        [Fact]
        public void TileIndexListsNonLeafFilesWithParentBounds()
        {
            string dir = IxneVexTestData.NewFolder("index");
            TileLayerConfigWriter writer = new TileLayerConfigWriter();
            writer.StartOneDirIndexTask();
            writer.AppendInfoFromOsgGroup(Group("T_L15_0", 100, "T_L16_0.osgb"));
            writer.AppendInfoFromOsgGroup(Group("T_L16_0", 200));
            writer.AppendInfoFromOsgGroup(Group("T", 0, "T_L15_0.osgb"));
            writer.AdjustAndWriteJsonIndex(dir, "T");

            List<TileInfo> index = IxneVexTestData.ReadJsonXz<List<TileInfo>>(Path.Combine(dir, "T_index.json.xz"));
            Assert.Equal(new[] { "T_L15_0", "T" }, index.Select(i => i.FileName).ToArray());
            Assert.Equal(new[] { "T_L16_0" }, index[0].Subs);
            Assert.Equal(new[] { "T_L15_0" }, index[1].Subs);
            // root: its own bounds (x 0..10, y 0); L15: the root mesh's bounds, not its own (x 100..110, y 100)
            Assert.Equal(new float[] { 0, 0, 0, 10, 0, 10 }, index[1].Bounds);
            Assert.Equal(index[1].Bounds, index[0].Bounds);
        }

        /// <summary>
        /// Config writing: per tile folder, the root file and its single-child chain (at most three files) in one group;
        /// the projection from metadata.xml (SRSOrigin x,y,z stored as x, z, y).
        /// </summary>
        [Fact]
        public void ConfigFileHoldsEachTileRootChainAndProjection()
        {
            string src = IxneVexTestData.MakeOsgbProject(1, 1);
            string dest = IxneVexTestData.NewFolder("config");
            new TileLayerConfigWriter().CreateConfigFile(src, dest, null);
            TileLayerConfig config = IxneVexTestData.ReadJsonXz<TileLayerConfig>(Path.Combine(dest, "tileset.json.xz"));
            Assert.False(config.IsUseTop);
            Assert.Equal(2, config.Version);
            Assert.Equal("EPSG:4547", config.Projection.SRS);
            Assert.Equal(new[] { 500000f, 10f, 3000000f },
                new[] { config.Projection.SrsOrigin.X, config.Projection.SrsOrigin.Y, config.Projection.SrsOrigin.Z });
            string t = IxneVexTestData.TileName(0, 0);
            Assert.Equal(t, config.Groups.Single().Root);
            Assert.Equal(new[] { t, t + "_L15_0" }, config.Groups[0].Infos.Select(i => i.FileName).ToArray());
        }

        /// <summary>
        /// LOD level filter: the level is the number after "_L"; with a maximum level only files up to it are converted
        /// (names without a level are kept), and index entries at that level lose their subs.
        /// </summary>
        [Fact]
        public void LevelFilterKeepsFilesUpToMaxLevel()
        {
            Assert.Equal(17, TopHelper.ExtractLevel("Tile_+000_+000_L17_3"));
            Assert.Equal(-1, TopHelper.ExtractLevel("Tile_+000_+000"));
            MethodInfo filter = typeof(OsgConvert).GetMethod("FilterFilesByLevel", BindingFlags.NonPublic | BindingFlags.Static);
            string[] names = { "/d/T.osgb", "/d/T_L15_0.osgb", "/d/T_L16_1.osgb", "/d/T_L17_0.osgb" };
            int saved = OsgConvert.MaxLevel;
            try
            {
                OsgConvert.MaxLevel = 0;
                Assert.Same(names, filter.Invoke(null, new object[] { names }));
                OsgConvert.MaxLevel = 16;
                Assert.Equal(new[] { "/d/T.osgb", "/d/T_L15_0.osgb", "/d/T_L16_1.osgb" }, (string[])filter.Invoke(null, new object[] { names }));

                string dir = IxneVexTestData.NewFolder("level");
                List<TileInfo> infos = new List<TileInfo>
                {
                    new TileInfo("T_L15_0", new Box(), 1) { Subs = new[] { "T_L16_0" }, Count = 1 },
                    new TileInfo("T_L16_0", new Box(), 1) { Subs = new[] { "T_L17_0" }, Count = 1 },
                };
                TileLayerConfigWriter.WriteJsonIndex(dir, "T", infos);
                List<TileInfo> index = IxneVexTestData.ReadJsonXz<List<TileInfo>>(Path.Combine(dir, "T_index.json.xz"));
                Assert.Equal(new[] { "T_L16_0" }, index[0].Subs);
                Assert.Empty(index[1].Subs);
                Assert.Equal(0, index[1].Count);
            }
            finally
            {
                OsgConvert.MaxLevel = saved;
            }
        }

        /// <summary>
        /// Worker manager: as many workers as the thread number, at most one per tile folder; the form is called back
        /// once, on its own thread, after the last folder.
        /// </summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(8, 2)]
        public void WorkerManagerStartsOneWorkerPerThreadUpToTheFolderCount(int threads, int expectedWorkers)
        {
            string src = IxneVexTestData.MakeOsgbProject(2, 1);
            string dest = IxneVexTestData.NewFolder("workers");
            using (OsgbFormDriver d = new OsgbFormDriver())
            {
                OsgbProcessWorkerManager manager = new OsgbProcessWorkerManager(d.Form);
                manager.StartWorkers(src + "\\Data\\", dest, threads);
                Assert.Equal(expectedWorkers, (int)typeof(OsgbProcessWorkerManager)
                    .GetField("_runningCount", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager));
                Assert.True(d.WaitForMessage("数据转换结束!"));
                d.Pump(200);
                Assert.Single(d.Messages);
            }
            Assert.Equal(new[] { IxneVexTestData.TileName(0, 0), IxneVexTestData.TileName(1, 0) },
                Directory.GetDirectories(dest).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        }
    }
}
