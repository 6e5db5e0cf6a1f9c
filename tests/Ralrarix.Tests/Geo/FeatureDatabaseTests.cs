/*
 * Exercises the in-memory feature database: storages with or without a log, adding, modifying,
 * deleting and searching point and polygon features, and saving and reloading through a persist
 * object. A feature's number is its GEONO attribute in queries. In a logged storage a delete hides
 * the feature from lookups, while a check mark keeps a snapshot of the state at that moment. A
 * deleted feature cannot be modified.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Ralrarix.Database;
using Ralrarix.Database.Memory;
using Ralrarix.GeoData;
using Ralrarix.GeoData.Log;
using Xunit;

namespace Ralrarix.Tests.Geo
{
    /// <summary>
    /// 002 jobs 1 and 3: memory feature database (with and without logs, save/load) and feature
    /// logs (logical delete, check marks, snapshots).
    /// </summary>
    public class FeatureDatabaseTests
    {
        private static Feature PointFeature(double x, double y)
        {
            return new Feature(Geometry.CreateFromPoint(new Point(x, y)));
        }

        [Fact]
        public void MemoryFeatureDatabaseStoresSearchesAndReloads()
        {
            var db = new MemoryFeatureDatabase("db");
            // The third argument asks for a log: roads gets one and is handed out as a
            // LogFeatureStorage, wells does not, and creating roads a second time fails.
            Assert.True(db.CreateFeatureStorage("roads", "NAME text", true));
            Assert.True(db.CreateFeatureStorage("wells", "NAME text", false));
            Assert.False(db.CreateFeatureStorage("roads", "NAME text", true));
            Assert.True(db.IsFeatureStorageExists("wells"));
            // A null attribute binding is accepted, and the storage still takes features and
            // numbers them above zero.
            Assert.True(db.CreateFeatureStorage("pipes", (IFeatureAttrTableBinding)null, false));
            Assert.True(db.GetFeatureStorage("pipes").Add(PointFeature(1, 1)) > 0);

            IFeatureStorage roads = db.GetFeatureStorage("roads");
            Assert.IsType<LogFeatureStorage>(roads);
            int r1 = roads.Add(PointFeature(1, 2));
            int r2 = roads.Add(PointFeature(50, 60));
            Assert.True(r1 > 0 && r2 > r1);

            var moved = PointFeature(5, 6);
            // Modify finds its target by the feature's No, so setting r1 replaces the first point
            // with (5,6).
            moved.No = r1;
            Assert.True(roads.Modify(moved));
            Assert.Equal(new Point(5, 6), roads[r1].Geometry.Position);

            var found = roads.SearchRect(new Rect(0, 0, 10, 10), null);
            Assert.Equal(new[] { r1 }, found.Select(f => f.No).ToArray());
            // Only the second point (50,60) lies in the rect from (40,40), 20 wide and 30 high; an
            // empty filter string means no attribute condition.
            var east = new[] { SpatialCondition.CreateFromRect(new Rect(40, 40, 20, 30)) };
            Assert.Equal(new[] { r2 }, roads.Search("", east, null).Select(f => f.No).ToArray());
            Assert.Equal(new[] { r1 }, roads.Search("GEONO = " + r1, null, null).Select(f => f.No).ToArray());
            Assert.Single(roads.SearchDataSet("", east, new[] { "GEONO" }).Rows);

            Assert.True(roads.Delete(r2));
            Assert.Equal(new[] { r1 }, roads.Search("", null, null).Select(f => f.No).ToArray());

            IFeatureStorage wells = db.GetFeatureStorage("wells");
            int w1 = wells.Add(PointFeature(3, 4));
            Assert.True(w1 > 0);
            Assert.Equal(new Point(3, 4), wells[w1].Geometry.Position);
            Assert.True(wells.Delete(w1));
            // In the storage without a log the deleted point is gone from searches as well.
            Assert.Empty(wells.Search("", null, null));
            // a polygon is stored as "POLYGON ( (...) )" and read back whole
            Point[] ring = { new Point(1, 1), new Point(4, 1), new Point(4, 3), new Point(1, 1) };
            int p1 = wells.Add(new Feature(Geometry.CreateFromPointArray(GeoType.Polygon, ring)));
            Assert.Equal(ring, wells[p1].Geometry.Points);
            Assert.True(wells.Delete(p1));
            wells.Add(PointFeature(7, 8));

            // The reloaded database keeps both storages, with r2 still deleted, r1 at its moved
            // position and wells holding only (7,8).
            MemoryDatabase_Persist persist = db.SaveToPerist(false);
            var db2 = new MemoryFeatureDatabase("db");
            Assert.True(db2.LoadFromPersist(persist));
            Assert.True(db2.IsFeatureStorageExists("roads"));
            IFeatureStorage roads2 = db2.GetFeatureStorage("roads");
            Assert.Equal(new[] { r1 }, roads2.Search("", null, null).Select(f => f.No).ToArray());
            Assert.Equal(new Point(5, 6), roads2[r1].Geometry.Position);
            Assert.Equal(new Point(7, 8), db2.GetFeatureStorage("wells").Search("", null, null).Single().Geometry.Position);

            Assert.True(db2.DropFeatureStorage("wells"));
            Assert.False(db2.IsFeatureStorageExists("wells"));
        }

        [Fact]
        public void FeatureLogDeletesLogicallyAndQueriesSnapshots()
        {
            var db = new MemoryFeatureDatabase("db");
            db.CreateFeatureStorage("parcels", "", true);
            var parcels = (LogFeatureStorage)db.GetFeatureStorage("parcels");

            int a = parcels.Add(PointFeature(1, 1));
            int b = parcels.Add(PointFeature(2, 2));
            int mark = parcels.PushCheckMark("m1", "two points");
            Assert.True(mark > 0);

            var movedA = PointFeature(9, 9);
            movedA.No = a;
            parcels.Modify(movedA);
            parcels.Delete(b);
            int c = parcels.Add(PointFeature(3, 3));

            Assert.Null(parcels[b]);
            // The rect from (1.5,1.5), 1 wide and high, covers b at (2,2), which the delete hides;
            // a, moved to (9,9), and c at (3,3) lie outside it.
            Assert.Empty(parcels.SearchRect(new Rect(1.5, 1.5, 1, 1), null));
            // The data set lists only the two live features, a and c.
            Assert.Equal(2, parcels.SearchDataSet("", null, new[] { "GEONO" }).Rows.Count);
            Assert.Equal(new[] { a, c }, parcels.Search("", null, null).Select(f => f.No).OrderBy(n => n).ToArray());

            Assert.Contains(parcels.EnumCheckMarks(), m => m.Name == "m1");

            // The snapshot at the mark shows the state after the two adds: b still present and a
            // at its old place, while c, added later, is absent.
            List<Feature> snapshot = parcels.QuerySnapshotObjects(mark, "");
            Assert.Equal(new[] { a, b }, snapshot.Select(f => f.No).OrderBy(n => n).ToArray());
            Assert.Equal(new Point(1, 1), snapshot.Single(f => f.No == a).Geometry.Position);

            // a wrapper over a storage that keeps its own log hands the delete on to it
            Assert.True(new LogFeatureStorage(parcels, db).Delete(c));
            Assert.Null(parcels[c]);
        }

        [Fact]
        public void FeatureKeepsDecimalsUnderCommaCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // German culture writes decimals with a comma, and 1.5 and 2.25 must still read back
            // exactly.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var db = new MemoryFeatureDatabase("db");
                db.CreateFeatureStorage("wells", "", false);
                IFeatureStorage wells = db.GetFeatureStorage("wells");
                int w = wells.Add(PointFeature(1.5, 2.25));
                Assert.Equal(new Point(1.5, 2.25), wells[w].Geometry.Position);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void DeletedFeatureCannotBeModified()
        {
            var db = new MemoryFeatureDatabase("db");
            db.CreateFeatureStorage("t", "", true);
            IFeatureStorage t = db.GetFeatureStorage("t");
            int a = t.Add(PointFeature(1, 1));
            t.Delete(a);

            var moved = PointFeature(4, 4);
            moved.No = a;
            // Modify returns false when the number belongs to a deleted feature.
            Assert.False(t.Modify(moved));
        }
    }
}
