/*
 * Adds per-kind attribute tables to the logging feature storage. The attribute binding names one
 * table per geometry type and template, each keyed by ATTR_GEONO, which holds the feature number.
 * Reads run the base read, fetch the rows for the returned numbers from every bound table, and
 * merge them into a row shaped by the feature's own table schema. Writes run the base write, then
 * add or modify the attribute row. That row is logged through a TableLogManager per table, created
 * on first write and cached by geometry type and template. Check marks and snapshot queries reach
 * only those cached managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Ralrarix.Database;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Log;

namespace Ralrarix.GeoData.Log
{
    public class MultiLogFeatureStorage : LogFeatureStorage
    {
        /// <summary>
        /// Source of attribute table names and schemas, looked up either by storage name or by
        /// geometry type and template.
        /// </summary>
        IFeatureAttrTableBinding _attrTableBinding;
        /// <summary>
        /// Cache of attribute log managers keyed by FormAttrTableKeyName; it is filled only by
        /// GetAttrLogManagerByFeature.
        /// </summary>
        Hashtable<string, ManagerHeader> _hashLogManagers = new Hashtable<string, ManagerHeader>();

        public MultiLogFeatureStorage(IFeatureStorage spatialTable, IIntKeyTableService dbService,IFeatureAttrTableBinding attrTableBinding) : base(spatialTable, dbService)
        {
            this._attrTableBinding = attrTableBinding;            
        }

        /// <summary>
        /// For GeoType.Point and template "road" the key is "Point_road"; a null template gives
        /// "Point_".
        /// </summary>
        private string FormAttrTableKeyName(GeoType geoType, string template)
        {
            return geoType.ToString() +"_"+ template;
        }
        
        /// <summary>
        /// Puts the ATTR_GEONO primary key column in front of the bound fields. Both table creation
        /// and new attribute rows use this shape.
        /// </summary>
        private List<FieldSchema> PrepareFinalSchema(List<FieldSchema> attrTableSchemas)
        {
            List<FieldSchema> finalSchema = new List<FieldSchema>() { 
                FieldSchema.CreateFromDbType("ATTR_GEONO", " int PRIMARY KEY", 0)}; 
            finalSchema.AddRange(attrTableSchemas);
            return finalSchema;
        }

        /// <summary>
        /// Creates every attribute table bound to this storage name. A table that already exists is
        /// left as it is, log tables included, whatever enableLog says.
        /// </summary>
        public void CreateAttrTables(bool enableLog)
        {
            List<string> attrTables;
            List<List<FieldSchema>> attrSchemas;

            _attrTableBinding.EnumTableInfos(this.Name, out attrTables, out attrSchemas);
            for (int i = 0; i < attrTables.Count; i++)
            {
                CreateOneAttrTable(attrTables[i],PrepareFinalSchema(attrSchemas[i]),enableLog);
            }
        }

        private void CreateOneAttrTable(string attrTableName, List<FieldSchema> attrTableSchema, bool enableLog)
        {
            if (_dbService.IsTableExists(attrTableName))
            {
                return;
            }

            _dbService.CreateTable(attrTableName, FieldSchema.ToSchemaString(attrTableSchema),new List<string>(){ "ATTR_GEONO" }.ToArray());
            if (enableLog)
            {
                TableLogSchema.CreateLogTables(this._dbService, attrTableName, "ATTR_GEONO");
            }
        }

        /// <summary>
        /// Drops each bound attribute table together with its log tables; the managers cached in
        /// _hashLogManagers are kept.
        /// </summary>
        public void DropAttrTables()
        {
            List<string> attrTables;
            List<List<FieldSchema>> attrSchemas;

            _attrTableBinding.EnumTableInfos(this.Name, out attrTables, out attrSchemas);
            for (int i = 0; i < attrTables.Count; i++)
            {
                this._dbService.DropTable(attrTables[i]);
                TableLogSchema.DropLogTables(this._dbService, attrTables[i]);
            }
        }

        /// <summary>
        /// The base read's attributes are replaced by the merged attribute-table row.
        /// attrFieldNames therefore only shapes the base fetch, not the Attrs that are returned.
        /// </summary>
        public override Feature this[int no, string[] attrFieldNames = null]
        {
            get
            {
                return AssignFeatureAttr(base[no,attrFieldNames]);
            }
        }

        public override Feature GetByUuid(string uuid, string[] attrFieldNames = null)
        {
            return AssignFeatureAttr(base.GetByUuid(uuid, attrFieldNames));            
        }

        /// <summary>
        /// The attribute row is written only when the base add returns a positive number, and it is
        /// stored under that number.
        /// </summary>
        public override int Add(Feature feature)
        {
            int newNo = base.Add(feature);
            if (newNo > 0)
            {
                AddFeatureAttrWithLog(newNo, feature);
            }
            return newNo;
        }

        /// <summary>
        /// Attribute changes follow only a successful base modify, which has already checked
        /// visibility and pushed the geometry modify entry.
        /// </summary>
        public override bool Modify(Feature feature)
        {
            if (base.Modify(feature))
            {
                ModifyFeatureAttrWithLog(feature);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the wrapped table's template changes; attribute rows are not moved between
        /// attribute tables.
        /// </summary>
        public override bool ModifyTemplate(int no, string templateValue)
        {
            return base.ModifyTemplate(no, templateValue);
        }

        /// <summary>
        /// Writes only to the attribute table. The base ModifyAttr is not called, so the wrapped
        /// table and its log see no change. The feature read first supplies the geometry type,
        /// template and number that pick the table.
        /// </summary>
        public override bool ModifyAttr(int no, DataRowEdit attrDataRow)
        {
            Feature feature = this[no];
            if (feature == null)
            {
                return false;
            }
            feature.Attrs = attrDataRow;
            ModifyFeatureAttrWithLog(feature);
            return true;
        }

        /// <summary>
        /// Unlike the base, a missing or deleted number returns false. The attribute row itself
        /// stays, and only a delete entry goes to its log.
        /// </summary>
        public override bool Delete(int no)
        {
            Feature feature = this[no];
            if (feature == null)
            {
                return false;
            }

            base.Delete(feature.No);
            DeleteFeatureAttrWithLog(feature);
            return true;
        }

        public override List<Feature> SearchRect(Rect range, string[] attrFields)
        {
            return AssignFeatureAttrCollection(base.SearchRect(range, attrFields));
        }

        public override List<Feature> Search(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields)
        {
            return AssignFeatureAttrCollection(base.Search(sqlWhere, spatialConditions, attrFields));
        }

        /// <summary>
        /// Returns the base table without merging any attribute-table rows.
        /// </summary>
        public override MemoryDataTable SearchDataSet(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields)
        {
            return base.SearchDataSet(sqlWhere, spatialConditions, attrFields);
        }

        /// <summary>
        /// Returns one number-to-row map per bound table, in binding order. Rows whose ATTR_GEONO
        /// text does not parse as an int are left out.
        /// </summary>
        private List<Hashtable<int, DataRowEdit>> SearchAttrTables(List<int> featureNos)
        {
            List<string> attrTables;
            List<List<FieldSchema>> attrSchemas;

            _attrTableBinding.EnumTableInfos(this.Name, out attrTables, out attrSchemas);
            List<Hashtable<int, DataRowEdit>> attrRows = new List<Hashtable<int, DataRowEdit>>();

            //查询属性表
            foreach (string attrTable in attrTables)
            {
                Hashtable<int, DataRowEdit> rows = new Hashtable<int, DataRowEdit>();
                foreach (var row in this._dbService.SelectRows(attrTable, "ATTR_GEONO", featureNos))
                {
                    int no;
                    if (int.TryParse(row.GetValueAsString("ATTR_GEONO"), out no))
                    {
                        rows[no] = row;
                    }                    
                }
                attrRows.Add(rows);
            }
            return attrRows;
        }

        private List<int> ToFeatureNos(List<Feature> features)
        {
            List<int> featueNos = new List<int>();
            foreach (var item in features)
            {
                featueNos.Add(item.No);
            }
            return featueNos;
        }

        /// <summary>
        /// A null feature, such as a deleted one from the base read, is passed through unchanged.
        /// </summary>
        private Feature AssignFeatureAttr(Feature feature)
        {
            if (feature == null)
            {
                return null;
            }
            var attrRows = SearchAttrTables(new List<int>() { feature.No }); //使用编号查询
            //组合属性值
            return AssignFeatureAttrMultiRowDefault(feature, attrRows);
        }

        /// <summary>
        /// One query per attribute table serves the whole list.
        /// </summary>
        private List<Feature> AssignFeatureAttrCollection(List<Feature> features)
        {
            var attrRows = SearchAttrTables(ToFeatureNos(features));

            //组合属性值
            return AssignFeatureAttrMultiRow(features, attrRows);
        }

        /// <summary>
        /// Reuses the empty row while both the geometry type and the template repeat.
        /// </summary>
        private List<Feature> AssignFeatureAttrMultiRow(List<Feature> features, List<Hashtable<int, DataRowEdit>> multiAttrRows)
        {
            // The starting values force a schema lookup for the first feature. For Point/a,
            // Point/a, Line/a, the table info is fetched twice. The features are changed in place,
            // and the same list is returned.
            if (features.Count <= 0)
            {
                return new List<Feature>();
            }
            var lastGeoType = GeoType.Point;
            string lastTemplate = null;

            string attrTable;
            List<FieldSchema> attrSchema;
            DataRowEdit  attrEmptyRow =null;

            for (int i = 0; i < features.Count; i++)
            {
                Feature feature = features[i];
                //根据要素找表
                if (feature.Geometry.GeoType != lastGeoType || feature.Template != lastTemplate || attrEmptyRow == null)
                {
                    this._attrTableBinding.GetAttrTableInfo("",feature.Geometry.GeoType, feature.Template, out attrTable, out attrSchema);
                    attrEmptyRow = DataRowEdit.CreateFromFieldSchemas(attrSchema);
                    lastGeoType = feature.Geometry.GeoType;
                    lastTemplate = feature.Template;
                }
                AssignFeatureAttrMultiRowDefault(feature, multiAttrRows, attrEmptyRow);
            }
            return features;
        }

        /// <summary>
        /// Without emptyRow, the schema is looked up on each call. Each feature gets its own row,
        /// built from emptyRow or the schema. Every map holding the feature's number then fills
        /// that row through SetValues, in table order; a null lookup is skipped.
        /// </summary>
        private Feature AssignFeatureAttrMultiRowDefault(Feature feature, List<Hashtable<int, DataRowEdit>> multiAttrRows, DataRowEdit emptyRow = null)
        {
            DataRowEdit featureAttr;
              string attrTable;
              List<FieldSchema> attrSchema;
              if (emptyRow != null)
              {
                  featureAttr = DataRowEdit.CreateFromDataRow(emptyRow, false);
              }
              else
              { 
                  this._attrTableBinding.GetAttrTableInfo("",feature.Geometry.GeoType, feature.Template, out attrTable, out attrSchema);
                  featureAttr = DataRowEdit.CreateFromFieldSchemas(attrSchema);
              }

            foreach (var attrRow in multiAttrRows)
            {
                var row = attrRow[feature.No];
                if (row != null)
                {
                    featureAttr.SetValues(row);
                }
            }            
            
            feature.Attrs = featureAttr;
            return feature;
        }

        /// <summary>
        /// Linear search of the cached managers by table name; a table with no cached manager yet
        /// gives null.
        /// </summary>
        private TableLogManager GetAttrLogManager(string tableName)
        {
            foreach (ManagerHeader logManager in _hashLogManagers.Values)
            {
                if (logManager.TableName == tableName)
                {
                    return logManager.LogManager;
                }
            }
            return null;
        }

        /// <summary>
        /// On a cache miss the table is looked up by storage name. An empty table name means this
        /// kind of feature has no attribute table, and callers then skip attribute writing and
        /// logging.
        /// </summary>
        private ManagerHeader GetAttrLogManagerByFeature(Feature feature)
        {
            //查找属性表日志管理器
            var key = FormAttrTableKeyName(feature.Geometry.GeoType, feature.Template);
            var logManager = _hashLogManagers[key];
            if (logManager != null)
            {
                return logManager;
            }
            //找日志器
            string attrTable;
            List<FieldSchema> attrSchema;
            this._attrTableBinding.GetAttrTableInfo(Name,feature.Geometry.GeoType, feature.Template, out attrTable, out attrSchema);
            if (string.IsNullOrEmpty(attrTable))
            {
                return null;
            }
            logManager = new ManagerHeader(new TableLogManager(this._dbService, attrTable, "ATTR_GEONO"), attrTable, PrepareFinalSchema(attrSchema));
            _hashLogManagers[key] = logManager;
            return logManager;
        }

        /// <summary>
        /// Returns the first row with this ATTR_GEONO, or null when there is none.
        /// </summary>
        private DataRowEdit GetAttrRow(string tableName, int no)
        {
            List<DataRowEdit> rows = _dbService.SelectRows(tableName, "ATTR_GEONO", new List<int>() { no });
            if (rows == null || rows.Count <= 0)
            {
                return null;
            }
            return rows[0];
        }

        /// <summary>
        /// Only a missing row is added, with its key set to the new number and an add entry logged.
        /// An existing row under that number is left unchanged.
        /// </summary>
        private void AddFeatureAttrWithLog(int newNo, Feature feature)
        {
            var logManager= GetAttrLogManagerByFeature(feature);
            if (logManager == null)
            {
                return;
            }
            var attrRow = GetAttrRow(logManager.TableName,newNo); 
            if (attrRow == null)
            {
                attrRow = DataRowEdit.CreateFromFieldSchemas(logManager.TableSchemas);
                attrRow.SetValues(feature.Attrs);
                attrRow["ATTR_GEONO"] = newNo.ToString();
                this._dbService.AddRow(logManager.TableName, attrRow);
                logManager.LogManager.PushAddItem(newNo);
            }
            //属性只有新增（物理）、修改（逻辑）
        }

        /// <summary>
        /// A feature with null Attrs changes nothing.
        /// </summary>
        private void ModifyFeatureAttrWithLog(Feature feature)
        {
            if (feature.Attrs == null)
            {
                return;
            }
            
            var logManager = GetAttrLogManagerByFeature(feature);
            if (logManager == null)
            {
                return;
            }

            DataRowEdit attrRow = GetAttrRow(logManager.TableName, feature.No);
            if (attrRow == null)
            {
                //添加属性记录
                attrRow = DataRowEdit.CreateFromFieldSchemas(logManager.TableSchemas);
                attrRow.SetValues(feature.Attrs);
                attrRow["ATTR_GEONO"] = feature.No.ToString();
                this._dbService.AddRow(logManager.TableName, attrRow);
                logManager.LogManager.PushAddItem(feature.No);
                return;
            }
            else
            {
                // The feature's values are set onto the stored row, and the modify entry is pushed
                // before the row is written back by key.
                attrRow.SetValues(feature.Attrs);
            }
            //修改属性记录
            logManager.LogManager.PushModifyItem(feature.No);
            List<int> Noes = new List<int>() { feature.No };
            // Only an existing row reaches the modify by key; a missing one was added above.
            this._dbService.ModifyRows(logManager.TableName, "ATTR_GEONO", Noes,attrRow);           
            //属性只有新增（物理）、修改（逻辑）
        }

        /// <summary>
        /// Pushes a delete entry to the attribute table's log without removing the row.
        /// </summary>
        private void DeleteFeatureAttrWithLog(Feature feature)
        {
            var logManager = GetAttrLogManagerByFeature(feature);
            if (logManager == null)
            {
                return;
            }

            List<int> Noes = new List<int>(); Noes.Add(feature.No);
            logManager.LogManager.PushDeleteItem(feature.No);
        }

        /// <summary>
        /// Returns the base check mark id. Each cached attribute manager gets a mark with the same
        /// name and description, and the id it returns is discarded. Tables not yet written through
        /// this instance get no mark.
        /// </summary>
        public override int PushCheckMark(string name, string description)
        {
            int checkMarkId = base.PushCheckMark(name, description);
            foreach (var manager in _hashLogManagers.Values)
            {
                manager.LogManager.PushCheckMark(name, description);
            }

            return checkMarkId;
        }

        /// <summary>
        /// Attribute rows come from each cached manager's snapshot, while geometry and visibility
        /// come from the base snapshot query. The two are joined by feature number.
        /// </summary>
        public override List<Feature> QuerySnapshotObjects(int snapShotId, string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
        {
            var attrRows = SearchSnapshotAttrTables(snapShotId);
            List<Feature> features = base.QuerySnapshotObjects(snapShotId, sqlWhere, spatialConditions, attrFieldNames);
            //组合属性值
            return AssignFeatureAttrMultiRow(features, attrRows);
        }

        /// <summary>
        /// A table without a cached manager, or whose snapshot is null, contributes no map, so the
        /// list can be shorter than the table list. This does no harm because merging goes by
        /// number, not by position.
        /// </summary>
        private List<Hashtable<int, DataRowEdit>> SearchSnapshotAttrTables(int snapShotId)
        {
            List<string> attrTables;
            List<List<FieldSchema>> attrSchemas;

            _attrTableBinding.EnumTableInfos(this.Name, out attrTables, out attrSchemas);
            List<Hashtable<int, DataRowEdit>> attrRows = new List<Hashtable<int, DataRowEdit>>();

            //查询属性表
            foreach (string attrTable in attrTables)
            {
                TableLogManager attrLogManager = this.GetAttrLogManager(attrTable);
                if (attrLogManager != null)
                {
                    Hashtable<int, DataRowEdit> rows = new Hashtable<int, DataRowEdit>();
                    MemoryDataTable attrTalbe = attrLogManager.QuerySnapshot(snapShotId);
                    if (attrTalbe != null)
                    {
                        foreach (var row in attrTalbe.Rows)
                        {
                            int no;
                            if (int.TryParse(row.GetValueAsString("ATTR_GEONO"), out no))
                            {
                                rows[no] = row;
                            }                        
                        }
                        attrRows.Add(rows);
                    }
                }
            }
            return attrRows;
        }

        /// <summary>
        /// Cache entry that ties an attribute table's log manager to the table's name and to the
        /// schema used to build new rows, key column included.
        /// </summary>
        class ManagerHeader
        {
            public readonly TableLogManager LogManager;
            public readonly string TableName;
            public List<FieldSchema> TableSchemas;


            public ManagerHeader(TableLogManager logManager, string tableName, List<FieldSchema> tableSchemas)
            {
                this.LogManager = logManager;
                this.TableName = tableName;
                // Keeps its own list of the schema entries, so later changes to the caller's list
                // do not reach it.
                this.TableSchemas = new List<FieldSchema>(tableSchemas);
            }
        }

    }
}
