using System;
using System.Collections.Generic;
using System.Data.Odbc;
using Ralrarix.Database;
using Xunit;

namespace Ralrarix.Tests.Database
{
    /// <summary>
    /// The ODBC test database: .ci/postgres.sh starts PostgreSQL, creates ralrarix_test and prints the
    /// export line of RALRARIX_ODBC. Every database test opens its own connection and its own tables.
    /// </summary>
    internal static class TestDb
    {
        public const string EnvName = "RALRARIX_ODBC";

        public static OdbcConnection Open()
        {
            string connectionString = Environment.GetEnvironmentVariable(EnvName);
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new InvalidOperationException(EnvName + " is not set: run .ci/postgres.sh as root and export the line it prints "
                    + "(e.g. Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=ralrarix_test;Uid=...;Pwd=...;)");
            }
            OdbcConnection connection = new OdbcConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Setup SQL of the tests themselves (no values in it).</summary>
        public static void Exec(OdbcConnection connection, string sql)
        {
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public static DataRowEdit Row(params object[] namesAndValues)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                names.Add((string)namesAndValues[i]);
            }
            DataRowEdit row = new DataRowEdit(names);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                row[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            return row;
        }
    }

    /// <summary>All database tests share one server: run them one after another.</summary>
    [CollectionDefinition(Name)]
    public class DatabaseCollection
    {
        public const string Name = "Ralrarix.Database (PostgreSQL over ODBC)";
    }
}
