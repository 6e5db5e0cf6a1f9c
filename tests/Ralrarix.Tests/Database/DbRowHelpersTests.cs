/*
 * Exercises the static row helpers against a real table of three cities (Ulm 120, Bonn 330, Jena
 * 110) that NewTable builds through DbDatabase. The helpers take the IDbSystem rather than the
 * DbDatabase, so NewTable returns the IDbSystem, and each test drops the table at its end. Rows go
 * in as DataRowEdit values and come back through readers, data sets, DataRow objects, persist
 * objects and single field values.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using Ralrarix.Database;
using Xunit;

namespace Ralrarix.Tests.Database
{
    /// <summary>
    /// 005 job 5: DbDataReaderHelper, DbDataSetHelper, DbRowHelper, DbFieldValueHelper on rows read from the database.
    /// </summary>
    [Collection(DatabaseCollection.Name)]
    public class DbRowHelpersTests
    {
        private const string T = "t9_helpers";

        /// <summary>
        /// Maps only id and name. Load casts directly, so it needs a non-null int id and a string
        /// name, and pop is ignored.
        /// </summary>
        public class City : IDbRowPersist
        {
            public int Id;
            public string Name;

            public object GetKeyValue() { return Id; }
            public bool Save(IDbRow dbRow) { dbRow["id"] = Id; dbRow["name"] = Name; return true; }
            public bool Load(IDbRow dbRow) { Id = (int)dbRow["id"]; Name = (string)dbRow["name"]; return true; }
        }

        private static IDbSystem NewTable(OdbcConnection conn)
        {
            IDbSystem dbSystem = new OdbcDbSystem(conn);
            DbDatabase db = new DbDatabase(dbSystem);
            db.DropTable(T);
            db.CreateTable(T, "id int PRIMARY KEY, name varchar(50), pop int", null);
            db.AddRows(T, new List<DataRowEdit>
            {
                TestDb.Row("id", 1, "name", "Ulm", "pop", 120),
                TestDb.Row("id", 2, "name", "Bonn", "pop", 330),
                TestDb.Row("id", 3, "name", "Jena", "pop", 110),
            });
            return dbSystem;
        }

        [Fact]
        public void HelpersOnDatabaseRows()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                IDbSystem dbSystem = NewTable(conn);

                // The wrapper holds one value slot per listed field. LoadRowPersist fills these
                // slots from the row whose name is Bonn.
                DbRowPersistWrapper one = new DbRowPersistWrapper(new[] { "id", "name" }, new object[2]);
                Assert.True(DbDataReaderHelper.LoadRowPersist(dbSystem, T, "name", "Bonn", one));
                Assert.Equal(2, one["id"]);
                // Only Ulm (120) and Bonn (330) exceed 115, so Jena (110) is left out.
                List<City> cities = DbDataReaderHelper.LoadRowPersists<City>(dbSystem, T, SqlStringHelper.WhereFieldCompareInt("pop", ">", 115));
                Assert.Equal(new[] { "Bonn", "Ulm" }, SortedNames(cities));
                // Only the name column is selected for id 3, so the value sits at ordinal 0.
                using (DbDataReader reader = DbDataReaderHelper.Open(dbSystem, T, "name", SqlStringHelper.WhereFieldEqualInt("id", 3)))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Jena", reader.GetString(0));
                }

                DataSet dataSet = DbDataSetHelper.Open(dbSystem, T);
                Assert.Equal(3, dataSet.Tables[0].Rows.Count);
                // OpenEmpty gives the table's schema without data: zero rows but all three
                // columns.
                Assert.Empty(DbDataSetHelper.OpenEmpty(dbSystem, T).Tables[0].Rows);
                Assert.Equal(3, DbDataSetHelper.OpenEmpty(dbSystem, T).Tables[0].Columns.Count);

                Assert.True(DbRowHelper.IsRowExists(dbSystem, T, "name", "Ulm"));
                Assert.False(DbRowHelper.IsRowExists(dbSystem, T, "name", "Rom"));
                // Ulm at 120 and Jena at 110 are under 200, but Bonn at 330 is not.
                Assert.Equal(2, DbRowHelper.GetRowCount(dbSystem, T, SqlStringHelper.WhereFieldCompareInt("pop", "<", 200)));
                DataRow jena = DbRowHelper.GetFirstDataRowByFieldValue(dbSystem, T, "name", "Jena");
                Assert.Equal("110", DbRowHelper.ConvertToString(jena, "pop"));
                // An unknown field name yields an empty string rather than an exception.
                Assert.Equal("", DbRowHelper.ConvertToString(jena, "nosuchfield"));
                Assert.Null(DbRowHelper.GetFirstDataRowByFieldValue(dbSystem, T, "name", "Rom"));

                List<object> names = DbFieldValueHelper.EnumFieldValues(dbSystem, T, "name");
                Assert.Equal(3, names.Count);
                Assert.Equal(330, System.Convert.ToInt32(DbFieldValueHelper.MaxValueByOneField(dbSystem, T, "pop", SqlStringHelper.WhereTrue)));
                // Leaving out id 2 removes Bonn, so the maximum falls from 330 to Ulm's 120.
                Assert.Equal(120, System.Convert.ToInt32(DbFieldValueHelper.MaxValueByOneField(dbSystem, T, "pop", SqlStringHelper.WhereFieldCompareInt("id", "<>", 2))));
                Assert.Equal("Jena", DbFieldValueHelper.LastValueByOnField(dbSystem, T, "name", SqlStringHelper.WhereFieldEqualInt("id", 3)));
                // A condition that matches no row gives null.
                Assert.Null(DbFieldValueHelper.LastValueByOnField(dbSystem, T, "name", SqlStringHelper.WhereFalse));
                // Reuses the Jena DataRow read earlier under a new key. AddOneRow inserts it as a
                // second row with pop 110, so two rows now match.
                jena["id"] = 4;
                Assert.True(DbModifyHelper.AddOneRow(dbSystem, T, jena));
                Assert.Equal(2, DbRowHelper.GetRowCount(dbSystem, T, SqlStringHelper.WhereFieldCompareInt("pop", "=", 110)));
                new DbDatabase(dbSystem).DropTable(T);
            }
        }

        [Fact]
        public void MaxValueSkipsNullValues()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                IDbSystem dbSystem = NewTable(conn);
                DbDatabase db = new DbDatabase(dbSystem);
                // Rom gets no pop value, so its pop is NULL, and the maximum must still be Bonn's
                // 330.
                Assert.True(db.AddRow(T, TestDb.Row("id", 4, "name", "Rom")));
                Assert.Equal(330, System.Convert.ToInt32(DbFieldValueHelper.MaxValueByOneField(dbSystem, T, "pop", SqlStringHelper.WhereTrue)));
                db.DropTable(T);
            }
        }

        /// <summary>
        /// Sorting the names makes the comparison independent of the order in which rows come back.
        /// </summary>
        private static string[] SortedNames(List<City> cities)
        {
            List<string> names = new List<string>();
            foreach (City city in cities)
            {
                names.Add(city.Name);
            }
            names.Sort();
            return names.ToArray();
        }
    }
}
