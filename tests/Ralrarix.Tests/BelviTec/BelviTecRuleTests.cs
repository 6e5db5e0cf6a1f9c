/*
 * Builds small BimScene objects in memory from hand-made triangle lists, calls the dedup, octree,
 * texture-packing and LOD code directly, and checks material numbers, atlas coordinates, triangle
 * counts and written index files. MeshData and Tri turn flat corner arrays into meshes. Every test
 * that builds a scene calls FixNoMaterial before using it. Tests that change the static
 * BimLod.IsOptimizeHighBuilding flag restore the old value in a finally block. The shared xUnit
 * collection keeps these tests from running alongside the job tests, which use the same static
 * state.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BelviTec;
using FreeImageAPI;
using Ralrarix.Kernel;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Mat;
using Xunit;

namespace Ralrarix.Tests.BelviTec
{
    /// <summary>
    /// 006 BelviTec rules the jobs rest on: material dedup, octree split, texture packing, LOD grouping.
    /// </summary>
    [Collection("BelviTec")]
    public class BelviTecRuleTests
    {
        /// <summary>
        /// Returns 0, 1, 2, … in call order, so the numbers ToTextureBlock gives out are
        /// predictable.
        /// </summary>
        class Counter : INoProvider
        {
            int _no;
            public int NextNo() { return _no++; }
        }

        /// <summary>
        /// Reads the corners as x,y,z triples: every three floats make a vertex and every three
        /// vertices a triangle. For example, 9 floats give 3 vertices and 1 triangle. Because n / 3
        /// rounds down, leftover vertices get no triangle. Normals and UVs stay at their default
        /// values.
        /// </summary>
        static BimMeshData MeshData(float[] corners, BimMaterialData material)
        {
            int n = corners.Length / 3;
            BimMeshData data = new BimMeshData { Positions = new Vector3[n], Normals = new Vector3[n], Uvs = new Vector2[n], MaterialData = material };
            for (int i = 0; i < n; i++)
            {
                data.Positions[i] = new Vector3(corners[3 * i], corners[3 * i + 1], corners[3 * i + 2]);
            }
            data.Triangles = new Triangle3[n / 3];
            for (int i = 0; i < n / 3; i++)
            {
                data.Triangles[i] = new Triangle3(3 * i, 3 * i + 1, 3 * i + 2);
            }
            return data;
        }

        /// <summary>
        /// One right triangle at Y = 0, with legs of length 1 along X and Z.
        /// </summary>
        static BimMeshData Tri(BimMaterialData material)
        {
            return MeshData(new float[] { 0, 0, 0, 1, 0, 0, 0, 0, 1 }, material);
        }

        /// <summary>
        /// Same name → same material; else same texture file (trimmed, any case); else, untextured, same
        /// colour and opacity; meshes without material get the grey "default".
        /// </summary>
        [Fact]
        public void MaterialDedup()
        {
            BimScene scene = new BimScene("RootNode");
            scene.AddNode(scene.RootNode, "n", 4, new List<BimMeshData>
            {
                Tri(new BimMaterialData("a", new float[] { 1, 0, 0 }, 1, "/x/Wall.PNG")),
                Tri(new BimMaterialData("a", new float[] { 0, 0, 1 }, 1, "")),
                Tri(new BimMaterialData("b", new float[] { 0, 1, 0 }, 1, " /x/wall.png ")),
                Tri(new BimMaterialData("c", new float[] { 1, 0, 0 }, 1, "")),
                Tri(new BimMaterialData("d", new float[] { 1, 0, 0 }, 1, "")),
                Tri(new BimMaterialData("e", new float[] { 1, 0, 0 }, 0.5f, "")),
                Tri(null),
            });
            // The null-material mesh gets its material from this call, so the checks below must
            // come after it.
            scene.FixNoMaterial();

            // Trace: the second "a" joins "a" by name. "b" joins "a" because its trimmed,
            // lower-cased path equals "/x/wall.png". "d" joins "c" on colour and opacity. "e"
            // differs in opacity, so it is a new material. The null mesh becomes "default".
            Assert.Equal(new[] { "a", "c", "e", "default" }, scene.EnumMaterialNames().ToArray());
            // Numbers follow first appearance: a=0, c=1, e=2, default=3.
            Assert.Equal(new[] { 0, 0, 0, 1, 1, 2, 3 }, scene.EnumMeshes().Select(m => m.MaterialNo).ToArray());
            // The default material is mid grey.
            Assert.Equal(new float[] { 0.5f, 0.5f, 0.5f }, scene.GetMaterial(3).Diffuse);
        }

        /// <summary>
        /// A node over 400 keeps nothing; its cube is cut into 8 (name level_x_y_z), empty octants are
        /// dropped, and children with ≤ 16 materials and ≤ 7000/16 triangles fold back into the parent.
        /// </summary>
        [Fact]
        public void OctreeSplit()
        {
            BimScene scene = new BimScene("RootNode");
            // The asserts below count 800 triangles for each of the two grids. Grid a lies near
            // the origin and grid b between 400 and 500 in X and Z.
            scene.AddNode(scene.RootNode, "a", 4, new List<BimMeshData> { MeshData(BelviTecTestData.Grid("a", 0, 0, 100, 20, "m").Corners, null) });
            scene.AddNode(scene.RootNode, "b", 4, new List<BimMeshData> { MeshData(BelviTecTestData.Grid("b", 400, 400, 100, 20, "m").Corners, null) });
            // A single triangle at X 450, Z 0. It lands in the octant with x 1, z 0 but is too
            // small to get a tile of its own.
            scene.AddNode(scene.RootNode, "c", 4, new List<BimMeshData> { MeshData(new float[] { 450, 0, 0, 451, 0, 0, 450, 0, 1 }, null) });
            scene.FixNoMaterial();
            string dest = BelviTecTestData.NewFolder("octree");
            // Writes the tiles and the tile index under dest/layer.
            new BimTopBuilder(null).BuildTop(scene, dest + "/layer");

            List<Ralrarix.ToolLib.Tile.TileInfo> index = CommonHelper.ReadJsonFromFile<List<Ralrarix.ToolLib.Tile.TileInfo>>(dest + "/layer/0_0_0_0_index.json.xz");
            Dictionary<string, int> tris = index.ToDictionary(i => i.FileName, i => i.TriCount);
            // "c" (1 triangle, octant x 1, z 0) is too small for a tile of its own: it stays in the root
            Assert.Equal(new Dictionary<string, int> { { "0_0_0_0", 1 }, { "1_0_0_0", 800 }, { "1_1_0_1", 800 } }, tris);
            // The root's children are only the two grid tiles, because c folded back into the
            // root.
            Assert.Equal(new[] { "1_0_0_0", "1_1_0_1" }, index.Single(i => i.FileName == "0_0_0_0").Subs.OrderBy(s => s).ToArray());
            Assert.True(File.Exists(dest + "/layer/1_1_0_1.xz"));
        }

        /// <summary>
        /// With no normals, WriteMeshGroup must throw, and the exception must reach the caller.
        /// </summary>
        [Fact]
        public void GroupThatFailsToSerializeIsPassedOn()
        {
            BimScene scene = new BimScene("RootNode");
            scene.AddNode(scene.RootNode, "n", 4, new List<BimMeshData> { Tri(null) });
            scene.FixNoMaterial();
            BimMeshGroup group = new BimMeshGroup { Name = "g" };
            group.AddMesh(scene.EnumMeshes().Single());
            // The normals are cleared after the mesh joins the group, so the group holds a mesh
            // without normals.
            group.Meshes[0].Normals = null;
            string dest = BelviTecTestData.NewFolder("badgroup");
            Assert.ThrowsAny<System.Exception>(() => scene.XzWriter.WriteMeshGroup(dest, group));
        }

        /// <summary>
        /// Textures go into 512² atlas blocks row by row in 32-px cells; tall images are turned to lie wide.
        /// </summary>
        [Fact]
        public void TexturePacking()
        {
            List<TextureDataUnit> units = new List<TextureDataUnit>
            {
                new TextureDataUnit(5, new FreeImageBitmap(64, 32, PixelFormat.Format24bppRgb), null, false),
                new TextureDataUnit(6, new FreeImageBitmap(32, 64, PixelFormat.Format24bppRgb), null, false),
                new TextureDataUnit(7, new FreeImageBitmap(256, 40, PixelFormat.Format24bppRgb), null, false),
            };
            Dictionary<int, TextureBlockInfo> mapping;
            // Counter numbers the blocks. The mapping is keyed by each unit's first constructor
            // argument (5, 6 and 7).
            List<TextureBlock> blocks = new BimTexturePack(units).ToTextureBlock(new Counter(), out mapping);

            Assert.Single(blocks);
            Assert.Equal(512, blocks[0].ResultBitmap.Width);
            Assert.Equal(3, blocks[0].Count);
            // One 32-px cell is 1/16 of the 512 width. The 64-wide image takes cells 0–1. The
            // 32×64 image is turned to lie 64 wide and takes cells 2–3. The 256-wide image starts
            // at cell 4 and spans 8 cells.
            Assert.Equal(new[] { 0f, 2 / 16f, 4 / 16f }, new[] { mapping[5].XOrg, mapping[6].XOrg, mapping[7].XOrg });
            Assert.Equal(new[] { 2 / 16f, 2 / 16f, 8 / 16f }, new[] { mapping[5].XScale, mapping[6].XScale, mapping[7].XScale });
            Assert.All(mapping.Values, b => Assert.Equal(0f, b.YOrg));
            // Only the tall image is marked as turned.
            Assert.Equal(new[] { false, true, false }, new[] { mapping[5].IsVert, mapping[6].IsVert, mapping[7].IsVert });
            // Both blocks and units hold bitmaps, so both are disposed.
            TextureBlock.DisposeBlocks(blocks);
            TextureDataUnit.DisposeUnits(units);
        }

        /// <summary>
        /// GroupByLod: over 800 everything goes down; within budget everything stays; over budget the big
        /// triangles (by X–Z shadow size) stay and the small ones go down.
        /// </summary>
        [Fact]
        public void LodGrouping()
        {
            // Adds 8 large triangles at the origin, with legs of 20 in X and Z, and 40 tiny
            // triangles with legs of 0.05, spaced 0.1 apart along X at Z = 30.
            List<float> corners = new List<float>();
            for (int i = 0; i < 8; i++)
            {
                corners.AddRange(new float[] { 0, 0, 0, 20, 0, 0, 0, 0, 20 });
            }
            for (int i = 0; i < 40; i++)
            {
                float x = 30 + i * 0.1f;
                corners.AddRange(new float[] { x, 0, 30, x + 0.05f, 0, 30, x, 0, 30.05f });
            }
            BimScene scene = new BimScene("RootNode");
            scene.AddNode(scene.RootNode, "m", 4, new List<BimMeshData> { MeshData(corners.ToArray(), null) });
            scene.FixNoMaterial();
            // The one mesh is wrapped together with the indices of all 48 of its triangles.
            List<RefBimMesh> meshes = scene.EnumMeshes().Select(m => new RefBimMesh(m, Enumerable.Range(0, 48).ToList())).ToList();
            List<RefBimMesh> big, small;

            // A 900-unit box is over 800, so every triangle goes to small, even with a budget of
            // 7000.
            BimLod.GroupByLod(scene, new Box(new Point3(0, 0, 0), new Point3(900, 900, 900)), meshes, out big, out small, 7000);
            Assert.Empty(big);
            Assert.Equal(48, RefBimMesh.CalcTotalTriCount(small));

            // In a 50-unit box the 48 triangles fit within 7000, so all of them stay.
            BimLod.GroupByLod(scene, new Box(new Point3(0, 0, 0), new Point3(50, 50, 50)), meshes, out big, out small, 7000);
            Assert.Equal(48, RefBimMesh.CalcTotalTriCount(big));
            Assert.Empty(small);

            // A budget of 10 is below 48, so only the 8 triangles with a large X–Z shadow stay.
            BimLod.GroupByLod(scene, new Box(new Point3(0, 0, 0), new Point3(50, 50, 50)), meshes, out big, out small, 10);
            Assert.Equal(8, RefBimMesh.CalcTotalTriCount(big));
            Assert.Equal(40, RefBimMesh.CalcTotalTriCount(small));

            // With the limit divided by 16, 7000 / 16 = 437.5 admits 40 triangles, but 624 / 16 =
            // 39 does not.
            Assert.True(BimLod.IsSmallDataNode(small, 7000));
            Assert.False(BimLod.IsSmallDataNode(small, 16 * 39));
        }

        /// <summary>
        /// A high-building pass over a 500 m box must not change the split of a later, plain 50 m node:
        /// its 0.8 threshold keeps the 40 triangles of size about 1.06 big.
        /// </summary>
        [Fact]
        public void LodGroupingAfterHighBuildingPass()
        {
            // Adds 8 large triangles, 40 mid-sized ones with legs of 1.5 at Z = 30, and 40 tiny
            // ones with legs of 0.05 at Z = 45, 88 triangles in all.
            List<float> corners = new List<float>();
            for (int i = 0; i < 8; i++)
            {
                corners.AddRange(new float[] { 0, 0, 0, 20, 0, 0, 0, 0, 20 });
            }
            for (int i = 0; i < 40; i++)
            {
                float x = 0.6f + i * 1.2f;
                corners.AddRange(new float[] { x, 0, 30, x + 1.5f, 0, 30, x, 0, 31.5f });
                corners.AddRange(new float[] { i * 0.1f, 0, 45, i * 0.1f + 0.05f, 0, 45, i * 0.1f, 0, 45.05f });
            }
            BimScene scene = new BimScene("RootNode");
            scene.AddNode(scene.RootNode, "m", 4, new List<BimMeshData> { MeshData(corners.ToArray(), null) });
            scene.FixNoMaterial();
            List<RefBimMesh> meshes = scene.EnumMeshes().Select(m => new RefBimMesh(m, Enumerable.Range(0, 88).ToList())).ToList();
            List<RefBimMesh> big, small;

            bool old = BimLod.IsOptimizeHighBuilding;
            try
            {
                BimLod.IsOptimizeHighBuilding = true;
                // This call's results are thrown away. It runs only so that any state it leaves
                // behind would show up in the next call.
                BimLod.GroupByLod(scene, new Box(new Point3(0, 0, 0), new Point3(500, 500, 500)), meshes, out big, out small, 7000);
                BimLod.IsOptimizeHighBuilding = false;
                // A budget of 50 is below 88. The 8 large and 40 mid-sized triangles stay, and the
                // 40 tiny ones go down.
                BimLod.GroupByLod(scene, new Box(new Point3(0, 0, 0), new Point3(50, 50, 50)), meshes, out big, out small, 50);
                Assert.Equal(48, RefBimMesh.CalcTotalTriCount(big));
                Assert.Equal(40, RefBimMesh.CalcTotalTriCount(small));
            }
            finally
            {
                BimLod.IsOptimizeHighBuilding = old;
            }
        }
    }
}
