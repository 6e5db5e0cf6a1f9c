/*
 * Stores, overwrites, lists and removes named byte arrays with TableSimpleStorage over a table
 * with name, size and data columns. NewStorage recreates that table with raw SQL and a bytea
 * column before building the storage on it. Each test therefore starts empty and drops the table
 * when done.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using Ralrarix.Database;
using Ralrarix.Kernel.Storage;
using Xunit;

namespace Ralrarix.Tests.Database
{
    /// <summary>
    /// 005 job 3: TableSimpleStorage — named blobs in a table. The table is made beforehand: the
    /// constructor's own CREATE TABLE uses varbinary(max), which only SQL Server knows.
    /// </summary>
    [Collection(DatabaseCollection.Name)]
    public class TableSimpleStorageTests
    {
        private const string T = "t9_blobs";

        private static TableSimpleStorage NewStorage(OdbcConnection conn)
        {
            TestDb.Exec(conn, "DROP TABLE IF EXISTS " + T);
            TestDb.Exec(conn, "CREATE TABLE " + T + " (name varchar(255) PRIMARY KEY, size int, data bytea)");
            return new TableSimpleStorage(new OdbcDbSystem(conn), T, false);
        }

        [Fact]
        public void WriteReadListRemove()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                TableSimpleStorage storage = NewStorage(conn);
                // 70000 bytes is more than 64 KiB. The values repeat i * 7 wrapped to a byte, so a
                // truncated or shifted read would not compare equal.
                byte[] big = new byte[70000];
                for (int i = 0; i < big.Length; i++)
                {
                    big[i] = (byte)(i * 7);
                }
                Assert.True(storage.WriteData("a", new byte[] { 1, 2, 3 }));
                Assert.True(storage.WriteData("big", big));
                // Writing "a" again replaces its three-byte entry, so the read below must return
                // the four new bytes.
                Assert.True(storage.WriteData("a", new byte[] { 9, 8, 7, 6 }));

                Assert.Equal(new byte[] { 9, 8, 7, 6 }, storage.ReadData("a"));
                Assert.Equal(big, storage.ReadData("big"));
                List<string> names = storage.EnumDatas();
                names.Sort();
                Assert.Equal(new List<string> { "a", "big" }, names);

                Assert.True(storage.Remove("a"));
                Assert.Null(storage.ReadData("a"));
                Assert.Equal(new List<string> { "big" }, storage.EnumDatas());
                TestDb.Exec(conn, "DROP TABLE " + T);
            }
        }

        [Fact]
        public void EntryNamesAreFreeTextIncludingTheColumnName()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                TableSimpleStorage storage = NewStorage(conn);
                // An entry named like the key column is stored and read back like any other entry.
                Assert.True(storage.WriteData("name", new byte[] { 1 }));
                Assert.True(storage.WriteData("b", new byte[] { 2, 2 }));
                Assert.Equal(new byte[] { 2, 2 }, storage.ReadData("b"));
                Assert.Equal(new byte[] { 1 }, storage.ReadData("name"));
                // Null data is refused and leaves no entry, so the read that follows gives null.
                Assert.False(storage.WriteData("c", null));
                Assert.Null(storage.ReadData("c"));
                TestDb.Exec(conn, "DROP TABLE " + T);
            }
        }
    }
}
