/*
 * Turns database rows that hold a feature's geometry text and fixed GEO columns into Feature
 * objects, and writes a Feature's geometry, id and topology back into a row. Load reads the
 * geometry text from the named column and builds a FeatureRecord from it. It then adds the number,
 * uuid, topology and template from fixed columns, copies the requested attribute columns in order,
 * and converts the record to a Feature. LoadArray applies Load to each row and drops the rows that
 * yield null. The helper subclass fixes the geometry column to GEOOBJSTR and wraps a data reader
 * or a DataRow as an IDbRow.
 */
using System.Collections.Generic;
using System.Data;
using Ralrarix.Kernel;
using Ralrarix.Database;
using Helper = Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData.DbSpatial
{
    public class FeatureTablePersist
    {
        /// <summary>
        /// The result keeps the input order, minus the skipped rows. An empty input list gives an
        /// empty list.
        /// </summary>
        public static List<Feature> LoadArray(List<DataRowEdit> dataRows, string[] attrFieldNames, string objectFieldName)
        {
            List<Feature> features = new List<Feature>();
            foreach (var dataRow in dataRows)
            {
                Feature f = Load(dataRow, attrFieldNames, objectFieldName);
                if (f != null)
                {
                    features.Add(f);
                }
            }
            return features;
        }
        /// <summary>
        /// Returns null instead of throwing when the row is null, when the geometry column is
        /// empty, or when any step inside the try throws, for example int.Parse on a GEONO value
        /// that is not an integer.
        /// </summary>
        public static Feature Load(IDbRow dbRow, string[] attrFieldNames, string objectFieldName)
        {
            if (dbRow == null)
            {
                return null;
            }
            string wkt = Helper.ConvertHelper.ToSafeString(dbRow[objectFieldName]);
            if (string.IsNullOrEmpty(wkt))
            {
                return null;
            }
            try
            {
                FeatureRecord record = FeatureRecord.CreateFromText(wkt);
                int no = int.Parse( Helper.ConvertHelper.ToSafeString(dbRow["GEONO"]) );
                string uuid = Helper.ConvertHelper.ToSafeString(dbRow["GEOUUID"]);
                // Assigning TopoString parses the comma-separated text into TopoNos, and entries
                // that are not integers are dropped.
                record.TopoString = Helper.ConvertHelper.ToSafeString( dbRow["GEOTOPO"] );
                record.Template = Helper.ConvertHelper.ToSafeString( dbRow["GEOOBJTYPE"] );
                record.AssignId(no, uuid);
                // Values are added in the same order as the names, so index i pairs a name with
                // its value. ToFeature copies attributes only when both lists have the same
                // length.
                if (attrFieldNames != null && attrFieldNames.Length > 0)	// have attr
                {
                    record.AttrFieldNames = new List<string>(attrFieldNames);
                    record.AttrFieldValues = new List<string>();

                    int num = attrFieldNames.Length;
                    // add record object
                    for (int i = 0; i < num; i++)
                    {
                        string rowName = attrFieldNames[i];
                        string rowValue = Helper.ConvertHelper.ToSafeString(dbRow[rowName]);
                        record.AttrFieldValues.Add( rowValue );
                    }
                }
                return FeatureRecord.ToFeature(record);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 保存到数据库
        /// </summary>
        public static bool Save(IDbRow dbRow,Feature feature)
        {
            FeatureRecord record = FeatureRecord.FromFeature(feature);

            dbRow["GEOUUID"] = record.Uuid;
            // CoordString starts with a space and is empty when the feature has no points.
            dbRow["GEOOBJ"] = record.CoordString;
            dbRow["GEOTYPE"] = SystemHelper.ToInt(record.SpaType).ToString();
            dbRow["GEOTOPO"] = record.TopoString;
            dbRow["GEOOBJTYPE"] = record.Template;
            return true;
        }
    }
    class SqlFeaturePersistHelper : FeatureTablePersist
    {
        /// <summary>
        /// Both overloads read the geometry from the GEOOBJSTR column, while Save writes geometry
        /// text to GEOOBJ.
        /// </summary>
        public static Feature Load(System.Data.Common.DbDataReader reader, string[] attrFieldNames)
        {
            return Load(new DbRowDataReader(reader),attrFieldNames,"GEOOBJSTR");
        }
        public static Feature Load(DataRow dataRow, string[] attrFieldNames)
        {
            return Load(new DbRowDataRow(dataRow), attrFieldNames, "GEOOBJSTR");
        }
    }
}
