/*
 * Tests of kernel services that work in the background or keep history: object caches, the async
 * web download queue, imagery tile URL builders, undo/redo logs in memory and in database tables,
 * users, and named-object stores. Asynchronous facts wait on a ManualResetEvent or SpinWait with a
 * timeout, so a hang fails the fact instead of blocking the run. The nested Loader, FailingLoader,
 * Row and RowSet classes are fixtures: they count loads, throw on one key, or act as the data set
 * the logs revert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ralrarix.Database;
using Ralrarix.Database.Memory;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Imaging.Tile;
using Ralrarix.Kernel.Log;
using Ralrarix.Kernel.Memory;
using Ralrarix.Kernel.Security;
using Ralrarix.Kernel.Storage;
using Xunit;

namespace Ralrarix.Tests.Kernel
{
    /// <summary>
    /// 001 Kernel: caches, web download queue, imagery tile URLs, undo/redo logs, users.
    /// </summary>
    public class KernelServiceTests
    {
        /// <summary>
        /// Counts LoadObject calls so that ObjectCacheLoadsOnce can check that the second access
        /// reuses the cached value.
        /// </summary>
        private class Loader : IObjectLoader<string, string>
        {
            public int Loads;
            public string LoadObject(string key) { Loads++; return "v_" + key; }
            public void ReleaseObject(string key, string obj) { }
        }

        [Fact]
        public void ObjectCacheLoadsOnce()
        {
            var loader = new Loader();
            var cache = new ObjectCache<string, string>(loader);
            // Without the true flag, a key that has not been loaded yields null and the loader is
            // not called.
            Assert.Null(cache.AccessObject("k"));
            Assert.Equal("v_k", cache.AccessObject("k", true));
            Assert.Equal("v_k", cache.AccessObject("k", true));
            Assert.Equal(1, loader.Loads);
        }

        [Fact]
        public void WebQueueReadsFileUrls()
        {
            string file = Path.Combine(TestDirs.New("web"), "x.bin");
            File.WriteAllBytes(file, new byte[] { 7, 8 });
            string url = new Uri(file).AbsoluteUri;
            var got = new List<byte[]>();
            var done = new ManualResetEvent(false);
            // The callback adds to got under a lock and then signals done, because it may run on
            // another thread.
            AsyncWebStream.ReadDirect(url, (name, u, data) => { lock (got) { got.Add(data); } done.Set(); });
            Assert.True(done.WaitOne(20000));
            Assert.Equal(new byte[] { 7, 8 }, got[0]);

            // Reset so that the wait below waits for the batch task, not for the earlier signal.
            done.Reset();
            AsyncWebStream.AddTaskBatch(new List<AsyncWebStreamTask>
            {
                new AsyncWebStreamTask("t1", url, (name, u, data) => { lock (got) { got.Add(data); } done.Set(); }, 1, null)
            }, "test");
            Assert.True(done.WaitOne(20000));
            // 2 because got still holds the result of the ReadDirect call.
            Assert.Equal(2, got.Count);
        }

        private class FailingLoader : IObjectLoader<string, string>
        {
            /// <summary>
            /// Throws for the key "bad" to test how the async cache copes with a failing load.
            /// </summary>
            public string LoadObject(string key) { if (key == "bad") throw new IOException(key); return "v_" + key; }
            public void ReleaseObject(string key, string obj) { }
        }

        [Fact]
        public void AsyncCacheLoadsAfterFailedLoad()
        {
            using (var cache = new AsyncObjectCache<string, string>(new FailingLoader()))
            {
                // SpinUntil retries AddTask until it returns true, for up to five seconds.
                Assert.True(SpinWait.SpinUntil(() => cache.AddTask("bad", 2), 5000));
                Assert.True(SpinWait.SpinUntil(() => cache.AddTask("good", 1), 5000));
                // good is loaded even though the bad load queued before it threw.
                Assert.True(SpinWait.SpinUntil(() => cache.Contains("good"), 10000));
            }
        }

        [Fact]
        public void WebQueueGoesOnAfterMalformedUrl()
        {
            string file = Path.Combine(TestDirs.New("webbad"), "y.bin");
            File.WriteAllBytes(file, new byte[] { 9 });
            var done = new ManualResetEvent(false);
            // The first task's address is not a URL at all; the second task's callback still
            // firing shows that the queue moves on past the bad one.
            AsyncWebStream.AddTaskBatch(new List<AsyncWebStreamTask>
            {
                new AsyncWebStreamTask("bad", "no url", (name, u, data) => { }, 2, null),
                new AsyncWebStreamTask("good", new Uri(file).AbsoluteUri, (name, u, data) => done.Set(), 1, null)
            }, "test");
            Assert.True(done.WaitOne(20000));
        }

        [Fact]
        public void ImageryTileUrls()
        {
            var own = (ImageTileReaderRoot)ImageTileService.GetImageTileReader(ImageTileType.Ralrarix, "http://srv/", "img");
            // The URL holds indices other than the raw 5 and 2, so ToImageUrl converts them; the
            // exact values pin down that mapping.
            Assert.Equal("http://srv/ReadBlock?imageName=img&level=3&xIndex=8498272&zIndex=5849849", own.ToImageUrl(3, 5, 2));
            var tdt = (ImageTileReaderRoot)ImageTileService.GetImageTileReaderFromProvider(ImageService.TianDiTuImage);
            string url = tdt.ToImageUrl(5, 10, 20);
            // For the TianDiTu provider, level 5 becomes TILEMATRIX 15, x goes to TILECOL and z
            // goes to TILEROW.
            Assert.Contains("TILEMATRIX=15&TILEROW=20&TILECOL=10", url);
        }

        [Fact]
        public void WmsTileUrlStartsQuery()
        {
            var wms = (ImageTileReaderRoot)ImageTileService.GetImageTileReader(ImageTileType.Wms, "http://srv/wms", "roads");
            // The WMS URL starts its query with LAYERS after a ? added to a base URL that has no
            // query.
            Assert.Contains("?LAYERS=roads&", wms.ToImageUrl(3, 5, 2));
        }

        private class Row : ImmutableNoObject, ICloneableNoObject
        {
            public string Value;
            /// <summary>
            /// The clone copies both No and Value, so a logged row is independent of later edits.
            /// </summary>
            public object CreateFromClone() { return new Row { No = No, Value = Value }; }
        }

        /// <summary>
        /// Undoing an add removes the row by No; undoing a delete or modify puts the logged row
        /// back.
        /// </summary>
        private class RowSet : IRevertibleDataSet<Row>
        {
            public Dictionary<int, Row> Rows = new Dictionary<int, Row>();
            public Row GetData(int no) { return Rows.ContainsKey(no) ? Rows[no] : null; }
            public void UndoAdd(Row row) { Rows.Remove(row.No); }
            public void UndoDelete(Row row) { Rows[row.No] = row; }
            public void UndoModify(Row row) { Rows[row.No] = row; }
        }

        [Fact]
        public void UndoRedoByCheckMarks()
        {
            var set = new RowSet();
            var log = new MemoryLogManager();
            foreach (int no in new[] { 1, 2 })
            {
                set.Rows[no] = new Row { No = no, Value = "v" + no };
                log.PushItem(new LogItem<Row>(set, LogItemType.Add, set.Rows[no]));
            }
            // PushCheckMark is expected to return a positive mark id.
            Assert.True(log.PushCheckMark("m1", "") > 0);
            set.Rows[3] = new Row { No = 3, Value = "v3" };
            log.PushItem(new LogItem<Row>(set, LogItemType.Add, set.Rows[3]));
            Assert.True(log.PushCheckMark("m2", "") > 0);

            // Rollback(1) goes back one mark, to m1, removing row 3; Rollback(-1) then redoes it.
            Assert.True(log.Rollback(1));
            Assert.False(set.Rows.ContainsKey(3));
            Assert.True(log.Rollback(-1));
            Assert.True(set.Rows.ContainsKey(3));
        }

        [Fact]
        public void CheckMarkAfterOneItemAndRollbackToBase()
        {
            var set = new RowSet();
            var log = new MemoryLogManager();
            set.Rows[1] = new Row { No = 1, Value = "a" };
            log.PushItem(new LogItem<Row>(set, LogItemType.Add, set.Rows[1]));
            Assert.True(log.PushCheckMark("one", "") > 0);
            // With a single mark, Rollback(1) returns to the base state before it, removing row 1.
            Assert.True(log.Rollback(1));
            Assert.False(set.Rows.ContainsKey(1));
        }

        [Fact]
        public void CheckMarkAfterUndoKeepsEarlierMarks()
        {
            var set = new RowSet();
            var log = new MemoryLogManager();
            foreach (int no in new[] { 1, 2 })
            {
                set.Rows[no] = new Row { No = no, Value = "v" + no };
                log.PushItem(new LogItem<Row>(set, LogItemType.Add, set.Rows[no]));
                log.PushCheckMark("m" + no, "");
            }
            // Rows 1 and 2 each have a mark. This undoes row 2, the new mark follows, and the next
            // Rollback(1) still reaches back past m1 to remove row 1.
            Assert.True(log.Rollback(1));
            log.PushCheckMark("again", "");
            Assert.True(log.Rollback(1));
            Assert.False(set.Rows.ContainsKey(1));
        }

        [Fact]
        public void TableLogSnapshotUndoesFirstItem()
        {
            var db = new MemoryDatabaseService();
            Assert.True(db.CreateTable("P", "ID int IDENTITY (1,1) PRIMARY KEY, log_deltag int", null));
            // Log tables for P are keyed on its ID column.
            TableLogSchema.CreateLogTables(db, "P", "ID");
            var log = new TableLogManager(db, "P", "ID");
            // The mark is taken before any row exists, so the snapshot at it shows row 1 flagged
            // as deleted.
            int mark = log.PushCheckMark("empty", "");
            var row = new DataRowEdit(new List<string> { "ID", "log_deltag" });
            row["ID"] = 1;
            row["log_deltag"] = 0;
            Assert.True(db.AddRow("P", row));
            log.PushAddItem(1);
            Assert.True(TableLogDeleteFieldConst.IsDeletedRow(log.QuerySnapshot(mark).Rows[0]));
        }

        [Fact]
        public void CopiedUserKeepsGroupsApart()
        {
            var user = new User { Name = "u", Password = "p" };
            Assert.True(user.AddUserGroup("g1"));
            // The copy gets its own group list: adding g2 to it leaves user with one group.
            var copy = new User(user);
            Assert.Equal(new List<string> { "g1" }, copy.EnumGroupNames());
            copy.AddUserGroup("g2");
            Assert.Single(user.EnumGroupNames());
        }

        [Fact]
        public void NamedObjectStoreReloads()
        {
            var storage = new MemorySimpleStorage("objs");
            var db = new SimpleStoragePersistObjectDb<Named>();
            Assert.True(db.Open(storage));
            int changes = 0;
            db.ItemsChanged += delegate { changes++; };
            db.AddObject(new Named { Name = "x", Size = 3 });
            db.AddObject(new Named { Name = "y", Size = 4 });
            db.RemoveObject("y");
            // Two adds and one remove raise ItemsChanged once each.
            Assert.Equal(3, changes);
            var again = new SimpleStoragePersistObjectDb<Named>();
            again.Open(storage);
            // A second database opened on the same storage loads what was persisted; only x is
            // left after y was removed.
            again.Load(true);
            Assert.Equal(1, again.Count);
            Assert.Equal(3, again["x"].Size);
        }

        [Fact]
        public void RuntimeBuiltDataObjects()
        {
            var rows = new List<IDictionary<string, object>>
            {
                new Hashtable<string, object> { { "Name", "x" }, { "Age", 3 } },
            };
            // Each dictionary becomes an object whose properties are named by its keys, readable
            // and writable through the helper's Get and Set methods.
            List<object> source = DataSourceHelper.ToListDataSource(rows);
            Assert.Equal(3, DataSourceHelper.GetPropertyValue(source[0], "Age"));
            DataSourceHelper.SetPropertyValue(source[0], "Name", "y");
            Assert.Equal("y", DataSourceHelper.GetPropertyStringValue(source[0], "Name"));
        }
    }

    /// <summary>
    /// Objects are found by Name in SimpleStoragePersistObjectDb, as again["x"] shows.
    /// </summary>
    public class Named : INameObject
    {
        public string Name { get; set; }
        public int Size;
    }
}
