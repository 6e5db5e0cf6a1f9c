/*
 * Runs DbDatabase against a live ODBC connection from TestDb. Each test drops and recreates table
 * T, then drops its tables at the end. TestDb.Row builds rows from name/value pairs, and
 * SqlStringHelper builds the filters. Ids reads the id column back in sorted order, so a test can
 * compare which rows exist as a plain list. Every test uses the same table name, and the shared
 * collection keeps the tests from running at the same time.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using Ralrarix.Database;
using Xunit;

namespace Ralrarix.Tests.Database
{
    /// <summary>
    /// 005 job 1: DbDatabase over OdbcDbSystem — create table, add, modify, remove, query, transactions.
    /// </summary>
    [Collection(DatabaseCollection.Name)]
    public class DbDatabaseTests
    {
        /// <summary>
        /// Tests use this table and T + "_copy".
        /// </summary>
        private const string T = "t9_db_rows";

        /// <summary>
        /// Selects every row with an always-true filter, sorted by id, and casts each id to string.
        /// Query values come back as text, so the asserts compare "1" and "4" rather than numbers.
        /// </summary>
        private static List<string> Ids(DbDatabase db, string table)
        {
            string sql = SqlStringHelper.OrderBy(SqlStringHelper.Select(table, SqlStringHelper.FieldListAll, SqlStringHelper.WhereTrue), "id", true);
            List<string> ids = new List<string>();
            foreach (DataRowEdit row in db.Query(table, sql).Rows)
            {
                ids.Add((string)row["id"]);
            }
            return ids;
        }

        /// <summary>
        /// Drops any leftover T first, so CreateTable does not run into an existing table from an
        /// earlier run.
        /// </summary>
        private static DbDatabase NewTable(OdbcConnection conn)
        {
            DbDatabase db = new DbDatabase(new OdbcDbSystem(conn));
            db.DropTable(T);
            Assert.True(db.CreateTable(T, "id int PRIMARY KEY, name varchar(50), v float", new[] { "name" }));
            return db;
        }

        [Fact]
        public void RowsAddModifyRemoveQuery()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                DbDatabase db = NewTable(conn);
                Assert.True(db.IsTableExists(T));
                // The quote inside "a'b" must survive the insert; it is read back unchanged below.
                Assert.True(db.AddRow(T, TestDb.Row("id", 1, "name", "a'b", "v", 1.5)));
                Assert.True(db.AddRows(T, new List<DataRowEdit> { TestDb.Row("id", 2, "name", "b", "v", 2.5), TestDb.Row("id", 3, "name", "c", "v", 3.5) }));
                Assert.True(db.ModifyRow(T, SqlStringHelper.WhereFieldEqualInt("id", 2), TestDb.Row("name", "bb")));
                Assert.True(db.RemoveRow(T, SqlStringHelper.WhereFieldEqualInt("id", 3)));

                MemoryDataTable table = db.Query(T, SqlStringHelper.Select(T, SqlStringHelper.FieldListAll, SqlStringHelper.WhereFieldCompareInt("id", "<", 10)));
                Assert.Equal(2, table.Rows.Count);
                DataRowEdit first = table.FindRow("id", "1");
                Assert.Equal("a'b", first["name"]);
                // Values are text, so v is parsed with the invariant culture to get 1.5 whatever
                // the machine's decimal separator is.
                Assert.Equal(1.5, double.Parse((string)first["v"], System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal("bb", table.FindRow("id", "2")["name"]);
                // Field names come back in the order the table was created with.
                Assert.Equal(new List<string> { "id", "name", "v" }, table.EnumFieldNames());
                Assert.True(db.DropTable(T));
                Assert.False(db.IsTableExists(T));
            }
        }

        [Fact]
        public void TransactionCommitsAllOrRollsBackAll()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                DbDatabase db = NewTable(conn);
                db.AddRows(T, new List<DataRowEdit> { TestDb.Row("id", 1, "name", "a", "v", 1.0), TestDb.Row("id", 2, "name", "b", "v", 2.0) });

                // An add, a modify and a remove in one call. All three must take effect together.
                Assert.True(db.ExecuteTransaction(new[]
                {
                    TableUpdateCommand.NewAddCommand(T, TestDb.Row("id", 4, "name", "d", "v", 4.0)),
                    TableUpdateCommand.NewModifyCommand(T, SqlStringHelper.WhereFieldEqualInt("id", 1), TestDb.Row("name", "a2")),
                    TableUpdateCommand.NewRemoveCommand(T, SqlStringHelper.WhereFieldEqualInt("id", 2)),
                }));
                Assert.Equal(new List<string> { "1", "4" }, Ids(db, T));
                Assert.Equal("a2", db.Query(T, SqlStringHelper.Select(T, "name", SqlStringHelper.WhereFieldEqualInt("id", 1))).Rows[0]["name"]);

                // the third command repeats key 4: the whole batch is undone and reported as failed
                Assert.False(db.ExecuteTransaction(new[]
                {
                    TableUpdateCommand.NewAddCommand(T, TestDb.Row("id", 5, "name", "e", "v", 5.0)),
                    TableUpdateCommand.NewRemoveCommand(T, SqlStringHelper.WhereFieldEqualInt("id", 1)),
                    TableUpdateCommand.NewAddCommand(T, TestDb.Row("id", 4, "name", "dup", "v", 0.0)),
                }));
                // Id 5 is absent and id 1 is still there, so neither of the first two commands
                // stayed.
                Assert.Equal(new List<string> { "1", "4" }, Ids(db, T));

                // a command that fails without an exception (a row with no fields) undoes it too
                Assert.False(db.ExecuteTransaction(new[]
                {
                    TableUpdateCommand.NewAddCommand(T, TestDb.Row("id", 7, "name", "g", "v", 7.0)),
                    TableUpdateCommand.NewModifyCommand(T, SqlStringHelper.WhereFieldEqualInt("id", 1), TestDb.Row()),
                }));
                Assert.Equal(new List<string> { "1", "4" }, Ids(db, T));

                // the caller's own transaction: a rolled-back row is gone
                db.BeginTransaction("t");
                db.AddRow(T, TestDb.Row("id", 6, "name", "f", "v", 6.0));
                // Begin, the add and the rollback all use the same transaction name "t".
                db.RollbackTransaction("t");
                Assert.Equal(new List<string> { "1", "4" }, Ids(db, T));
                db.DropTable(T);
            }
        }

        [Fact]
        public void CopyTableRefusesExistingTargetUnlessOverwrite()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                DbDatabase db = NewTable(conn);
                db.AddRows(T, new List<DataRowEdit> { TestDb.Row("id", 1, "name", "a", "v", 1.0), TestDb.Row("id", 2, "name", "b", "v", 2.0) });
                db.DropTable(T + "_copy");
                // The target is absent, so the copy succeeds.
                Assert.True(db.CopyTable(T, T + "_copy", false));
                db.RemoveRow(T + "_copy", SqlStringHelper.WhereFieldEqualInt("id", 1));
                // The target now exists and overwrite is false, so the call fails and leaves the
                // target untouched, still holding only id 2.
                Assert.False(db.CopyTable(T, T + "_copy", false));
                Assert.Equal(new List<string> { "2" }, Ids(db, T + "_copy"));
                // With overwrite true, the target is replaced with T's rows, ids 1 and 2.
                Assert.True(db.CopyTable(T, T + "_copy", true));
                Assert.Equal(new List<string> { "1", "2" }, Ids(db, T + "_copy"));
                db.DropTable(T + "_copy");
                db.DropTable(T);
            }
        }
    }
}
