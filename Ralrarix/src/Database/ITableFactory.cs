/*
 * Declares table existence checks, schema listing and replacement, creation from a field string
 * plus index fields, and dropping.
 */
using System.Collections.Generic;

namespace Ralrarix.Database
{
    /// <summary>
    /// 表工厂
    /// </summary>
    public interface ITableFactory
    {
        bool IsTableExists(string tableName);
        List<FieldSchema> EnumTableSchema(string tableName);

        bool CreateTable(string tableName, string fieldString, string[] indexFields);

        bool UpdateTableSchema(string tableName, List<FieldSchema> newSchemas);

        bool DropTable(string tableName);
    }

}
