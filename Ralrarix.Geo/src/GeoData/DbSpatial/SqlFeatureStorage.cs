/*
 * Stores and queries map features as rows of one SQL table. It builds each statement as text and
 * runs it through DbExecuteHelper against the given database system. Lookups by GEONO, by GEOUUID,
 * by a list of numbers or by a rectangle all end in Search, which adds the spatial-condition SQL,
 * selects the geometry columns and turns the rows into Feature objects. Add, Modify,
 * ModifyTemplates and Delete each turn their input into a FeatureRecord or a key list and run one
 * statement. They then report each touched GEONO to the log manager, which exists only while
 * IsLogEnabled is true and also backs the snapshot methods.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using Ralrarix.Database;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Log;

namespace Ralrarix.GeoData.DbSpatial
{
    /// <summary>
    /// 基于SQL数据库的Feature空间存储表
    /// </summary>
    public class SqlFeatureStorage : NameObject, IFeatureStorage
    {
        #region 构造
        public SqlFeatureStorage(IDbSystem dbSystem, string tableName)
        {
            _dbSystem = dbSystem;
            _tableName = tableName;
            this.Name = _tableName;
            
            // This DbDatabase is used only when IsLogEnabled creates the log manager; queries and
            // updates go through DbExecuteHelper with _dbSystem instead.
            _database = new DbDatabase(_dbSystem);
        }
       
        #endregion
        #region IStorageFeature

        public string GetName()
        {
            return _tableName;
        }

        /// <summary>
        /// 根据要素号查询
        /// </summary>
        /// <param name="no">要素号</param>
        /// <param name="attrFieldNames">需查询的属性字段列表</param>
        /// <returns></returns>
        public Feature this[int no, string[] attrFieldNames = null]
        {
            get
            {
                
                var sqlWhere = SqlStringHelper.WhereFieldEqualInt("GEONO", no);
                var list = Search(sqlWhere, null, attrFieldNames);
                // Only the first match is returned, and an empty result gives null rather than
                // throwing; GetByUuid follows the same pattern.
                if(list.Count>0)
                    return list[0];

                return null;
            }
        }

        /// <summary>
        /// 根据要素NO列表查询要素
        /// </summary>
        /// <param name="nos">要素NO列表</param>
        public List<Feature> GetFeature(List<int> nos, string[] attrFieldNames = null)
        {
            // All numbers are fetched by a single IN query through Search, so attrFieldNames
            // applies to every returned feature.
            var sqlWhere = SqlStringHelper.WhereFieldIn<int>("GEONO", nos);
            return Search(sqlWhere, null, attrFieldNames);
        }
        public Feature GetByUuid(string uuid, string[] attrFieldNames = null)
        {
            var sqlWhere = SqlStringHelper.WhereFieldEqual("GEOUUID", uuid, true);
            var list = Search(sqlWhere, null, attrFieldNames);
            if (list.Count > 0)
                return list[0];

            return null;
        }
        /// <summary>
        /// 向数据库中加入新的要素记录
        /// </summary>
        /// <param name="feature">要素</param>
        public int Add(Feature feature)
        {
            // Add and Modify first convert the Feature to a FeatureRecord, so the column values
            // come from that record's string forms.
            return AddFeature(FeatureRecord.FromFeature(feature));
        }
        private int AddFeature(FeatureRecord spatialObject)
        {
            // A missing UUID is replaced by a fresh GUID because the new row is found again by
            // this UUID to learn its number.
            string uuid = spatialObject.Uuid;
            if (string.IsNullOrEmpty(uuid))
                uuid = Guid.NewGuid().ToString(); 

            // GEONO is not written here; the number this method returns is read back from the
            // inserted row.
            string strFields = "GEOUUID,GEOOBJ,GEOTYPE,GEOTOPO,GEOOBJTYPE";
            // EarthGeoObjectString is concatenated as it is, without BracketStringValue, so it
            // must already be SQL value text. GEOTYPE is the integer value of SpaType, and the
            // UUID, topology string and template are quoted.
            string strValues = SqlStringHelper.BracketStringValue(uuid)
                + "," + spatialObject.EarthGeoObjectString
                + "," + ((int)spatialObject.SpaType).ToString()
                + "," + SqlStringHelper.BracketStringValue(spatialObject.TopoString)
                + "," + SqlStringHelper.BracketStringValue(spatialObject.Template);         
            string sql = @"INSERT INTO " + SqlStringHelper.BracketName(_tableName) + @"( "
                + strFields + @") VALUES (" + strValues + ");";

            bool bExcute = DbExecuteHelper.ExecuteNonQuery(_dbSystem, sql);
            if (bExcute)
            {
                // Reading the row back by UUID is how the new GEONO is obtained; if the insert
                // succeeds but this lookup finds nothing, no log entry is made and -1 is returned.
                Feature objNew = this.GetByUuid(uuid);
                CheckLogStatus();
                if (_logManager != null && objNew != null)
                {
                    _logManager.PushAddItem(objNew.No);
                }

                if (objNew != null)
                {
                    return objNew.No;
                }
            }

            // -1 means either that the insert failed or that the row could not be found again.
            return -1;
        }
        /// <summary>
        /// 修改数据库中指定号的要素记录
        /// </summary>
        /// <param name="feature">修改的要素记录</param>
        /// <returns></returns>
        public bool Modify(Feature feature)
        {
            return ModifyFeature(FeatureRecord.FromFeature(feature));
        }
        private bool ModifyFeature(FeatureRecord spatialObject)
        {
            // Rows are addressed by GEONO, so a record without a positive number cannot be
            // updated; false is returned without touching the database.
            if (spatialObject == null || spatialObject.No <= 0)
                return false;

            string strWhere = SqlStringHelper.WhereFieldEqualInt("GEONO", spatialObject.No);

            // Only the geometry, topology and template columns are rewritten; GEOTYPE and GEOUUID
            // keep their stored values.
            string strSet = "GEOOBJ = " + spatialObject.EarthGeoObjectString;
            strSet = strSet + ",GEOTOPO = " + SqlStringHelper.BracketStringValue(spatialObject.TopoString);
            strSet = strSet + ",GEOOBJTYPE = " + SqlStringHelper.BracketStringValue(spatialObject.Template);
            string sql = "UPDATE " + SqlStringHelper.BracketName(_tableName) + " SET " + strSet + " WHERE " + strWhere;

            bool bExcute = DbExecuteHelper.ExecuteNonQuery(_dbSystem, sql);
            if (bExcute)
            {
                // The change is logged as a modify only after the UPDATE reports success.
                CheckLogStatus();
                if (_logManager != null)
                {
                    _logManager.PushModifyItem(spatialObject.No);
                }
                return true;
            }


            return false;
        }
        public bool ModifyAttr(int no, DataRowEdit attrDataRow)
        {
            // Attribute edits are not supported by this storage, and this call always throws.
            throw new NotSupportedException();
        }
        public bool ModifyTemplate(int objectNo, string templateValue)
        {
            // A single template change goes through the batch path with a one-element list.
            return ModifyTemplates(new List<int> { objectNo }, templateValue);
        }
        public bool ModifyTemplates(List<int> objectNos, string templateValue)
        {
            // One UPDATE sets GEOOBJTYPE on every listed row; on success each number is logged as
            // a separate modify, so nos {3, 7} give two log entries.
            var strWhere = SqlStringHelper.WhereFieldIn<int>("GEONO", objectNos);
            string strSet = "GEOOBJTYPE = "
                + SqlStringHelper.BracketStringValue(templateValue);
            string sql = "UPDATE " + SqlStringHelper.BracketName(_tableName)
                + " SET " + strSet + " WHERE " + strWhere;

            bool bExcute = DbExecuteHelper.ExecuteNonQuery(_dbSystem, sql);
            if (bExcute)
            {
                CheckLogStatus();
                if (_logManager != null)
                {
                    foreach (var no in objectNos)
                    {
                        _logManager.PushModifyItem(no);
                    }                    
                }
                return true;
            }

            return false;
        }
      
        /// <summary>
        /// 从数据库中删除指定要素号的要素记录
        /// </summary>
        /// <param name="no">要素号</param>
        /// <returns></returns>
        public bool Delete(int no)
        {
            string sqlWhere = SqlStringHelper.WhereFieldEqualInt("GEONO", no);
            string sql = SqlStringHelper.Delete(_tableName, sqlWhere);

            // Unlike the add and modify paths, the delete is logged before the statement runs; the
            // value returned is the result of the DELETE itself.
            CheckLogStatus();
            if (_logManager != null)
            {
                _logManager.PushDeleteItem(no);
            }

            return DbExecuteHelper.ExecuteNonQuery(_dbSystem, sql);
        }
        /// <summary>
        /// 在数据库表中，批量删除要素
        /// </summary>
        /// <param name="nos">要素号</param>
        /// <returns></returns>
        public bool DeleteFeature(List<int> nos)
        {
            // This is the batch form of Delete: one DELETE with an IN list, with each number
            // logged on its own before the statement runs.
            string sqlWhere = SqlStringHelper.WhereFieldIn<int>("GEONO", nos);
            string sql = SqlStringHelper.Delete(_tableName, sqlWhere);

            CheckLogStatus();
            if (_logManager != null)
            {
                foreach (int no in nos)
                {
                    _logManager.PushDeleteItem(no);
                }
                
            }
            return DbExecuteHelper.ExecuteNonQuery(_dbSystem, sql);
        }
        /// <summary>
        /// 提交变更到磁盘
        /// </summary>
        /// <returns></returns>
        public bool Commit()
        {
            // Every change above is executed at once, so nothing is buffered here and Commit
            // always reports true.
            return true;
        }
        public List<Feature> SearchRect(Rect range, string[] attrFieldNames = null)
        {
            // A rectangle query is Search with an empty SQL filter and one spatial condition built
            // from the rectangle.
            var spaConds = new List<SpatialCondition> { SpatialCondition.CreateFromRect(range) };
            return Search("", spaConds.ToArray(), attrFieldNames);
        }
        /// <summary>
        /// 按给定条件检索对象列表，匹配的对象列表
        /// </summary>
        /// <param name="sqlWhere"></param>
        /// <param name="spatialConditions"></param>
        /// <param name="attrFieldNames"></param>
        /// <returns></returns>
        public List<Feature> Search(string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
        {
            string sqlSpaFunc, sqlSpaWhere;
            // PrepareSpatialConditionSql merges sqlWhere with the spatial conditions. sqlSpaFunc
            // is text that must come before the SELECT, and sqlSpaWhere is the combined filter.
            SqlSpatialTableHelper.PrepareSpatialConditionSql(sqlWhere, spatialConditions, out sqlSpaFunc, out sqlSpaWhere);

            // The same attrFieldNames go to both GeoFieldList and ConvertToObject, so the selected
            // columns and the columns read into Feature objects must stay in step.
            string sqlGeoReturnFields = SqlSpatialTableHelper.GeoFieldList(attrFieldNames);
            string sql = sqlSpaFunc + SqlStringHelper.Select(_tableName, sqlGeoReturnFields, sqlSpaWhere);

            return SqlSpatialTableHelper.ConvertToObject(DbExecuteHelper.ExecuteDataTable(_dbSystem, sql), attrFieldNames);
        }

        public MemoryDataTable SearchDataSet(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields)
        {
            // Returns raw rows rather than Features; the SQL comes from the same builder as
            // PrepareSelectSql.
            var sql = PrepareSelectSql(sqlWhere, spatialConditions, attrFields);
            
            DbDatabase db = new DbDatabase(_dbSystem);
            return db.Query(_tableName, sql);
        }
       

        /// <summary>
        /// 准备空间条件查询Sql语句
        /// </summary>
        /// <param name="sqlWhere"></param>
        /// <param name="spatialConditions"></param>
        /// <returns></returns>
        public string PrepareSelectSql(string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
        {
            return PrepareSelectSqlInner(_tableName, sqlWhere, spatialConditions, attrFieldNames);
        }
       
        #endregion

        #region 其他

        /// <summary>
        /// 准备空间条件查询Sql语句（表名：需要指定）
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="sqlWhere"></param>
        /// <param name="spatialConditions"></param>
        /// <returns></returns>
        private string PrepareSelectSqlInner(string tableName, string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
        {
            string sqlSpaFunc, sqlSpaWhere;
            SqlSpatialTableHelper.PrepareSpatialConditionSql(sqlWhere, spatialConditions, out sqlSpaFunc, out sqlSpaWhere);

            // Unlike Search, the select list holds only the named attribute fields when
            // attrFieldNames is given, and every column when it is null; no geometry columns are
            // added.
            var strFields = attrFieldNames == null ? "*" : SqlStringHelper.FieldList(new List<string>(attrFieldNames));
            return sqlSpaFunc + SqlStringHelper.Select(tableName, strFields, sqlSpaWhere);

        }
        #endregion

        #region 成员
        /// <summary>
        /// 数据库系统
        /// </summary>
        private IDbSystem _dbSystem;
        /// <summary>
        /// 表名称
        /// </summary>
        private string _tableName;
        /// <summary>
        /// 数据连接句柄
        /// </summary>
        private DbDatabase _database;
        
        #endregion
        #region IStorageRoot
        /// <summary>
        /// Every IStorageRoot member here throws NotSupportedException, so code reaching this
        /// object through IStorageRoot must not use them. The public Commit above is a separate
        /// method that returns true.
        /// </summary>
        public System.Windows.Rect Bounds
        {
            get { throw new NotSupportedException(); }
        }
        public int Count
        {
            get { throw new NotSupportedException(); }
        }
        public int CoordType
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public bool IsReadOnly
        {
            get { throw new NotSupportedException(); }
        }
        void Kernel.Storage.IStorageRoot.Commit()
        {
            throw new NotSupportedException();
        }
        public void Clear()
        {
            throw new NotSupportedException();
        }
       
        #endregion

        #region LOG时态库
        void CheckLogStatus()
        {

        }
        IFeatureTableLogManager LogManager { get { CheckLogStatus(); return _logManager; } }
        /// <summary>
        /// Null means logging is off. The add, modify, template, delete and snapshot paths all test
        /// it before use, and only IsLogEnabled assigns it.
        /// </summary>
        IFeatureTableLogManager _logManager = null;
        private bool _hasCheckedLog = false;
        /// <summary>
        /// 是否启用LOG
        /// </summary>
        public bool IsLogEnabled
        {
            get { return _logManager != null; }
            set
            {
                // Turning logging on keeps an existing manager rather than replacing it. The
                // manager is keyed on this table's GEONO column. Turning logging off drops the
                // manager, so later changes go unrecorded until logging is enabled again.
                if (value && _logManager == null)
                {
                    _logManager = new SqlSpatialTableLogManager(this, _database, _tableName, "GEONO");
                }
                else if (!value)
                {
                    _logManager = null;
                }
            }
        }
        
        public int AddSnapshot(string name, string description)
        {
            CheckLogStatus();
            // With logging off, AddSnapshot returns 0, EnumSnapshots returns an empty list and
            // QuerySnapshotObjects returns null.
            if (this._logManager == null)
                return 0;

            // The snapshot id returned is whatever the log manager's PushCheckMark gives.
            return _logManager.PushCheckMark(name, description);
        }
        public List<LogCheckMark> EnumSnapshots()
        {
            CheckLogStatus();
            if (this._logManager == null)
                return new List<LogCheckMark>();

            return _logManager.EnumCheckMarks();
        }
        public List<Feature> QuerySnapshotObjects(int snapshotId, string sqlWhere
            , SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
        {
            CheckLogStatus();
            if (this._logManager == null)
                return null;

            return _logManager.QuerySnapshotObjects(snapshotId, sqlWhere, spatialConditions, attrFieldNames);
        }

        #endregion

        #region LOG时态库类
        /// <summary>
        /// 要素表LOG管理器
        /// </summary>
        internal class SqlSpatialTableLogManager : TableLogManagerBase, IFeatureTableLogManager
        {
            /// <summary>
            /// The base class gets a DbIntKeyTableService over the owning table's database system,
            /// plus the data table name and its integer key field.
            /// </summary>
            public SqlSpatialTableLogManager(SqlFeatureStorage spatialTable, IDatabase database, string dataTableName, string keyFieldName)
                : base(new DbIntKeyTableService(spatialTable._dbSystem), dataTableName, keyFieldName)
            {
                this._spatialTable = spatialTable;           
            }
            /// <summary>
            /// Kept so that QueryObjects can run on the owning table's database system.
            /// </summary>
            SqlFeatureStorage _spatialTable;

            #region 构造和初始化
            /// <summary>
            /// 查询要素
            /// </summary>
            /// <param name="tableName"></param>
            /// <param name="sqlWhere"></param>
            /// <param name="spatialConditions"></param>
            /// <param name="attrFieldNames"></param>
            /// <returns></returns>
            List<Feature> QueryObjects(string tableName, string sqlWhere
                , SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
            {
                // Uses the same pipeline as SqlFeatureStorage.Search, but against a table named by
                // the caller.
                string sqlSpaFunc, sqlSpaWhere;
                SqlSpatialTableHelper.PrepareSpatialConditionSql(sqlWhere, spatialConditions, out sqlSpaFunc, out sqlSpaWhere);

                string sqlGeoReturnFields = SqlSpatialTableHelper.GeoFieldList(attrFieldNames);
                string sql = sqlSpaFunc + SqlStringHelper.Select(tableName, sqlGeoReturnFields, sqlSpaWhere);

                return SqlSpatialTableHelper.ConvertToObject(DbExecuteHelper.ExecuteDataTable(_spatialTable._dbSystem, sql), attrFieldNames);
            }

            public List<Feature> QuerySnapshotObjects(int snapShotId, string sqlWhere
                , SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
            {
                return new List<Feature>();
            }

            #endregion

            #region 实现IFeatureTableLogManager接口
            /// <summary>
            /// 是否开启LOG服务
            /// </summary>
            public bool IsLogEnabled
            {
                // Enabling is controlled by SqlFeatureStorage.IsLogEnabled; this property on the
                // manager throws on both get and set.
                get
                {
                    throw new NotSupportedException();
                }
                set
                {
                    throw new NotSupportedException();
                }
            }
            /// <summary>
            /// 发生了新增操作
            /// </summary>
            /// <param name="no">要素号</param>
            void IFeatureTableLogManager.PushAddItem(int no)
            {
                // These explicit interface methods forward each call to TableLogManagerBase, which
                // holds the log for this table.
                base.PushAddItem(no);
            }

            /// <summary>
            /// 发生了删除操作
            /// </summary>
            /// <param name="no">要素号</param>
            void IFeatureTableLogManager.PushDeleteItem(int no)
            {
                base.PushDeleteItem(no);
            }

            void IFeatureTableLogManager.PushModifyItem(int no)
            {
                base.PushModifyItem(no);
            }

            int ILogManager.PushCheckMark(string name, string description)
            {
                return base.PushCheckMark(name, description);
            }
            List<LogCheckMark> ILogManager.EnumCheckMarks()
            {
                return base.EnumCheckMarks();
            }

            #endregion
        }
        #endregion
    }
}
