/*
 * Exercises the in-memory database service, CSV and SQL text helpers, persistence of a memory
 * table, geometry and feature sets by driving each through a create, change and read-back cycle.
 * Rows are built with the Row helper, which fills only KIND and leaves the identity key to the
 * table. Geometry and feature data go through binary or blob-store round trips. The last test
 * links a feature set to a database table and checks which attribute rows Commit writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using Ralrarix.Database;
using Ralrarix.Database.Memory;
using Ralrarix.GeoData;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using Xunit;

namespace Ralrarix.Tests.Kernel
{
    /// <summary>
    /// 001 Database and GeoData: in-memory tables, CSV, SQL text, persisting a memory table, geometry, feature sets.
    /// </summary>
    public class DatabaseAndGeoDataTests
    {
        /// <summary>
        /// Builds a single-field edit row, so every insert leaves ID to the IDENTITY (1,1) column
        /// and the rows get keys 1, 2, 3 in insertion order.
        /// </summary>
        private static DataRowEdit Row(string kind)
        {
            var row = new DataRowEdit(new List<string> { "KIND" });
            row["KIND"] = kind;
            return row;
        }

        [Fact]
        public void MemoryDatabaseTables()
        {
            var db = new MemoryDatabaseService();
            Assert.True(db.CreateTable("T", "ID int IDENTITY (1,1) PRIMARY KEY, KIND text", null));
            Assert.True(db.IsTableExists("T"));
            Assert.True(db.AddRows("T", new List<DataRowEdit> { Row("a"), Row("b"), Row("c") }));
            // Three inserts starting at seed 1 with step 1 give a maximum ID of 3.
            Assert.Equal(3, db.SelectMaxInt("T", "ID"));
            Assert.True(db.ModifyRow("T", SqlStringHelper.WhereFieldEqualInt("ID", 2), Row("bb")));
            Assert.True(db.RemoveRow("T", SqlStringHelper.WhereFieldEqualInt("ID", 1)));
            // ID 1 was removed, so asking for IDs 1, 2 and 3 finds only rows 2 and 3.
            MemoryDataTable all = db.Query("T", "select * from T where ID in (1,2,3)");
            Assert.Equal(2, all.Rows.Count);
            Assert.Equal("bb", db.Query("T", "select * from T where ID = 2").Rows[0]["KIND"]);
            Assert.Single(db.Query("T", "select * from T where KIND in ('c')").Rows);
            // SelectRows takes the key values as a list, not as SQL text, and returns one row per
            // matching key.
            Assert.Equal(2, db.SelectRows("T", "ID", new List<int> { 2, 3 }).Count);
        }

        [Fact]
        public void MemoryQueryWhereMatchingNothingGivesNoRows()
        {
            var db = new MemoryDatabaseService();
            db.CreateTable("T", "ID int IDENTITY (1,1) PRIMARY KEY, KIND text", null);
            db.AddRows("T", new List<DataRowEdit> { Row("a"), Row("b") });
            Assert.Empty(db.Query("T", "select * from T where KIND = 'z'").Rows);
            // FieldListAll and WhereTrue together select every row, so both inserted rows come
            // back.
            Assert.Equal(2, db.Query("T", SqlStringHelper.Select("T", SqlStringHelper.FieldListAll, SqlStringHelper.WhereTrue)).Rows.Count);
        }

        [Fact]
        public void TransactionRunsEveryCommandKind()
        {
            var db = new MemoryDatabaseService();
            db.CreateTable("T", "ID int IDENTITY (1,1) PRIMARY KEY, KIND text", null);
            db.AddRows("T", new List<DataRowEdit> { Row("a"), Row("b") });
            // The batch adds "c" as ID 3, renames ID 2 to "b2" and removes ID 1, so "b2" and "c"
            // are left.
            Assert.True(db.ExecuteTransaction(new[]
            {
                TableUpdateCommand.NewAddCommand("T", Row("c")),
                TableUpdateCommand.NewModifyCommand("T", SqlStringHelper.WhereFieldEqualInt("ID", 2), Row("b2")),
                TableUpdateCommand.NewRemoveCommand("T", SqlStringHelper.WhereFieldEqualInt("ID", 1)),
            }));
            List<object> names = db.Query("T", "select * from T where ID in (1,2,3)").EnumValues("KIND");
            Assert.Equal(new List<object> { "b2", "c" }, names);
        }

        [Fact]
        public void CsvReadAndWrite()
        {
            var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("NAME,AGE\nbob,3\nann,5\n")));
            // Passing true takes field names from the first line, and the cell values stay
            // strings, so AGE reads back as "5".
            MemoryDataTable table = CsvHelper.ReadTable(reader, true);
            Assert.Equal(new List<string> { "NAME", "AGE" }, table.EnumFieldNames());
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("5", table.FindRow("NAME", "ann")["AGE"]);
            Stream written = CsvHelper.TableToStream(table);
            // The written stream is decoded with code page 936, so this assertion also depends on
            // the writer's encoding.
            string text = Encoding.GetEncoding(936).GetString(StorageHelper.StreamToBytes(written));
            Assert.Contains("bob", text);
            // With no header, both lines become rows, and the last line counts even without a
            // trailing newline.
            Assert.Equal(2, CsvHelper.ReadTable(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("1,2\n3,4"))), false).Rows.Count);
        }

        [Fact]
        public void SqlText()
        {
            // Pins the exact spacing and parentheses that Select and WhereFieldEqualInt emit, so
            // any change to that spacing fails here.
            Assert.Equal(" select  *  from  T  where  ( ID  = 3) ", SqlStringHelper.Select("T", " * ", SqlStringHelper.WhereFieldEqualInt("ID", 3)));
        }

        [Fact]
        public void MemoryTablePersistRoundTrip()
        {
            var schemas = new List<FieldSchema> { new FieldSchema { Name = "ID", DbType = "int" }, new FieldSchema { Name = "NAME", DbType = "text" } };
            IntKeyMemoryTable table = IntKeyMemoryTable.Create("T", "ID", schemas);
            // The same edit row is added twice with a new NAME in between. The check on row 1
            // shows that the first stored row keeps "中文".
            DataRowEdit row = table.NewRow();
            row["NAME"] = "中文";
            table.AddRow(row);
            row["NAME"] = "b";
            table.AddRow(row);
            // Both backup formats made by CreateBackupTable, with json true and false, must
            // survive an XML round trip unchanged.
            foreach (bool json in new[] { true, false })
            {
                string xml = XmlSerializeHelper.ToString(new MemoryDatabase_Persist { Tables = new[] { MemoryTablePersistHelper.CreateBackupTable(table, json) } });
                IntKeyMemoryTable back = MemoryTablePersistHelper.CreateTable(XmlSerializeHelper.FromString<MemoryDatabase_Persist>(xml).Tables[0]);
                Assert.Equal(2, back.EnumRows().Count);
                Assert.Equal("中文", back.GetRow(1)["NAME"]);
            }
        }

        [Fact]
        public void GeometryBinaryRoundTrip()
        {
            Geometry line = Geometry.CreateFromPointArray(GeoType.LineString, new[] { new Point(0, 0), new Point(3, 4) });
            // The bounds of (0,0) and (3,4) give a rect at 0,0 with width 3 and height 4.
            Assert.Equal(new Rect(0, 0, 3, 4), line.Bounds);
            Assert.Equal(4, line.Points3[1].Z);
            var ms = new MemoryStream();
            var writer = new GeoBinaryWriter(ms);
            line.Save(writer);
            // Flushes before the memory stream's bytes are copied, so everything the geometry
            // wrote is in the reload buffer.
            writer.Flush();
            var back = new Geometry();
            back.Load(new GeoBinaryReader(new MemoryStream(ms.ToArray())));
            Assert.Equal(GeoType.LineString, back.GeoType);
            Assert.Equal(new Rect(0, 0, 3, 4), back.Bounds);
            // This matrix adds 10 to x and 20 to y, which moves the bounds origin from (0,0) to
            // (10,20) and leaves the size at 3 by 4.
            back.Transform(Matrix2.Create(1, 0, 10, 0, 1, 20));
            Assert.Equal(new Rect(10, 20, 3, 4), back.Bounds);
        }

        [Fact]
        public void CollectionBoundsCoverEveryMember()
        {
            Geometry all = Geometry.CreateFromGeometryArray(new[]
            {
                Geometry.CreateFromPoint(new Point(0, 0)),
                Geometry.CreateFromPoint(new Point(5, 6)),
            });
            // The collection's 3-D bounds take Max.X from the member at (5,6), and the clone must
            // keep it.
            Assert.Equal(5, all.Bounds3.Max.X);
            Assert.Equal(5, Geometry.CreateFromClone(all).Bounds3.Max.X);
        }

        [Fact]
        public void FeatureSetOverMemoryStorage()
        {
            FeatureSet set = FeatureSet.Create("s");
            // Add returns feature numbers counting up from 1 in insertion order.
            Assert.Equal(1, set.Add(new Feature(Geometry.CreateFromPoint(new Point(1, 2)))));
            Assert.Equal(2, set.Add(new Feature(Geometry.CreateFromPoint(new Point(8, 8)))));
            Assert.Equal(3, set.Add(new Feature(Geometry.CreateFromPoint(new Point(3, 3)))));
            // The query rect spans 0 to 5, so it takes (1,2) and (3,3) but not (8,8).
            List<Feature> found = set.SearchRect(new Rect(0, 0, 5, 5));
            Assert.Equal(new List<int> { 1, 3 }, found.ConvertAll(f => f.No));
            Assert.True(set.Delete(2));

            // Saves only the geometry storage into a named memory blob store. A fresh set with the
            // same name then loads it, and the deleted feature 2 must not come back.
            var store = new MemorySimpleStorage("m");
            ((ISimpleStoragePersist)set.GeomeryStorage).Save(store);
            FeatureSet loaded = FeatureSet.Create("s");
            loaded.Load(store);
            Assert.Null(loaded[2]);
            Assert.Equal(new Point(3, 3), loaded[3].Geometry.Points[0]);
        }

        [Fact]
        public void FeatureDeletedBeforeCommitWritesNoAttributeRow()
        {
            var db = new MemoryDatabaseService();
            db.CreateTable("s", "GEONO int IDENTITY (1,1) PRIMARY KEY, KIND text", null);
            // Links the set to table "s", whose GEONO identity key takes the place of ID.
            FeatureSet set = FeatureSet.Create("s", null, db);
            int no = set.Add(new Feature(Geometry.CreateFromPoint(new Point(1, 2))) { Attrs = Row("a") });
            set.Add(new Feature(Geometry.CreateFromPoint(new Point(3, 4))) { Attrs = Row("b") });
            // The first feature is deleted before Commit, so only "b" may reach the table.
            Assert.True(set.Delete(no));
            set.Commit();
            Assert.Equal("b", Assert.Single(db.SelectAllRows("s"))["KIND"]);
        }
    }
}
