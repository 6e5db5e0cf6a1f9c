/*
 * FeatureSet is a facade that hands every read and write to one private feature storage chosen in
 * Create. That storage is either a table service or an in-memory table keyed on GEONO, and it sits
 * on a geometry storage. Adding a feature stores its geometry at once and takes the new geometry
 * number as the feature number. The attribute row is stamped with that number and queued, and it
 * is only written on Commit, after the geometries are committed. The set's type is kept as a small
 * config record in the simple storage given to Load. It is saved on Commit only once Load has
 * supplied that storage.
 */
using Ralrarix.Database;
using Ralrarix.Database.Memory;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// Serialized form of the set's settings; the FeatureSetType is stored as its int value.
    /// </summary>
    public class FeatureSetConfig
    {
        public int Type;
    }

    public class FeatureSet : INameObject
    {
        public event EventHandler<TypedEventArgs<List<int>>> AddFeatureCompleted;
        public event EventHandler<OperationEventArgs> ModifyFeatureCompleted;
        public event EventHandler<OperationEventArgs> DeleteFeatureCompleted;
        public event EventHandler<TypedEventArgs<List<Feature>>> SearchFeatureCompleted;
        public event EventHandler<TypedEventArgs<MemoryDataTable>> SearchFeatureDataSetCompleted;

        private IFeatureStorage _featureStorage;

        /// <summary>
        /// Assigned only by Create, so a set built with the public constructor has none, and Load
        /// then skips geometry persistence.
        /// </summary>
        private IGeometryStorage _geomeryStorage;
        /// <summary>
        /// Null until Load is called; SaveConfig and LoadConfig do nothing while it is null.
        /// </summary>
        private ISimpleStorage _simpleStorage;

        private const string _featureSetConfigName = "featureSetConfig";

        /// <summary>
        /// Overwritten by Create and again by any config read in Load.
        /// </summary>
        private FeatureSetType _type = FeatureSetType.GeoSet;

        public FeatureSet(IFeatureStorage featureStorage)
        {
            _featureStorage = featureStorage;
        }
        private void SetGeometryStroage(IGeometryStorage geomeryStorage)
        {
            _geomeryStorage = geomeryStorage;
        }
        /// <summary>
        /// Example: Create("roads") with no other arguments uses a new MemoryGeometryStorage and a
        /// StorageOnTable over an in-memory table named "roads" keyed on GEONO; passing a
        /// tableService selects StorageOnService instead. Both storages and the set share the same
        /// geometry storage instance.
        /// </summary>
        public static FeatureSet Create(string name, IGeometryStorage geometryStorage = null, IIntKeyTableService tableService= null, FeatureSetType featureSetType = FeatureSetType.GeoSet)
        {
            if (geometryStorage == null)
            {
                geometryStorage = new MemoryGeometryStorage();
            }

            FeatureSet featureSet ;
            if (tableService != null)
            {
                featureSet = new FeatureSet(new StorageOnService(name, geometryStorage, tableService));
            }
            else
            {
                featureSet = new FeatureSet(new StorageOnTable(name, geometryStorage, IntKeyMemoryTable.Create(name, FeatureTableFieldNames.NO, null,null)));
            }
           

            featureSet._type =featureSetType;
            featureSet.SetGeometryStroage(geometryStorage);
            return featureSet;
        }

        public IGeometryStorage GeomeryStorage { get { return _geomeryStorage; } }

        public FeatureSetType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// The setter discards values, so the name stays fixed at whatever the storage was created
        /// with.
        /// </summary>
        public string Name { get { return _featureStorage.Name; } set { } }

        /// <summary>
        /// Bounds and Count come from the geometry storage, so features whose attribute rows are
        /// still queued are already counted.
        /// </summary>
        public Rect Bounds { get { return _featureStorage.Bounds; } }
        public int Count { get { return _featureStorage.Count; } }

        public int CoordType
        {
            get { return _featureStorage.CoordType; }
            set { _featureStorage.CoordType = value; }
        }


        /// <summary>
        /// The storages build the result from the geometry alone: attrFieldNames is not used and
        /// the returned Feature has no Attrs. Returns null when no geometry has that number.
        /// </summary>
        public Feature this[int no, string[] attrFieldNames = null]
        {
            get { return _featureStorage[no, attrFieldNames]; }
        }

        public Feature GetByUuid(string uuid, string[] attrFieldNames = null)
        {
            return _featureStorage.GetByUuid(uuid, attrFieldNames);
        }

        /// <summary>
        /// Numbers with no feature are skipped, so the result can be shorter than nos and positions
        /// need not line up. Example: nos [3, 7, 9] with 7 absent gives two features.
        /// </summary>
        public List<Feature> GetFeatures(List<int> nos, string[] attrFieldNames = null)
        {
            var features = new List<Feature>();
            foreach (var no in nos)
            {
                var feature = _featureStorage[no, attrFieldNames];
                if (feature != null)
                {
                    features.Add(feature);
                }
            }
            return features;
        }

        /// <summary>
        /// Same skipping rule as GetFeatures, keyed by uuid.
        /// </summary>
        public List<Feature> GetFeaturesByUuid(List<string> uuids, string[] attrFieldNames = null)
        {
            var features = new List<Feature>();
            foreach (var uuid in uuids)
            {
                var feature = _featureStorage.GetByUuid (uuid, attrFieldNames);
                if (feature != null)
                {
                    features.Add(feature);
                }
            }
            return features;
        }

       
        /// <summary>
        /// Returns the new number, or 0 when the feature or its geometry is null or the geometry
        /// storage returns a number of 0 or less. Attribute rows reach the table only on Commit.
        /// </summary>
        public int Add(Feature feature)
        {
            return _featureStorage.Add(feature);
        }
        /// <summary>
        /// The result has one entry per input feature, in order, with 0 for each rejected feature.
        /// </summary>
        public List<int> AddArray(List<Feature> features)
        {
            var nos = new List<int>();
            foreach (var feature in features)
            {
                nos.Add(_featureStorage.Add(feature));
            }
            return nos;
        }

        public bool Modify(Feature feature)
        {
            return _featureStorage.Modify(feature);
        }
        /// <summary>
        /// Returns true whenever the list is non-empty, whatever each Modify reported; an empty
        /// list gives false. ModifyTemplates, ModifyAttrs and DeleteArray follow the same rule.
        /// </summary>
        public bool ModifyArray(List<Feature> features)
        {
            foreach (var feature in features)
            {
                _featureStorage.Modify(feature);
            }
            return features.Count > 0;
        }
        public bool ModifyTemplate(int no, string templateValue)
        {
            return _featureStorage.ModifyTemplate(no, templateValue);
        }
        public bool ModifyTemplates(List<int> nos, string templateValue)
        {
            foreach (var no in nos)
            {
                _featureStorage.ModifyTemplate(no, templateValue);
            }
            return nos.Count > 0;
        }

        public bool ModifyAttr(int no, DataRowEdit attrDataRow)
        {
            return _featureStorage.ModifyAttr(no, attrDataRow);
        }
        /// <summary>
        /// The same attrDataRow is applied to every number in the list.
        /// </summary>
        public bool ModifyAttrs(List<int> nos, DataRowEdit attrDataRow)
        {
            foreach (var no in nos)
            {
                _featureStorage.ModifyAttr(no, attrDataRow);
            }
            return nos.Count > 0;
        }

        /// <summary>
        /// Removes the geometry and the attribute row, and drops any queued add with that number so
        /// that Commit does not write it back.
        /// </summary>
        public bool Delete(int no)
        {
            return _featureStorage.Delete(no);

        }
        public bool DeleteArray(List<int> nos)
        {
            foreach (var no in nos)
            {
                _featureStorage.Delete(no);
            }
            return nos.Count > 0;
        }

        public void Clear()
        {
            _featureStorage.Clear();
        }

        public List<Feature> SearchRect(Rect range, string[] attrFields = null)
        {
            return _featureStorage.SearchRect(range, attrFields);
        }

        public List<Feature> Search(string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFields = null)
        {
            return _featureStorage.Search(sqlWhere, spatialConditions, attrFields);
        }
        public MemoryDataTable SearchDataSet(string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFields = null)
        {
            return _featureStorage.SearchDataSet(sqlWhere, spatialConditions, attrFields);
        }

        /// <summary>
        /// Config is saved first, and only if Load has set a simple storage. The storage then
        /// commits geometries before it flushes queued attribute rows.
        /// </summary>
        public void Commit()
        {
            SaveConfig();
            _featureStorage.Commit();
        }

       
        /// <summary>
        /// Call this before Commit if the type is to be persisted. A stored config replaces the
        /// current type before the geometry storage loads, provided that storage implements
        /// ISimpleStoragePersist.
        /// </summary>
        public void Load(ISimpleStorage simpleStorage)
        {
            _simpleStorage = simpleStorage;
            LoadConfig();

            var persist = _geomeryStorage as ISimpleStoragePersist;
            if (persist != null)
            {
                persist.Load(_simpleStorage);
            }

        }


        #region Config

        /// <summary>
        /// Writes under the "featureSetConfig" key and overwrites any earlier config there.
        /// </summary>
        private void SaveConfig()
        {
            if (_simpleStorage == null)
            {
                return;
            }

            var buffer = ConfigToBytes();
            if (buffer != null)
            {
                _simpleStorage.WriteData(_featureSetConfigName, buffer);
            }
        }

        /// <summary>
        /// A missing entry leaves the type set by Create unchanged.
        /// </summary>
        private void LoadConfig()
        {
            if (_simpleStorage == null)
            {
                return;
            }
            var buffer = _simpleStorage.ReadData(_featureSetConfigName);
            if (buffer != null)
            {
                SetConfigFromBytes(buffer);
            }
        }

        private FeatureSetConfig GetConfig()
        {
            return new FeatureSetConfig ()
            {
                Type = (int)Type,
            };
        }

        private void SetConfig(FeatureSetConfig config)
        {
            if (config == null)
            {
                return;
            }

            // Enum casts are not validated, so a stored int with no matching FeatureSetType is
            // kept as it is.
            _type = (FeatureSetType)config.Type;

        }

        private byte[] ConfigToBytes()
        {
            var config = GetConfig();
            return ObjectSerializeHelper.ToBytes(config);
        }

        private void SetConfigFromBytes(byte[] configBytes)
        {
            // If deserializing gives null, the current type is kept.
            var config = ObjectSerializeHelper.FromBytes<FeatureSetConfig>(configBytes);
            if (config != null)
            {
                SetConfig(config);
            }
        }
    
        #endregion


        #region StorageOnService
        /// <summary>
        /// StorageBase holds the read side shared by both storages. Bounds, Count and CoordType
        /// come from the geometry storage, and features are built from geometries alone, with no
        /// attributes.
        /// </summary>
        private class StorageBase : NameObject
        {
            public StorageBase(string name,IGeometryStorage geometryStorage)
	        {
                Name = name;
                _geomeryStorage = geometryStorage;
            }

            protected IGeometryStorage _geomeryStorage;
            public IGeometryStorage GeomeryStorage { get { return _geomeryStorage; } }
            public Rect Bounds { get { return _geomeryStorage.Bounds; } }
            public int Count { get { return _geomeryStorage.Count; } }

            public int CoordType { get { return _geomeryStorage.CoordType; } set { _geomeryStorage.CoordType = value; } }

            public bool IsReadOnly
            {
                get { return false; }
            }

            public Feature this[int no, string[] attrFieldNames = null]
            {
                get
                {
                    var geometry = _geomeryStorage[no];
                    if (geometry == null)
                    {
                        return null;
                    }

                    // The Feature constructor copies the geometry's number into No.
                    return new Feature(geometry);
                }
            }

            public Feature GetByUuid(string uuid, string[] attrFieldNames = null)
            {
                throw new NotImplementedException();
            }

            public List<Feature> SearchRect(Rect range, string[] attrFields)
            {
                // Every geometry the range search returns is wrapped in an attribute-less Feature,
                // in the order returned.
                var geometries = _geomeryStorage.Search(range);
                var features = new List<Feature>();
                foreach (var geometry in geometries)
                {
                    features.Add(new Feature(geometry));
                }
                return features;
            }

            public List<Feature> Search(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields)
            {
                return new List<Feature>();
            }

            public MemoryDataTable SearchDataSet(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields)
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps attribute rows in a table service, in the table named after this storage and keyed
        /// by GEONO.
        /// </summary>
        private class StorageOnService : StorageBase, IFeatureStorage
	    {
            private IIntKeyTableService _tableService;
            private string _keyFieldName;
            /// <summary>
            /// Added features whose attribute rows have not yet been sent; they are flushed and
            /// cleared by Commit and pruned by Delete.
            /// </summary>
            private List<Feature> _featuresToAdd = new List<Feature>();

            public StorageOnService(string name,IGeometryStorage geometryStorage,IIntKeyTableService tableService): base(name,geometryStorage)
            {
                _tableService = tableService;
                _keyFieldName = FeatureTableFieldNames.NO;
            }


            /// <summary>
            /// The geometry is stored at once. Its number is stamped into Attrs so the table row
            /// key matches it: if the geometry storage returns 12, Attrs["GEONO"] becomes 12 and 12
            /// is returned. Features without Attrs are still queued but add nothing at commit.
            /// </summary>
            public int Add(Feature feature)
            {
                if (feature == null || feature.Geometry == null)
                {
                    return 0;
                }

                var geoNo = _geomeryStorage.Add(feature.Geometry);
                if (geoNo <= 0)
                {
                    return 0;
                }

                if (feature.Attrs != null)
                {
                    feature.Attrs[_keyFieldName] = geoNo;
                }

                _featuresToAdd.Add(feature);

                return geoNo;
            }

            /// <summary>
            /// All queued rows go in one AddRows call, which is made even if no queued feature had
            /// Attrs. The queue is then emptied.
            /// </summary>
            private void CommitFeatureAttrs()
            {
                if (_featuresToAdd.Count > 0)
                {
                    var attrDataRows = new List<DataRowEdit>();
                    foreach (var addedFea in _featuresToAdd)
                    {
                        if (addedFea.Attrs != null)
                        {
                            attrDataRows.Add(addedFea.Attrs);
                        }
                    }
                    _tableService.AddRows(Name, attrDataRows);

                    _featuresToAdd.Clear();
                }
            }

            /// <summary>
            /// Returns true for any non-null feature with a geometry, whatever the geometry storage
            /// or table service reports.
            /// </summary>
            public bool Modify(Feature feature)
            {
                if (feature == null || feature.Geometry == null)
                {
                    return false;
                }

                _geomeryStorage.Modify(feature.Geometry);

                if (feature.Attrs != null)
                {
                    // Rows are matched on feature.No, not on the GEONO value inside Attrs, so No
                    // must hold the stored number.
                    _tableService.ModifyRows(Name, _keyFieldName, new List<int>() { feature.No }, feature.Attrs);
                }
                return true;
            }

            public bool ModifyTemplate(int no, string templateValue)
            {
                throw new NotImplementedException();
            }
            public bool ModifyAttr(int no, DataRowEdit attrDataRow)
            {
                return _tableService.ModifyRows(Name, _keyFieldName, new List<int>() { no }, attrDataRow); ;
            }
            public bool Delete(int no)
            {
                _geomeryStorage.Delete(no);
                _tableService.RemoveRows(Name, _keyFieldName, new List<int>() { no });
                // A queued feature whose stamped GEONO equals no is dropped. Example: after Add
                // returns 12, Delete(12) before Commit removes that pending row.
                _featuresToAdd.RemoveAll(f => f.Attrs != null && Convert.ToInt32(f.Attrs[_keyFieldName]) == no);
                return true;
            }

            /// <summary>
            /// Geometries are committed before attribute rows are flushed.
            /// </summary>
            public void Commit()
            {
                _geomeryStorage.Commit();
                CommitFeatureAttrs();
            }

            /// <summary>
            /// Clears the geometries, then commits, so any queued attribute rows are still sent to
            /// the table service.
            /// </summary>
            public void Clear()
            {
                _geomeryStorage.Clear();
                Commit();
            }
        }
        #endregion


        #region  StorageOnTable
        /// <summary>
        /// Follows the same add, queue and commit flow as StorageOnService, but writes attribute
        /// rows to an in-memory table keyed by GEONO.
        /// </summary>
        private class StorageOnTable : StorageBase, IFeatureStorage
        {
            private IntKeyMemoryTable _table;
            private string _keyFieldName;
            private List<Feature> _featuresToAdd = new List<Feature>();

            public StorageOnTable(string name, IGeometryStorage geometryStorage, IntKeyMemoryTable tableService)
                : base(name, geometryStorage)
            {
                _table = tableService;
                _keyFieldName = FeatureTableFieldNames.NO;
            }


            public int Add(Feature feature)
            {
                if (feature == null || feature.Geometry == null)
                {
                    return 0;
                }

                var geoNo = _geomeryStorage.Add(feature.Geometry);
                if (geoNo <= 0)
                {
                    return 0;
                }

                if (feature.Attrs != null)
                {
                    feature.Attrs[_keyFieldName] = geoNo;
                }

                _featuresToAdd.Add(feature);

                return geoNo;
            }

            private void CommitFeatureAttrs()
            {
                if (_featuresToAdd.Count > 0)
                {
                    var attrDataRows = new List<DataRowEdit>();
                    foreach (var addedFea in _featuresToAdd)
                    {
                        if (addedFea.Attrs != null)
                        {
                            attrDataRows.Add(addedFea.Attrs);
                        }
                    }
                    // Rows are added one by one in the order they were queued.
                    foreach (var d in attrDataRows)
                    {
                        _table.AddRow(d);
                    }
                          
                 

                    _featuresToAdd.Clear();
                }
            }

            public bool Modify(Feature feature)
            {
                if (feature == null || feature.Geometry == null)
                {
                    return false;
                }

                _geomeryStorage.Modify(feature.Geometry);

                if (feature.Attrs != null)
                {
                    // The row is looked up by feature.No as its integer key.
                    _table.ModifyRow(feature.No, feature.Attrs);
                }
                return true;
            }

            public bool ModifyTemplate(int no, string templateValue)
            {
                throw new NotImplementedException();
            }
            public bool ModifyAttr(int no, DataRowEdit attrDataRow)
            {
                return _table.ModifyRow(no, attrDataRow);
            }
            public bool Delete(int no)
            {
                _geomeryStorage.Delete(no);
                // Removes the row whose key is no; any queued add with that key is pruned on the
                // next line.
                _table.RemoveRow(no);
                _featuresToAdd.RemoveAll(f => f.Attrs != null && Convert.ToInt32(f.Attrs[_keyFieldName]) == no);
                return true;
            }

            public void Commit()
            {
                _geomeryStorage.Commit();
                CommitFeatureAttrs();
            }

            public void Clear()
            {
            }
        }
        #endregion
    }
}
