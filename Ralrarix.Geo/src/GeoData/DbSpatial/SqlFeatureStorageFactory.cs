/*
 * Creates, drops and checks SQL Server tables that store features, through the IDbSystem passed to
 * the constructor. CreateFeatureStorage builds the column list from the fixed feature schema, an
 * optional log column and caller-supplied attribute columns. It then creates the table and adds a
 * spatial index on the geometry column plus plain indexes on the uuid and type columns. The drop
 * and exists checks turn exceptions into false.
 */
using System;

using Ralrarix.Kernel;
using Ralrarix.Database;
using System.Windows;
using System.Data.SqlClient;

namespace Ralrarix.GeoData.DbSpatial
{
    /// <summary>
    /// 处理SQLSERVER的空间类型的支持
    /// </summary>
    public class SqlFeatureStorageFactory : IFeatureStorageFactory
    {
        IDbSystem _dbSystem;
        public SqlFeatureStorageFactory(IDbSystem dbSystem)
        {
            _dbSystem = dbSystem;
        }
        /// <summary>
        /// Returns false without any change when the table already exists. attrFieldString is
        /// appended as is after a comma, so it must already hold column definitions in the form
        /// CreateTable accepts.
        /// </summary>
        public bool CreateFeatureStorage(string name, string attrFieldString, bool enableLog)
        {
            if (DbTableHelper.IsTableExists(_dbSystem, name))
            {
                return false;
            }
            string fieldsString = FieldSchema.ToSchemaString(FeatureTableFieldNames.SCHEMA_SQLSERVER);
            if (enableLog)
            {
                fieldsString += ", int log_deltag";
            }
            string text = fieldsString;
            if (!string.IsNullOrEmpty(attrFieldString))
            {
                text += "," + attrFieldString;
            }
            if (DbTableHelper.CreateTable(_dbSystem, name, text))
            {
                string indexName = "GEOOBJ_SIndex";
                string indexCommand = "CREATE SPATIAL INDEX  "
                        + SqlStringHelper.BracketName(indexName) + " ON "
                        + SqlStringHelper.BracketName(name) + "("
                        + SqlStringHelper.BracketName(FeatureTableFieldNames.GEOOBJ) + "); ";

                // The index commands run only after the table is created. Their results are not
                // checked, so true reports only that the table was created.
                DbExecuteHelper.ExecuteNonQuery(_dbSystem, indexCommand);
                DbTableHelper.CreateIndex(_dbSystem, name, FeatureTableFieldNames.GEOUUID);
                DbTableHelper.CreateIndex(_dbSystem, name, FeatureTableFieldNames.GEOTYPE);
                return true;
            }
            return false;
        }

        public bool DropFeatureStorage(string name)
        {
            try
            {
                return DbTableHelper.RemoveTable(_dbSystem, name);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// A failure during the check reads as a missing table, so callers cannot tell an error
        /// apart from absence.
        /// </summary>
        public bool IsFeatureStorageExists(string name)
        {
            try
            {
                return DbTableHelper.IsTableExists(_dbSystem, name);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}
