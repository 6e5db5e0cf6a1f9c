using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviTec;
using Ralrarix.ToolLib;
using Xunit;

namespace Ralrarix.Tests.BelviTec
{
    /// <summary>
    /// 006 BelviTec jobs 2–6: "开始处理" per file and merged, the high-building option, material groups, the
    /// form's checks. BimLod and BimTopNode keep static state, so the BelviTec tests run one at a time.
    /// </summary>
    [Collection("BelviTec")]
    public class BelviTecJobTests
    {
        /// <summary>
        /// Job 2: one layer folder per .fbx file with the tile files the code writes, each readable back.
        /// </summary>
        [Fact]
        public void ProcessOneLayerPerFile()
        {
            string src = BelviTecTestData.MakeFbxFolder();
            string dest = BelviTecTestData.NewFolder("out");
            BelviTecTestData.ImportLikeForm(src, dest, false, "");

            Assert.Equal(new[] { "plain", "textured" }, Directory.GetDirectories(dest).Select(Path.GetFileName).OrderBy(s => s).ToArray());
            foreach (string name in new[] { "plain", "textured" })
            {
                string layer = Path.Combine(dest, name);
                BimTileLayerConfig config = CommonHelper.ReadJsonFromFile<BimTileLayerConfig>(layer + "/bimtileset.json.xz");
                Assert.True(config.IsUseTop);
                Assert.Equal("top", config.Groups[0].Root);
                Assert.Equal("0_0_0_0", config.Groups[0].Infos[0].FileName);
                Assert.Equal("RootNode", config.Scene.Root.Name);

                List<Ralrarix.ToolLib.Tile.TileInfo> index = CommonHelper.ReadJsonFromFile<List<Ralrarix.ToolLib.Tile.TileInfo>>(layer + "/0_0_0_0_index.json.xz");
                Assert.Equal("0_0_0_0", index.Last().FileName);
                foreach (var info in index)
                {
                    // one .xz per octree node: [int 0x100][int 0][int BimNode] + the group block (tag 0, name)
                    List<byte[]> pack = BelviTecTestData.ReadDataPack(layer + "/" + info.FileName + ".xz");
                    using (BinaryReader br = new BinaryReader(new MemoryStream(Ralrarix.Kernel.Storage.StorageHelper.Uncompress(pack[0]))))
                    {
                        Assert.Equal(0x100, br.ReadInt32());
                        Assert.Equal(0, br.ReadInt32());
                        Assert.Equal((int)Ralrarix.ToolLib.Meshes.MeshGroupType.BimNode, br.ReadInt32());
                        Assert.Equal(0, br.ReadInt32());
                    }
                }
                Assert.Equal(0, BitConverter.ToInt32(BelviTecTestData.ReadGzip(layer + "/bimnodes.xz"), 0));
                Assert.Equal(config.Scene.Materials.Length, CommonHelper.ReadJsonFromFile<BimMaterialConfig>(layer + "/bimmaterials.xz").Names.Count);
            }

            // textured: the brick texture as WebP, and one wrap pack holding it; roofing stays a colour
            string textured = Path.Combine(dest, "textured");
            BimMaterialConfig names = CommonHelper.ReadJsonFromFile<BimMaterialConfig>(textured + "/bimmaterials.xz");
            Assert.Equal(new[] { "brick", "roofing" }, names.Names.ToArray());
            BimTileLayerConfig texturedConfig = CommonHelper.ReadJsonFromFile<BimTileLayerConfig>(textured + "/bimtileset.json.xz");
            Assert.Equal(".jpg", texturedConfig.Scene.Materials[0].TextureFile);
            Assert.Equal(0, texturedConfig.Scene.Materials[0].Wrap);
            Assert.Null(texturedConfig.Scene.Materials[1].TextureFile);
            Assert.True(BelviTecTestData.IsWebP(File.ReadAllBytes(textured + "/textures/0.xz")));
            List<byte[]> lodPack = BelviTecTestData.ReadDataPack(textured + "/textures/lod/pack0.xz");
            Assert.Equal(3, lodPack.Count);
            Assert.Equal((int)TexturePackageType.Wrap, BitConverter.ToInt32(lodPack[0], 4));
            Assert.True(BelviTecTestData.IsWebP(lodPack[2]));

            // plain: no texture, no texture files
            Assert.Empty(Directory.GetFiles(Path.Combine(dest, "plain", "textures"), "*", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Job 3: the same folder with a layer name gives one layer holding every file's nodes and materials.
        /// </summary>
        [Fact]
        public void ProcessMergedIntoOneLayer()
        {
            string src = BelviTecTestData.MakeFbxFolder();
            string dest = BelviTecTestData.NewFolder("out");
            BelviTecTestData.ImportLikeForm(src, dest, true, "merged");

            Assert.Equal(new[] { "merged" }, Directory.GetDirectories(dest).Select(Path.GetFileName).ToArray());
            string layer = Path.Combine(dest, "merged");
            BimTileLayerConfig config = CommonHelper.ReadJsonFromFile<BimTileLayerConfig>(layer + "/bimtileset.json.xz");
            // one root "RootNode" over the FBX roots' children of both files
            Assert.Equal(new[] { "roof", "tri", "wall" }, config.Scene.Root.Subs.Select(n => n.Name).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { "brick", "red", "roofing" }, CommonHelper.ReadJsonFromFile<BimMaterialConfig>(layer + "/bimmaterials.xz").Names.OrderBy(n => n).ToArray());
            Assert.Equal(5, config.Groups[0].Infos[0].TriCount);
            Assert.True(File.Exists(layer + "/0_0_0_0.xz"));
            Assert.True(File.Exists(layer + "/textures/lod/pack0.xz"));
        }

        /// <summary>
        /// Job 4: a 480 m site is too big for the root node to keep geometry (> 400); with "优化城市高层建筑"
        /// the root keeps the tall building (Y extent > 30, ≥ 20 % of its vertices at Y ≥ 30) and the ground,
        /// too many triangles for what is left of the 7000, goes down to the child nodes.
        /// </summary>
        [Fact]
        public void HighBuildingOptionKeepsTowerAtRoot()
        {
            string src = BelviTecTestData.NewFolder("fbx");
            BelviTecTestData.WriteFbx(Path.Combine(src, "city.fbx"),
                BelviTecTestData.Grid("ground", 0, 0, 480, 60, "grass"),
                BelviTecTestData.Box("tower", 100, 100, 10, 100, "concrete"));
            bool old = BimLod.IsOptimizeHighBuilding;
            try
            {
                int[] rootTris = new int[2];
                for (int pass = 0; pass < 2; pass++)
                {
                    BimLod.IsOptimizeHighBuilding = pass == 1;
                    string dest = BelviTecTestData.NewFolder("out");
                    BelviTecTestData.ImportLikeForm(src, dest, false, "");
                    List<Ralrarix.ToolLib.Tile.TileInfo> index = CommonHelper.ReadJsonFromFile<List<Ralrarix.ToolLib.Tile.TileInfo>>(dest + "/city/0_0_0_0_index.json.xz");
                    Assert.Equal(7200 + 12, index.Sum(i => i.TriCount));
                    rootTris[pass] = index.Single(i => i.FileName == "0_0_0_0").TriCount;
                }
                Assert.Equal(0, rootTris[0]);
                Assert.Equal(12, rootTris[1]);
            }
            finally
            {
                BimLod.IsOptimizeHighBuilding = old;
            }
        }

        /// <summary>
        /// Job 5: after "开始处理" the groups of the material-group folder (sub-folder = group, file name =
        /// material name) are written into every layer's tileset file; "生成分组" on one layer folder too.
        /// </summary>
        [Fact]
        public void MaterialGroupsWrittenIntoLayers()
        {
            string src = BelviTecTestData.MakeFbxFolder();
            string dest = BelviTecTestData.NewFolder("out");
            string groups = BelviTecTestData.NewFolder("groups");
            Directory.CreateDirectory(Path.Combine(groups, "walls"));
            Directory.CreateDirectory(Path.Combine(groups, "roofs"));
            File.WriteAllText(Path.Combine(groups, "walls", "brick"), "");
            File.WriteAllText(Path.Combine(groups, "walls", "red"), "");
            File.WriteAllText(Path.Combine(groups, "roofs", "roofing"), "");

            using (FormDriver driver = new FormDriver())
            {
                driver.SetText("textSrcDir", src);
                driver.SetText("textResultDir", dest);
                driver.SetText("textMaterialGroupDir", groups);
                driver.Click("cmdProcess_Click");
                Assert.Equal(new[] { "转换结束!" }, driver.Messages.ToArray());

                BimJsonScene textured = BimJsonScene.LoadFromFile(dest + "/textured");
                Assert.Equal(new[] { "roofs:1", "walls:0" }, textured.MaterialGroups.Select(g => g.Name + ":" + string.Join(",", g.Nos)).OrderBy(g => g).ToArray());
                BimJsonScene plain = BimJsonScene.LoadFromFile(dest + "/plain");
                Assert.Equal(new[] { "walls:0" }, plain.MaterialGroups.Select(g => g.Name + ":" + string.Join(",", g.Nos)).OrderBy(g => g).ToArray());

                // "生成分组" with the result box on one layer, after a group folder change
                File.WriteAllText(Path.Combine(groups, "roofs", "brick"), "");
                driver.SetText("textResultDir", dest + "/textured");
                driver.Click("cmdCreateMaterialGroup_Click");
                Assert.Equal("材质分组创建完毕！", driver.Messages.Last());
                textured = BimJsonScene.LoadFromFile(dest + "/textured");
                Assert.Equal(new[] { "roofs:0,1", "walls:0" }, textured.MaterialGroups.Select(g => g.Name + ":" + string.Join(",", g.Nos)).OrderBy(g => g).ToArray());
            }
        }

        /// <summary>
        /// Job 2: "开始处理" clicked again while a run is in progress (the run pumps messages on each
        /// progress report) starts no second run.
        /// </summary>
        [Fact]
        public void ProcessClickDuringRunStartsNoSecondRun()
        {
            string src = BelviTecTestData.MakeFbxFolder();
            string dest = BelviTecTestData.NewFolder("out");
            using (FormDriver driver = new FormDriver())
            {
                driver.SetText("textSrcDir", src);
                driver.SetText("textResultDir", dest);
                bool clicked = false;
                driver.Field<System.Windows.Forms.Label>("lblConvertCount").TextChanged += delegate
                {
                    if (clicked) return;
                    clicked = true;
                    driver.Click("cmdProcess_Click");
                };
                driver.Click("cmdProcess_Click");
                Assert.True(clicked);
                Assert.Equal(new[] { "转换结束!" }, driver.Messages.ToArray());
            }
        }

        /// <summary>
        /// Job 6: empty source, empty result folder, empty merge name: each its message, nothing written.
        /// </summary>
        [Fact]
        public void FormChecksStopBeforeWriting()
        {
            string src = BelviTecTestData.MakeFbxFolder();
            string dest = BelviTecTestData.NewFolder("out");
            using (FormDriver driver = new FormDriver())
            {
                driver.SetText("textResultDir", dest);
                driver.Click("cmdProcess_Click");
                driver.SetText("textSrcDir", src);
                driver.SetText("textResultDir", " ");
                driver.Click("cmdProcess_Click");
                driver.SetText("textResultDir", dest);
                driver.Field<System.Windows.Forms.RadioButton>("radioMergeLayer").Checked = true;
                Assert.True(driver.Field<System.Windows.Forms.TextBox>("textMergeName").Visible);
                driver.Click("cmdProcess_Click");
                driver.Click("cmdCreateMaterialGroup_Click");
                Assert.Equal(new[] { "请选择原数据目录！", "请选择结果数据目录！", "请输入合并图层的名称！", "需要指定材质分组图片文件的目录！" }, driver.Messages.ToArray());
            }
            Assert.Empty(Directory.GetFileSystemEntries(dest));
        }
    }
}
