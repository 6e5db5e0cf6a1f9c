/*
 * Stores features as rows of an in-memory int-keyed table and keeps a second in-memory map from
 * each row key to the bounding rectangle of that row's geometry, which the spatial searches use.
 * Geometry and attributes go into and come out of rows through FeatureTablePersist, with the
 * geometry in the GEOOBJ column. Add, Modify, Delete and DeleteSpatialObject each update the
 * rectangle map alongside the row. The constructor that wraps an existing table rebuilds the whole
 * map from its rows. Spatial searches scan the map for overlapping rectangles and then load or
 * filter the matching rows.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using Ralrarix.GeoData;
using Ralrarix.GeoData.DbSpatial;
using Ralrarix.Database;
using Ralrarix.Database.Memory;
using Ralrarix.Kernel;

namespace Ralrarix.Database.Memory
{
    public class MemoryFeatureStorage : IntKeyMemoryTable, IFeatureStorage
    {
        /// <summary>
        /// Database this storage was created for; both constructors set it.
        /// </summary>
        private MemoryFeatureDatabase _spatialDatabase;


        /// <summary>
        /// Takes over an existing table's state through InitFromTable and marks it as spatial. It
        /// then scans every row to fill the rectangle map, because the map is not kept with the
        /// table.
        /// </summary>
        public MemoryFeatureStorage(MemoryFeatureDatabase spatialDatabase, IntKeyMemoryTable memTable)
        {
            this.InitFromTable(memTable);

            _type = MemoryTableType.SpatialObject;
            _spatialDatabase = spatialDatabase;

            RebuildRectIndex();
        }

        /// <summary>
        /// Creates an empty table keyed on GEONO with the fixed feature columns, an auto-increment
        /// GEONO, GEOUUID, GEOOBJ, GEOTYPE, GEOTOPO, GEOOBJTYPE and GEOVERSION defaulting to 0.
        /// Extra attribute columns follow in the same comma-separated form; a null or empty string
        /// adds none. The table starts with no rows, so no rectangle rebuild is needed.
        /// </summary>
        public MemoryFeatureStorage(MemoryFeatureDatabase spatialDatabase, string tableName, string attrFieldNameSchemaString)
        {
            // 这里不能依赖强制类型转换
            this.Init(tableName, "GEONO", null, null);

            _type = MemoryTableType.SpatialObject;
            _spatialDatabase = spatialDatabase;

            // 强制新建的
            string schema = "GEONO int IDENTITY (1,1) PRIMARY KEY,GEOUUID  char(36) ,GEOOBJ text,GEOTYPE int, GEOTOPO varchar(256),GEOOBJTYPE varchar(256),GEOVERSION int default 0 ";
            if (!string.IsNullOrEmpty(attrFieldNameSchemaString))
                schema += "," + attrFieldNameSchemaString;

            List<FieldSchema> schemas = FieldSchema.SchemasFromString(schema);

            this.InitSchema(schemas);
        }

        #region bounds

        /// <summary>
        /// Pairs a row key with the bounding rectangle of that row's feature geometry.
        /// </summary>
        class RectHeader
        {
            public readonly int No;
            public readonly Rect Rect;

            public RectHeader(int no, Rect rect)
            {
                No = no;
                Rect = rect;
            }
        }
        
        /// <summary>
        /// Maps a row key to its rectangle; it is the only spatial index the searches here read.
        /// Each key has one entry, and a later write replaces the earlier one.
        /// </summary>
        private Hashtable<int, RectHeader> _hashRanges = new Hashtable<int, RectHeader>();

        /// <summary>
        /// Empties the map, loads every row as a feature and records the range of its points under
        /// the feature's No.
        /// </summary>
        private void RebuildRectIndex()
        {
            _hashRanges.Clear();

            List<Feature> features = FeatureTablePersist.LoadArray(this.EnumRows(), null, "GEOOBJ");
			foreach (Feature feature in features)
			{
				UpdateRange(feature.No, Math2.CalcRange(feature.Geometry.Points));
			}
        }

        private void UpdateRange(int no, Rect range)
        {
            // Keys of zero or below are never indexed, so a feature without a positive key cannot
            // appear in spatial results.
            if (no <= 0)
                return;

            // Assigning through the indexer replaces an existing key's rectangle, so a modified
            // feature keeps a single entry.
            _hashRanges[no] = new RectHeader(no, range);
        }

        private void RemoveRange(int no)
        {
            _hashRanges.Remove(no);
        }

        /// <summary>
        /// 简单遍历实现
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        private List<int> SearchNoInRange(Rect range)
        {
            // Scans every entry in turn, so the cost grows with the number of indexed features.
            List<int> nos = new List<int>();

            foreach (RectHeader rh in _hashRanges.Values)
            {
                if (Math2.RectIntersects(rh.Rect, range))
                    nos.Add(rh.No);
            }

            return nos;
        }

        /// <summary>
        /// Rows matching the WHERE, as the table's own Query reads it, and at least one spatial
        /// condition. A condition is matched by its bounding rectangle against the index, as in
        /// SearchRect: a circle by the square around it, a polygon by the range of its points.
        /// </summary>
        private List<DataRowEdit> SearchRows(string sqlWhere, SpatialCondition[] spatialConditions)
        {
            // The WHERE filter runs first over the whole table, and the spatial filter then
            // narrows this list. A returned row therefore passes both.
            List<DataRowEdit> rows = Query(SqlStringHelper.Select(this.Name, "*", sqlWhere)).Rows;
            if (spatialConditions == null || spatialConditions.Length == 0)
                return rows;

            // Keys from all conditions are unioned, so a row that meets any one condition passes.
            // A key found by several conditions counts once.
            HashSet<int> nos = new HashSet<int>();
            foreach (SpatialCondition condition in spatialConditions)
            {
                // When the condition has points, their range is the rectangle; otherwise the
                // condition's own Rect is used.
                Rect range = condition.Points.Count > 0 ? Math2.CalcRange(condition.Points.ToArray()) : condition.Rect;
                // With a positive radius, only the first point is used, as a center. For example,
                // center (10, 20) with radius 5 gives the rectangle x 5..15, y 15..25.
                if (condition.Radius > 0 && condition.Points.Count > 0)
                    range = new Rect(condition.Points[0].X - condition.Radius, condition.Points[0].Y - condition.Radius, 2 * condition.Radius, 2 * condition.Radius);
                nos.UnionWith(SearchNoInRange(range));
            }
            // Rows keep the query's order. Rows whose keys are not in the map are dropped.
            return rows.FindAll(row => nos.Contains(GetDataRowKey(row)));
        }
        #endregion

        /// <summary>
        /// Returns null when no row has this key. attrFieldNames chooses which attribute columns
        /// are loaded.
        /// </summary>
        public Feature this[int no, string[] attrFieldNames = null]
        {
            get
            {
                DataRowEdit row = GetRow(no);
                if (row == null)
                    return null;

                return FeatureTablePersist.Load(row, attrFieldNames, "GEOOBJ");
            }
        }

        /// <summary>
        /// Loads the rows for the given keys into features carrying the requested attributes.
        /// </summary>
        public List<Feature> GetSpatialObject(List<int> nos, string[] attrFieldNames = null)
        {
            return FeatureTablePersist.LoadArray(GetRows(nos), attrFieldNames, "GEOOBJ");
        }

        /// <summary>
        /// When several rows share the UUID, only the first one returned is loaded.
        /// </summary>
        public Feature GetByUuid(string uuid, string[] attrFieldNames = null)
        {
            List<DataRowEdit> rows = GetRowsByValue("GEOUUID", uuid);

            if (rows.Count > 0)
                return FeatureTablePersist.Load(rows[0], attrFieldNames, "GEOOBJ");
            else
                return null;
        }

        public int Add(Feature spatialObject)
        {
            DataRowEdit row = NewRow();

            // 数据库关系将写入自动生成的 GUID为 ID,如果没有指定
            if (string.IsNullOrEmpty(spatialObject.Id))
                spatialObject.Id = Guid.NewGuid().ToString();

            // The id is filled in before Save, so the stored row carries the generated identifier.
            FeatureTablePersist.Save(row, spatialObject);

            int no = AddRow(row);

            // Only a positive key gets a rectangle. Any other value is returned to the caller with
            // nothing indexed.
            if (no > 0)
            {
                UpdateRange(no, Math2.CalcRange(spatialObject.Geometry.Points));
            }

            return no;
        }

        /// <summary>
        /// Finds the row by the feature's own No and returns false, changing nothing, when there is
        /// none. Otherwise it replaces the rectangle, saves the feature into the row and writes the
        /// row back.
        /// </summary>
        public bool Modify(Feature spatialObject)
        {
            DataRowEdit row = GetRow(spatialObject.No);
            if (row == null)
                return false;

            UpdateRange(spatialObject.No, Math2.CalcRange(spatialObject.Geometry.Points));

            FeatureTablePersist.Save(row, spatialObject);

            return ModifyRow(spatialObject.No, row);
        }

        /// <summary>
        /// Changes only GEOOBJTYPE; the geometry and its rectangle are left as they are.
        /// </summary>
        public bool ModifyTemplate(int no, string templateValue)
        {
            DataRowEdit row = GetRow(no);
            if (row == null)
                return false;

            row["GEOOBJTYPE"] = templateValue;

            return ModifyRow(no, row);
        }

        /// <summary>
        /// The rectangle map is not touched here.
        /// </summary>
        public bool ModifyAttr(int no, DataRowEdit attrDataRow)
        {
            DataRowEdit row = GetRow(no);
            if (row == null)
                return false;

            // 设置 (传递过来的没有空间属性)
            row.SetValues(attrDataRow);

            return ModifyRow(no, row);
        }

        /// <summary>
        /// Keys with no row are skipped. ModifyRow's results are not collected, and the method
        /// returns true in every case.
        /// </summary>
        public bool ModifyTemplates(List<int> objectNos, string templateValue)
        {
            foreach (int no in objectNos)
            {
                DataRowEdit row = GetRow(no);
                if (row != null)
                {
                    row["GEOOBJTYPE"] = templateValue;

                    ModifyRow(no, row);
                }
            }

            return true;
        }

        /// <summary>
        /// Drops the key's rectangle, then the row; the result is RemoveRow's.
        /// </summary>
        public bool Delete(int no)
        {
            RemoveRange(no);

            return RemoveRow(no);
        }

        /// <summary>
        /// All the rectangles are dropped first, then the rows go in a single RemoveRows call.
        /// </summary>
        public bool DeleteSpatialObject(List<int> nos)
        {
            foreach (int no in nos)
            {
                RemoveRange(no);
            }

            return RemoveRows(nos);
        }

        /// <summary>
        /// Hides the base table's Commit and returns true without further work.
        /// </summary>
        public new bool Commit()
        {
            return true;
        }

        #region IFeatureStorage Members

        /// <summary>
        /// Runs the same WHERE and spatial filtering as SearchDataSet, then loads the matching rows
        /// into features.
        /// </summary>
        public List<Feature> Search(string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
        {
            return FeatureTablePersist.LoadArray(SearchRows(sqlWhere, spatialConditions), attrFieldNames, "GEOOBJ");
        }

        /// <summary>
        /// 按范围检索
        /// </summary>
        /// <param name="range"></param>
        /// <param name="attrFields"></param>
        /// <returns></returns>
        public List<Feature> SearchRect(Rect range, string[] attrFields)
        {
            // Reads only the rectangle map; no WHERE filter applies.
            List<int> nos = SearchNoInRange(range);

            return GetSpatialObject(nos, attrFields);
        }

        /// <summary>
        /// With null attrFields, every column is kept and the matching rows are passed on as they
        /// are.
        /// </summary>
        public Ralrarix.Database.MemoryDataTable SearchDataSet(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields)
        {
            List<DataRowEdit> rows = SearchRows(sqlWhere, spatialConditions);
            if (attrFields == null)
                return new MemoryDataTable(FieldSchemas, rows);

            // Only the given fields are kept, in the table's field order.
            List<FieldSchema> schemas = FieldSchemas.FindAll(schema => Array.IndexOf(attrFields, schema.Name) >= 0);
            List<DataRowEdit> subRows = new List<DataRowEdit>();
            foreach (DataRowEdit row in rows)
            {
                // Each row is copied into a new row that holds only the kept fields. Names in
                // attrFields that match no column are ignored.
                DataRowEdit subRow = DataRowEdit.CreateFromFieldSchemas(schemas);
                subRow.SetValues(row);
                subRows.Add(subRow);
            }
            return new MemoryDataTable(schemas, subRows);
        }

        /// <summary>
        /// # 注意 sqlWhere需要包括排序信息
        /// sqlWhere:  CTU_NAME like 'GC%' order by OBJECTID desc
        /// </summary>
        /// <param name="sqlWhere"></param>
        /// <param name="spatialConditions"></param>
        /// <param name="attrFieldNames"></param>
        /// <returns></returns>
        public string PrepareSelectSql(string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
        {
            // Builds the SELECT text for GEONO, GEOTYPE and GEOTOPO, then the requested attribute
            // fields, with sqlWhere appended as given. Nothing is executed here.
            List<string> fields = new List<string>();
            fields.Add("GEONO");

            fields.Add("GEOTYPE");
            fields.Add("GEOTOPO");

            if (attrFieldNames != null)
                fields.AddRange(attrFieldNames);

            string fieldList = SqlStringHelper.FieldList(fields);

            return SqlStringHelper.Select(this.Name, fieldList, sqlWhere);
        }
        #endregion


        #region ITransaction Members

        public void BeginTransaction(string transactionName)
        {

        }

        public void RollbackTransaction(string transactionName)
        {

        }

        public void CommitTransaction(string transactionName)
        {

        }

        #endregion


        public Rect Bounds
        {
            get { throw new NotImplementedException(); }
        }

        public int Count
        {
            get { throw new NotImplementedException(); }
        }

        public int CoordType
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsReadOnly
        {
            get { throw new NotImplementedException(); }
        }

        void Ralrarix.Kernel.Storage.IStorageRoot.Commit()
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }
    }
}
