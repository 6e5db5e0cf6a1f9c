/*
 * Checks DbIntKeyTableService against a live ODBC database. Each test builds a fresh three-row
 * table through NewService, runs the service's select, insert, modify and remove calls on integer
 * keys, and drops the table at the end. Both tests use the same table name T, so they rely on the
 * DatabaseCollection to keep them from running at the same time.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using Ralrarix.Database;
using Xunit;

namespace Ralrarix.Tests.Database
{
    /// <summary>
    /// 005 job 2: DbIntKeyTableService — max, keys, rows, insert, modify, remove on an int-keyed table.
    /// </summary>
    [Collection(DatabaseCollection.Name)]
    public class DbIntKeyTableServiceTests
    {
        private const string T = "t9_intkey";

        /// <summary>
        /// Drops any leftover T before creating it, so a table left behind by a failed earlier run
        /// cannot make CreateTable fail. The rows are seeded with ids 1 to 3 and ages 30, 40 and
        /// 50.
        /// </summary>
        private static DbIntKeyTableService NewService(OdbcConnection conn)
        {
            DbIntKeyTableService service = new DbIntKeyTableService(new OdbcDbSystem(conn));
            service.DropTable(T);
            Assert.True(service.CreateTable(T, "id int PRIMARY KEY, name varchar(50), age int", null));
            Assert.True(service.AddRows(T, new List<DataRowEdit>
            {
                TestDb.Row("id", 1, "name", "ann", "age", 30),
                TestDb.Row("id", 2, "name", "bob", "age", 40),
                TestDb.Row("id", 3, "name", "bea", "age", 50),
            }));
            return service;
        }

        [Fact]
        public void SelectInsertModifyRemove()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                DbIntKeyTableService service = NewService(conn);
                Assert.True(service.AddRow(T, TestDb.Row("id", 4, "name", "cid", "age", 60)));
                Assert.Equal(4, service.SelectMaxInt(T, "id"));

                // Ages above 35 are 40, 50 and 60, which gives ids 2, 3 and 4. The list is sorted
                // before comparing because the query sets no order.
                List<int> keys = service.SelectKeys(T, "id", "age", ValueFieldCompareType.Greater, 35);
                keys.Sort();
                Assert.Equal(new List<int> { 2, 3, 4 }, keys);
                // BeginLike with "b" matches bob and bea but not ann.
                keys = service.SelectKeys(T, "id", "name", StringFieldCompareType.BeginLike, "b");
                keys.Sort();
                Assert.Equal(new List<int> { 2, 3 }, keys);
                Assert.Equal(new List<int> { 1 }, service.SelectStringKeys(T, "id", "name", StringFieldCompareType.Equal, "ann"));

                List<DataRowEdit> rows = service.SelectRows(T, "id", new List<int> { 1, 3 });
                Assert.Equal(2, rows.Count);
                Assert.Contains(rows, r => (string)r["name"] == "bea");

                // Only ids 1 and 2 get age 99, while id 3 keeps 50, so the Equal 99 query yields
                // exactly 1 and 2.
                Assert.True(service.ModifyRows(T, "id", new List<int> { 1, 2 }, TestDb.Row("age", 99)));
                Assert.Equal(new List<int> { 1, 2 }, Sorted(service.SelectIntKeys(T, "id", "age", ValueFieldCompareType.Equal, 99)));

                // Removing 2 and 4 leaves ids 1 and 3, so two rows remain and the maximum drops
                // from 4 to 3.
                Assert.True(service.RemoveRows(T, "id", new List<int> { 2, 4 }));
                Assert.Equal(2, service.SelectAllRows(T).Count);
                Assert.Equal(3, service.SelectMaxInt(T, "id"));
                service.DropTable(T);
            }
        }

        [Fact]
        public void EmptyKeyListsAndEmptyTable()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                DbIntKeyTableService service = NewService(conn);
                // Empty key lists do nothing: SelectRows gives an empty list, and RemoveRows
                // reports success while all three rows stay.
                Assert.Empty(service.SelectRows(T, "id", new List<int>()));
                Assert.True(service.RemoveRows(T, "id", new List<int>()));
                Assert.Equal(3, service.SelectAllRows(T).Count);
                Assert.Empty(service.SelectKeys(T, "id", "age", ValueFieldCompareType.Less, 0));
                // max of an empty table is NULL: reported as 0
                Assert.True(service.RemoveRows(T, "id", new List<int> { 1, 2, 3 }));
                Assert.Equal(0, service.SelectMaxInt(T, "id"));
                service.DropTable(T);
            }
        }

        /// <summary>
        /// Sorts the list in place and returns the same instance, so the caller's list is changed
        /// as well.
        /// </summary>
        private static List<int> Sorted(List<int> keys)
        {
            keys.Sort();
            return keys;
        }
    }
}
