/*
 * Defines the three-column table layout used by the table-backed store: an identity integer key, a
 * name whose column type caps it at 50 characters, and a text column holding the serialized
 * object. Both CreateTable overloads build the same column string and declare NAME unique. One
 * uses the asynchronous database interface and the other the synchronous one.
 */
namespace Ralrarix.Kernel.Storage
{
    using System.Collections.Generic;
    using Ralrarix.Database;
    using Ralrarix.Kernel.Helper;

    public class TablePersistNameObjectDbSchema
	{
#region Schema
		public const string IdField = "ID";
		public const string NameField = "NAME";
		public const string ObjectField = "OBJECT";

        public static List<FieldSchema> FieldSchemas = new List<FieldSchema>
        {
		    FieldSchema.CreateFromDbType(IdField, "int IDENTITY (1,1) PRIMARY KEY"),
		    FieldSchema.CreateFromDbType(NameField, "varchar(50)"),
		    FieldSchema.CreateFromDbType(ObjectField, "text")
        };

        public static bool CreateTable(IDatabaseAsync dbService, string tableName)
        {
            string attrDefines = FieldSchema.ToSchemaString(FieldSchemas);
            List<string> uniqueFields = new List<string>{NameField};
            // The completion callback is null and nothing is awaited, so the true returned does
            // not show that the table was created.
            dbService.CreateTableAsync(
                tableName,
                attrDefines,
                uniqueFields.ToArray(),
                null);
            return true;
        }

        public static bool CreateTable(IDatabase dbService, string tableName)
        {
            string attrDefines = FieldSchema.ToSchemaString(FieldSchemas);
            List<string> uniqueFields = new List<string> { NameField };
            // Any outcome of the call is ignored; the method returns true in every case.
            dbService.CreateTable(
                tableName,
                attrDefines,
                uniqueFields.ToArray());
            return true;
        }

#endregion

    }
}
