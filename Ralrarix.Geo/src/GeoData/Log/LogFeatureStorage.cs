/*
 * Wraps another feature storage so that deleted rows stay hidden and edits are logged. Every read
 * asks the wrapped table for a log_deltag field in front of the caller's fields and drops rows
 * that field marks as deleted. It then rebuilds each row with only the fields the caller asked
 * for. Writes first check that the feature is visible, push an add, modify or delete entry, then
 * write through. Logging goes to the wrapped table when it implements IFeatureTableLogManager;
 * otherwise a nested manager keyed by GEONO records it through the database service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Ralrarix.Database;
using Ralrarix.Kernel.Log;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.GeoData.Log
{
    public class LogFeatureStorage : IFeatureStorage, IFeatureTableLogManager
    {
        /// <summary>
        /// Database service shared with subclasses and with the nested log manager, which reads it
        /// back through DbService.
        /// </summary>
        protected IIntKeyTableService _dbService;
        private IFeatureStorage _mainTable;
        private IFeatureTableLogManager _mainLogManager;
        /// <summary>
        /// True only when the nested manager below was created; the Push methods forward to the log
        /// manager only in that case.
        /// </summary>
        private bool _isLogManagerSelf;

        public LogFeatureStorage(IFeatureStorage spatialTable, IIntKeyTableService dbService)
        {
            _mainTable = spatialTable;
            _dbService = dbService;

            _mainLogManager = SystemHelper.CastObject<IFeatureTableLogManager>(_mainTable);
            if (_mainLogManager == null)
            {
                _isLogManagerSelf = true;
                // Needs _dbService to be assigned first, because the nested manager's base
                // constructor receives it through this.DbService. The wrapped table's name is the
                // table whose changes are logged.
                _mainLogManager = new SpatialTableLogManager(this, _mainTable.Name, "GEONO");
            }
        }

        #region IFeatureStorage Members

        public virtual string Name
        {
            get { return _mainTable.Name; }
            // Assignments are ignored; the name always comes from the wrapped table.
            set { }
        }

        public virtual Feature this[int no, string[] attrFieldNames = null]
        {
            get
            {
                
                // The deleted tag is fetched alongside the requested fields; a deleted row reads as
                // null, and the rest is reshaped to the requested fields.
                return FilterDeleted( _mainTable[no,PrepareFilterDeleteAttrFields(attrFieldNames)], attrFieldNames);
            }
        }

        /// <summary>
        /// Same filtering as the indexer, but the lookup is by uuid.
        /// </summary>
        public virtual Feature GetByUuid(string uuid, string[] attrFieldNames = null)
        {
            return FilterDeleted(_mainTable.GetByUuid(uuid,PrepareFilterDeleteAttrFields(attrFieldNames)), attrFieldNames);
        }

        /// <summary>
        /// A number of zero or less is passed back without logging, so only stored features get an
        /// add entry.
        /// </summary>
        public virtual int Add(Feature feature)
        {
            int newNo = _mainTable.Add(feature);
            if (newNo >0)
            {
                this.PushAddItem(newNo);
            }
          
            return newNo;
        }

        /// <summary>
        /// A missing or deleted feature returns false and is not written. The modify entry is
        /// pushed before the wrapped table changes.
        /// </summary>
        public virtual bool Modify(Feature feature)
        {
            if (feature == null)
            {
                return false;
            }

            // 查找是非删除对象
            if (this[feature.No] == null)
            {
                return false;
            }
            
            this.PushModifyItem(feature.No);
            _mainTable.Modify(feature);
            return true;
        }

        /// <summary>
        /// ModifyTemplate and ModifyAttr keep the same check, log, write order as Modify.
        /// </summary>
        public virtual bool ModifyTemplate(int no, string templateValue)
        {
            if (this[no] == null)
            {
                return false;
            }
            this.PushModifyItem(no);
            _mainTable.ModifyTemplate(no, templateValue);
            return true;
        }

        public virtual bool ModifyAttr(int no, DataRowEdit attrDataRow)
        {
            if (this[no] == null)
            {
                return false;
            }
            this.PushModifyItem(no);
            _mainTable.ModifyAttr(no, attrDataRow);
            return true;
        }

        /// <summary>
        /// Checks the wrapped table directly, so an absent number counts as success. With the
        /// nested manager, the row is not removed from the wrapped table; only a delete entry is
        /// pushed.
        /// </summary>
        public virtual bool Delete(int no)
        {
             
            if ((_mainTable[no] == null))
            {
                return true;
            }

            // A wrapped table that keeps its own log deletes, and logs, the row itself.
            if (!_isLogManagerSelf)
            {
                return _mainTable.Delete(no);
            }

            PushDeleteItem(no);
            return true;
        }

        /// <summary>
        /// SearchRect, Search and SearchDataSet all request the deleted tag first, strip it again
        /// and return only visible rows.
        /// </summary>
        public virtual List<Feature> SearchRect(Rect range, string[] attrFields)
        {
            return FilterDeletedArray(_mainTable.SearchRect(range,PrepareFilterDeleteAttrFields(attrFields)), attrFields);
        }

        public virtual List<Feature> Search(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields)
        {
            return FilterDeletedArray(_mainTable.Search(sqlWhere, spatialConditions, PrepareFilterDeleteAttrFields(attrFields)), attrFields);
        }

        public virtual MemoryDataTable SearchDataSet(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields)
        {
            return FilterDeletedTable(_mainTable.SearchDataSet(sqlWhere, spatialConditions,
                    PrepareFilterDeleteAttrFields(attrFields)), attrFields);
           
        }

        /// <summary>
        /// For ["NAME"] this gives ["log_deltag", "NAME"]; null gives just ["log_deltag"].
        /// </summary>
        protected string[] PrepareFilterDeleteAttrFields(string[] attrFields)
        {
            List<string> finalAttrFields = new List<string>() { "log_deltag" };

            if (attrFields != null)
            {
                finalAttrFields.AddRange(attrFields);
            }
            return finalAttrFields.ToArray();
        }

        /// <summary>
        /// Null, or a row marked deleted, gives null. Otherwise the attributes are rebuilt, so a
        /// read with no field list returns the feature with Attrs set to null.
        /// </summary>
        protected Feature FilterDeleted(Feature feature, string[] originalAttrFields)
        {
            if (feature == null || TableLogDeleteFieldConst.IsDeletedRow(feature.Attrs))
            {
                return null;
            }
            feature.Attrs = FilterDeletedTagField(feature.Attrs, originalAttrFields);
            return feature;
        }

        /// <summary>
        /// features must not be null. The feature objects are changed in place, and the visible
        /// ones are returned in a new list.
        /// </summary>
        protected List<Feature> FilterDeletedArray(List<Feature> features, string[] originalAttrFields)
        {
            List<Feature> results = new List<Feature>();

            // Rows tagged as deleted are dropped here, as the single-feature reads give null for
            // them.
            foreach (var item in features)
            {
                if (!TableLogDeleteFieldConst.IsDeletedRow(item.Attrs))
                {
                    item.Attrs = FilterDeletedTagField(item.Attrs, originalAttrFields);
                    results.Add(item);
                }
            }
            return results;
        }

        /// <summary>
        /// Builds a row holding only the requested fields and fills it from the fetched row through
        /// SetValues, so log_deltag is left behind. A null row or a null field list gives null.
        /// </summary>
        protected DataRowEdit FilterDeletedTagField(DataRowEdit dbAttr,string[] originalAttrFields)
        {
            if (dbAttr == null || originalAttrFields == null)
            {
                return null;
            }

            DataRowEdit finalAttr = new DataRowEdit(new List <string>(originalAttrFields));
            finalAttr.SetValues(dbAttr);
            return finalAttr;
        }

        /// <summary>
        /// srcTable must not be null; the result is a new table built from the rows that were kept.
        /// </summary>
        protected MemoryDataTable FilterDeletedTable(MemoryDataTable srcTable, string[] originalAttrFields)
        {
            List<DataRowEdit> finalRows = new List<DataRowEdit>();
            // Rows tagged as deleted are dropped, the rest reshaped.
            foreach (var srcRow in srcTable.Rows)
            {
                if (!TableLogDeleteFieldConst.IsDeletedRow(srcRow))
                    finalRows.Add(FilterDeletedTagField(srcRow, originalAttrFields));
            }

            return MemoryDataTable.CreateFromDataRows(finalRows);
        }

        public bool Commit()
        {
            return true;
        }

        #endregion
        /// <summary>
        /// Read by the nested log manager's constructor while this object is still being
        /// constructed.
        /// </summary>
        public IIntKeyTableService DbService
        {
            get { return _dbService; }
        }

        #region IFeatureStorage 成员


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

        #endregion


        #region IStorageRoot 成员

        void IStorageRoot.Commit()
        {
            throw new NotImplementedException();
        }

        public bool IsReadOnly
        {
            get { throw new NotImplementedException(); }
        }

        public void Rollback()
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IFeatureTableLogManager 成员

        /// <summary>
        /// PushAddItem, PushDeleteItem and PushModifyItem do nothing when the wrapped table is its
        /// own log manager. Otherwise they reach the nested manager's explicit interface members.
        /// </summary>
        public virtual void PushAddItem(int no)
        {
            if (!_isLogManagerSelf)
            {
                return; 
            }
            this._mainLogManager.PushAddItem(no);
        }

        public virtual void PushDeleteItem(int no)
        {
            if (!_isLogManagerSelf)
            {
                return;
            }
            this._mainLogManager.PushDeleteItem(no);
        }

        public virtual void PushModifyItem(int no)
        {
            if (!_isLogManagerSelf)
            {
                return;
            }
            this._mainLogManager.PushModifyItem(no);
        }

        /// <summary>
        /// Check marks and their listing go to whichever manager is in use, the wrapped table or
        /// the nested one.
        /// </summary>
        public virtual int PushCheckMark(string name, string description)
        {
            return _mainLogManager.PushCheckMark(name, description);
        }

        public virtual List<LogCheckMark> EnumCheckMarks()
        {
            return _mainLogManager.EnumCheckMarks();
        }

        /// <summary>
        /// log_deltag is added to the request here and stripped from the snapshot result, the same
        /// way as for live reads.
        /// </summary>
        public virtual List<Feature> QuerySnapshotObjects(int snapShotId, string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
        {
            return FilterDeletedArray(_mainLogManager.QuerySnapshotObjects(snapShotId, sqlWhere, spatialConditions,PrepareFilterDeleteAttrFields(attrFieldNames)),attrFieldNames);
        }

        /// <summary>
        /// Log manager over the base-class log tables for the wrapped table, keyed by GEONO. It is
        /// used only when the wrapped table is not its own log manager.
        /// </summary>
        protected class SpatialTableLogManager : TableLogManagerBase, IFeatureTableLogManager
        {
            LogFeatureStorage _spatialTable;

            public SpatialTableLogManager(LogFeatureStorage spatialTable, string dataTableName, string keyFieldName)
                : base(spatialTable.DbService, dataTableName, keyFieldName)
            {
                this._spatialTable = spatialTable;
            }

            #region IFeatureTableLogManager 成员

            /// <summary>
            /// Turns every row of the snapshot from QuerySnapshot into features, taking geometry
            /// from the GEOOBJ column and attributes from attrFieldNames.
            /// </summary>
            public List<Feature> QuerySnapshotObjects(int snapShotId, string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null)
            {
                MemoryDataTable snapShotTable = QuerySnapshot(snapShotId);
                return Ralrarix.GeoData.DbSpatial.FeatureTablePersist.LoadArray(snapShotTable.Rows, attrFieldNames, "GEOOBJ");
            }

            /// <summary>
            /// The interface members are explicit and forward to the base-class methods of the same
            /// name; the outer class calls them through its interface-typed field.
            /// </summary>
            void IFeatureTableLogManager.PushAddItem(int no)
            {
                base.PushAddItem(no);
            }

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
