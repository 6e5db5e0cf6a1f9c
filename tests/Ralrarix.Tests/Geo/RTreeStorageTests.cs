/*
 * These tests drive feature sets over the default memory storage and over RTreeSpatialStorage, and
 * drive RTreeSpatialStorage directly over a blob store in memory or in a folder. Each R-tree store
 * is given its blob through Load before anything is added. Its data is then written back with Save
 * or Commit and read into a fresh instance. Searches by rectangle check that added, moved and
 * deleted geometries are found or gone both before and after that reload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralrarix.GeoData;
using Ralrarix.GeoData.Storage.RTree;
using Ralrarix.Kernel.Storage;
using Xunit;

namespace Ralrarix.Tests.Geo
{
    /// <summary>
    /// 002 jobs 2 and 7: feature sets over memory and R-tree geometry storage; the R-tree storage
    /// over a blob store (memory blob and folder).
    /// </summary>
    public class RTreeStorageTests
    {
        /// <summary>
        /// Builds a closed unit square whose fifth point repeats the first; for example,
        /// Square(100, 0) spans x 100..101 and y 0..1.
        /// </summary>
        private static Geometry Square(double x, double y)
        {
            return Geometry.CreateFromPointArray(GeoType.Polygon, new[] {
                new Point(x, y), new Point(x + 1, y), new Point(x + 1, y + 1), new Point(x, y + 1), new Point(x, y) });
        }

        /// <summary>
        /// Sorts the numbers so that assertions do not depend on the order the search returns hits
        /// in.
        /// </summary>
        private static int[] Nos(IEnumerable<Geometry> geometries)
        {
            return geometries.Select(g => g.No).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void FeatureSetsOverMemoryAndRTreeStorageAddSearchCommitLoad()
        {
            // memory geometry storage
            FeatureSet memSet = FeatureSet.Create("mem");
            int m1 = memSet.Add(new Feature(Square(0, 0)));
            memSet.Add(new Feature(Square(20, 20)));
            // Rect(-1, -1, 3, 3) spans x -1..2, so only the square at the origin is hit and the
            // one at 20,20 is not.
            Assert.Equal(new[] { m1 }, memSet.SearchRect(new Rect(-1, -1, 3, 3)).Select(f => f.No).ToArray());

            // R-tree geometry storage in a folder
            string dir = GeoTestDirs.New("rtset");
            var blob = new WinDirSimpleStorage(dir, false);
            FeatureSet rtSet = FeatureSet.Create("rt", new RTreeSpatialStorage());
            // Load comes before the first Add so the set is bound to the folder that Commit later
            // writes to.
            rtSet.Load(blob);
            var nos = new List<int>();
            for (int i = 0; i < 30; i++)
                nos.Add(rtSet.Add(new Feature(Square(i * 10, 0))));
            // The rectangle spans x -5..395 and y -5..5, which covers all thirty squares, the last
            // at x 290..291.
            Assert.Equal(nos.Select(n => n).ToArray(), rtSet.SearchRect(new Rect(-5, -5, 400, 10)).Select(f => f.No).OrderBy(n => n).ToArray());
            rtSet.Commit();

            FeatureSet reloaded = FeatureSet.Create("rt", new RTreeSpatialStorage());
            reloaded.Load(new WinDirSimpleStorage(dir, true));
            // x 95..107 holds only the square at i = 10 (x 100..101), since its neighbours sit at
            // 90..91 and 110..111.
            List<Feature> hits = reloaded.SearchRect(new Rect(95, -1, 12, 3));
            Assert.Equal(new[] { nos[10] }, hits.Select(f => f.No).ToArray());
            Assert.Equal(new Point(100, 0), hits[0].Geometry.Points[0]);
        }

        [Fact]
        public void RTreeStorageSavesAndReloadsFromBlob()
        {
            var store = new RTreeSpatialStorage();
            var blob = new MemorySimpleStorage("rt");
            store.Load(blob);
            store.SetRTreeIndexParam(4, 4, 4096);
            int a = store.Add(Square(0, 0));
            int b = store.Add(Square(5, 5));
            int c = store.Add(Square(50, 50));
            // Spans -1..7 on both axes, so it holds the squares at 0 and at 5 but not the one at
            // 50.
            Assert.Equal(new[] { a, b }, Nos(store.Search(new Rect(-1, -1, 8, 8))));
            Assert.Equal(b, store[b].No);

            var moved = store[a];
            // Moves a to 40..41, which takes it out of the low rectangle and into the 39..59 one
            // beside c after the reload.
            moved.UpdateFromPointArray(new[] { new Point(40, 40), new Point(41, 40), new Point(41, 41), new Point(40, 40) });
            Assert.True(store.Modify(moved));
            Assert.True(store.Delete(b));
            // more squares than a leaf holds: the tree gets inner nodes
            for (int i = 0; i < 8; i++)
                store.Add(Square(100 + i * 3, 100));
            store.Save(blob);

            var reloaded = new RTreeSpatialStorage();
            // The reload reads a copy of the saved bytes, so nothing held by the first store can
            // answer the searches.
            reloaded.Load(new MemorySimpleStorage("rt", blob.ToBytes()));
            // Empty, because a was moved away and b was deleted before the save.
            Assert.Empty(reloaded.Search(new Rect(-1, -1, 8, 8)));
            Assert.Equal(new[] { a, c }, Nos(reloaded.Search(new Rect(39, 39, 20, 20))));
            Assert.Null(reloaded[b]);

            var back = reloaded[c];
            back.UpdateFromPointArray(new[] { new Point(-30, -30), new Point(-29, -30), new Point(-29, -29), new Point(-30, -30) });
            Assert.True(reloaded.Modify(back));
            // x and y -31..-28 hold c at its new place, -30..-29.
            Assert.Equal(new[] { c }, Nos(reloaded.Search(new Rect(-31, -31, 3, 3))));

            // into the full leaf of the last squares, whose package was not read since the reload
            int d = reloaded.Add(Square(121, 101));
            Assert.True(d > c);
            // Nine are the eight loop squares at x 100..121 plus d at 121..122, all inside x
            // 99..129 and y 99..104.
            Assert.Equal(9, reloaded.Search(new Rect(99, 99, 30, 5)).Count);
        }

        [Fact]
        public void ReloadedInnerNodesKeepTheirCapacity()
        {
            var store = new RTreeSpatialStorage();
            var blob = new MemorySimpleStorage("rt");
            store.Load(blob);
            store.SetRTreeIndexParam(4, 8, 4096);
            var nos = new List<int>();
            for (int i = 0; i < 20; i++)
                nos.Add(store.Add(Square(i * 3, 0)));
            store.Save(blob);

            var reloaded = new RTreeSpatialStorage();
            reloaded.Load(new MemorySimpleStorage("rt", blob.ToBytes()));
            for (int i = 20; i < 60; i++)
                nos.Add(reloaded.Add(Square(i * 3, 0)));
            // All sixty squares lie in x 0..178, so a match shows the forty added after the reload
            // joined the reloaded tree.
            Assert.Equal(nos.ToArray(), Nos(reloaded.Search(new Rect(-1, -1, 200, 3))));
        }

        [Fact]
        public void RTreeStorageSplitsIntoBlocksAndKeepsEveryItem()
        {
            var store = new RTreeSpatialStorage();
            store.Load(new MemorySimpleStorage("rt"));
            store.SetRTreeIndexParam(4, 4, 4096);
            var nos = new List<int>();
            for (int i = 0; i < 50; i++)
                nos.Add(store.Add(Square(i % 10 * 3, i / 10 * 3)));

            int[] blocks = store.EnumBlocks();
            Assert.True(blocks.Length > 1);
            // The items of all blocks together must equal every added number, with none lost and
            // none listed twice.
            int[] inBlocks = blocks.SelectMany(bl => store.EnumItemsInBlock(bl)).OrderBy(n => n).ToArray();
            Assert.Equal(nos.ToArray(), inBlocks);
            Assert.Equal(nos.ToArray(), Nos(store.Search(new Rect(-1, -1, 40, 40))));

            // a cleared store hands out no geometry it had read before
            Assert.NotNull(store[nos[0]]);
            store.Clear();
            Assert.Null(store[nos[0]]);
        }
    }
}
