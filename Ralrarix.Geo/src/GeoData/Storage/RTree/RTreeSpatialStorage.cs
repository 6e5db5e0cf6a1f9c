/*
 * Stores geometries under a spatial R-tree index kept in a key-value storage. Each geometry gets a
 * 1-based temporary number, and _no2Store maps that number to a handle that packs a leaf node
 * number and a branch index. The serialized bytes sit in a Package keyed by that leaf's node
 * number; an ObjectCache loads and evicts packages by calling back into LoadObject and
 * ReleaseObject here. Load must run first to set the simple storage and read config, mapping and
 * index, and Commit writes dirty packages, then config, mapping and index. An insert can move
 * existing branches, so CreateItem applies the index's insert mapping to move bytes between
 * packages and rewrite handles, while removed items keep their branch and bytes but get mapping 0,
 * which reads, searches and enumerations skip.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Memory;
using Ralrarix.Kernel.Mat;
using Ralrarix.Kernel.Storage;


namespace Ralrarix.GeoData.Storage.RTree
{
    /// <summary>
    /// GeoData空间索引，采用R树索引，
    /// 几何元素放入文件中的Package（打包），打包的内容与索引的块一一对应
    /// 几何元素没有直接存储的相应的R树节点ID，而是存储了一个临时ID，由临时ID到R树节点ID经过映射关系获取
    /// </summary>
    public class RTreeSpatialStorage : IGeometryStorage, IStorageRoot, ISimpleStoragePersist, IBlockSpatialIndex,
        IObjectLoader<int, RTreeSpatialStorage.Package>
    {
        /// <summary>
        /// R树的配置信息
        /// </summary>
        const string NameIndexConfig = "indexConfig";

        /// <summary>
        /// R树的结构信息(指结点ID)
        /// </summary>
        const string NameIndexData = "indexData";

        /// <summary>
        /// 系统存储配置信息
        /// </summary>
        const string NameRtreeConfig = "rtreeConfig";

        /// <summary>
        /// 记录GeoNo->RTreeID映射信息
        /// </summary>
        const string NameRtreeMappingData = "rtreeMappingData";

        /// <summary>
        /// 保存打包信息（打包的数据）
        /// </summary>
        const string NamePackageVersionData = "packageVersionData";

        /// <summary>
        /// Set by Load or Save; every persisted entry lives here: the five named keys above and one
        /// entry per package under its node number. It stays null until Load runs, so Load must
        /// come before any call that reads it.
        /// </summary>
        private ISimpleStorage _simpleStorage;

        /// <summary>
        /// Builds no state; the index, package cache and mapping are created by Load (through
        /// InitCommonVar) or by SetRTreeIndexParam.
        /// </summary>
        public RTreeSpatialStorage()
        {

        }

        /// <summary>
        /// Returns the current index object; SetRTreeIndexParam, Load, Clear and Close replace it,
        /// so a reference taken earlier then no longer belongs to this storage.
        /// </summary>
        public RTreeIndex RTreeIndex
        {
            get { return _index; }
        }

        /// <summary>
        /// One package holds the serialized geometries of one leaf block; the key is the branch
        /// index inside that block.
        /// </summary>
        internal class Package
        {
            /// <summary>
            /// Set by LoadPackage after construction; it is both the leaf node number and, as a
            /// decimal string, the storage key, and SavePackage never writes Id 0.
            /// </summary>
            public int Id;                          //分块的N编号，该分块的编号
            /// <summary>
            /// Must be set before Load or Save, because it decides whether the package version is
            /// part of the stream, e.g. at 1 the stream starts with the version, at 0 it starts
            /// with the entry count.
            /// </summary>
            public int FatherStorageVersion;        //Package所在数据源的版本，该版本决定了Package的读取方式
            private Hashtable<int, byte[]> _datas;  //分块中的数据，key为store编号（每个分块内的store从0开始进行编号）
            /// <summary>
            /// True after SetData or an effective RemoveData, false after Load or Save; SavePackage
            /// writes only modified packages, so evicting an unchanged one writes nothing.
            /// </summary>
            private bool _modified;
            /// <summary>
            /// Raised once per SetData and per effective RemoveData; it is persisted only when
            /// FatherStorageVersion is 1 or more, otherwise it starts at 0 for each loaded package.
            /// </summary>
            private int version;                    // package 版本

            internal Package()
            {
                // A new package starts empty and unmodified, so one created for a missing key is
                // not saved until data is set into it.
                _datas = new Hashtable<int, byte[]>(10007);
				_modified = false;
            }

            internal bool IsModified
            {
                get { return _modified; }
            }

            /// <summary>
            /// Exposes the table's own key set; CreateItem enumerates it to copy a staging package
            /// into its destination.
            /// </summary>
            internal IEnumerable<int> Keys
            {
                get
                {
                    return _datas.Keys;
                }
            }

            internal void SetData(int no, byte[] data)
            {
                //没数据就直接返回
                if (data == null)
                {
                    return;
                }

                //复制data内的内容
                byte[] newData = new byte[data.Length];
                Buffer.BlockCopy(data, 0, newData, 0, data.Length);

                // A copy is stored, so later changes to the caller's array do not reach the
                // package; a null data is ignored and leaves any old entry unchanged.
                _datas[no] = newData;   //data有被托管，可能会被操作
                // Every stored entry raises the version, even when the new bytes equal the old
                // ones.
                IncVersion();
				_modified = true;
            }

            internal void RemoveData(int no)
            {
                // Removing an absent key changes neither the modified flag nor the version.
                if (_datas.ContainsKey(no))
                {
                    _datas.Remove(no);
					_modified = true;
                    IncVersion();
                }
            }

            /// <summary>
            /// Returns the stored array itself, not a copy, so changing it alters the package
            /// without setting the modified flag.
            /// </summary>
            internal byte[] GetData(int no)
            {
                if (_datas.ContainsKey(no))
                    return _datas[no];

                return null;
            }

            /// <summary>
            /// A missing key and a null entry both give 0, the same as an empty array.
            /// </summary>
            internal int GetDataSize(int no)
            {
                if (_datas.ContainsKey(no))
                {
                    byte[] data = _datas[no];
                    if (data != null)
                        return data.Length;

                    return 0;
                }

                return 0;
            }

            /// <summary>
            /// Reads the layout Save writes: an optional int32 version, an int32 count, then count
            /// pairs of int32 key and byte array; a repeated key keeps its last value.
            /// </summary>
            internal void Load(Stream stream)
            {
                GeoBinaryReader reader = new GeoBinaryReader(stream);

                // The loaded table replaces the pre-sized one with a default-sized table.
                _datas = new Hashtable<int, byte[]>();

                //版本比较高
                if (FatherStorageVersion >= 1)
                    version = reader.ReadInt32();

                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int id = reader.ReadInt32();
                    byte[] data = reader.ReadByteArray();

                    _datas[id] = data;
                }
				// Freshly loaded data counts as unchanged, so the package is written back only
				// after a later edit.
				_modified = false;
            }

            /// <summary>
            /// FatherStorageVersion must match the value used by the reader, since it alone decides
            /// whether the version field is present.
            /// </summary>
            internal void Save(Stream stream)
            {
                GeoBinaryWriter writer = new GeoBinaryWriter(stream);

                //版本比较高
                if (FatherStorageVersion >= 1)
                    writer.Write(version);

                // Null entries are skipped, so the count is computed first to match the number of
                // records written below.
                int count = 0;
                foreach (int no in _datas.Keys)
                {
                    if (_datas[no] != null)
                        count++;
                }

                writer.Write(count);

                foreach (int no in _datas.Keys)
                {
                    byte[] data = _datas[no];
                    if (data != null)
                    {
                        writer.Write(no);
                        writer.WriteByteArray(data);
                    }
                }

				// Clearing the flag means a package saved on commit is not written again on
				// eviction unless it changes in between.
				_modified = false;
            }

            /// <summary>
            /// Counts the edits since the package was created or since the version field was last
            /// loaded.
            /// </summary>
            public int Version { get { return version; } }
            private void IncVersion()
            {
                version++;
            }
        }

        /// <summary>
        /// Unlike ResetMemoryStorage, the index is built with the given sizes; _simpleStorage,
        /// _version and _coordType are left as they are and nothing is read from storage.
        /// </summary>
        public void SetRTreeIndexParam(int middleCount, int leafCount, int maxNodeSize)
        {
            // Resets all in-memory state for a new empty index; anything not yet committed is
            // dropped.
            ClearCache();
            _packageSets = new ObjectCache<int, Package>(this);
            _index = new RTreeIndex(middleCount, leafCount, maxNodeSize);
            _no2Store = new List<int>();
            // Temporary numbers start at 1 because 0 marks "no item" throughout, and number n
            // lives at _no2Store[n - 1].
            _nextNo = 1;
        }

        /// <summary>
        /// Builds empty in-memory state with a default-sized index; InitCommonVar and Clear use it.
        /// </summary>
        private void ResetMemoryStorage()
        {
            ClearCache();
            _packageSets = new ObjectCache<int, Package>(this);
            _index = new RTreeIndex();
            _no2Store = new List<int>();
            _nextNo = 1;
        }

        /// <summary>
        /// Reset comes first so loaded data is not mixed with earlier state, and config is read
        /// before any package because LoadPackage copies _version into each package.
        /// </summary>
        private void InitCommonVar()
        {
            // Version 1 is the default for a new store; a stored config overwrites it in
            // LoadConfig before any package is loaded.
            _version = 1;
            ResetMemoryStorage();

            //加载配置信息
            LoadConfig();
            //加载索引树的配置和数据
            LoadRTreeConfig();
        }

        /// <summary>
        /// The config is applied before the node data; each part is skipped when absent, so a new
        /// store keeps the default index from ResetMemoryStorage.
        /// </summary>
        private void LoadRTreeConfig()
        {
            byte[] config = _simpleStorage.ReadData(NameIndexConfig);
            if (config != null)
            {
                _index.LoadConfig(config);
            }

            byte[] data = _simpleStorage.ReadData(NameIndexData);
            if (data != null)
            {
                Stream stream = new System.IO.MemoryStream(data);
                _index.LoadFromStream(stream);
                stream.Close();
            }
        }

        /// <summary>
        /// Has no read-only check of its own; Commit calls it only when the store is writable.
        /// </summary>
        private void SaveRTreeConfig()
        {
            Stream stream = new MemoryStream();
            _index.SaveToStream(stream);
            byte[] data = GeoBinaryWriter.StreamToBytes(stream);
            _simpleStorage.WriteData(NameIndexData, data);
            stream.Close();

            byte[] config = _index.SaveConfig();
            _simpleStorage.WriteData(NameIndexConfig, config);
        }

        /// <summary>
        /// The format is an int32 count followed by that many int32 handles; position i holds the
        /// handle of number i + 1, and absent data leaves the empty list from ResetMemoryStorage.
        /// </summary>
        private void LoadMappingData()
        {
            byte[] data = _simpleStorage.ReadData(NameRtreeMappingData);
            if (data != null)
            {
                GeoBinaryReader reader = new GeoBinaryReader(new MemoryStream(data));

                int count = reader.ReadInt32();

                _no2Store = new List<int>();
                for (int i = 0; i < count; i++)
                {
                    int no = reader.ReadInt32();
                    _no2Store.Add(no);
                }
            }
        }

        /// <summary>
        /// Writes the whole list, zero entries included, so removed numbers keep their slots and
        /// every later number keeps its position after reload.
        /// </summary>
        private void SaveMappingData()
        {
            if (IsReadOnly)
                return;

            Stream stream = new MemoryStream();
            GeoBinaryWriter writer = new GeoBinaryWriter(stream);

            int count = _no2Store.Count;
            writer.Write(count);

            for (int i = 0; i < _no2Store.Count; i++)
            {
                writer.Write(_no2Store[i]);
            }

            byte[] data = GeoBinaryWriter.StreamToBytes(stream);
            _simpleStorage.WriteData(NameRtreeMappingData, data);
            stream.Close();
        }

        private void LoadConfig()
        {
            byte[] buf = _simpleStorage.ReadData(NameRtreeConfig);
            //如果没有config信息则直接退出
            if (buf == null)
                return;
                        
            //有config信息则获取
            RTreeSpatialStorageConfig config = ObjectSerializeHelper.FromBytes<RTreeSpatialStorageConfig>(buf);

            // A null result from deserialization keeps the defaults but still goes on to load the
            // mapping.
            if (config != null)
            {
                InitFromConfig(config);
            }

            // The mapping is only loaded when a config exists, so a store without config starts
            // with an empty mapping even if mapping data is present.
            LoadMappingData();
        }

        /// <summary>
        /// _nextNo is saved with the version and coordinate type, so numbers already handed out are
        /// not reused after reload.
        /// </summary>
        private void SaveConfig()
        {
            if (IsReadOnly)
                return ;

            RTreeSpatialStorageConfig config = new RTreeSpatialStorageConfig();
            InitConfig(config);

            byte[] buf = ObjectSerializeHelper.ToBytes(config);
            _simpleStorage.WriteData(NameRtreeConfig, buf);

            SaveMappingData();
        }

        /// <summary>
        /// Mirrors InitConfig field by field, so a saved config reads back the same three values.
        /// </summary>
        private void InitFromConfig(RTreeSpatialStorageConfig config)
        {
            this._version = config.Version;
            this._nextNo = config.NextNo;
            this._coordType = config.CoordType;
        }

        private void InitConfig(RTreeSpatialStorageConfig config)
        {
            config.Version = _version;
            config.NextNo = _nextNo;
            config.CoordType = _coordType;
        }



        /// <summary>
        /// 从存储文件中重新加载package
        /// </summary>
        /// <param name="packageNo"></param>
        /// <returns></returns>
        private Package LoadPackage(int packageNo, bool readOnly)
        {
            // The key is the node number in decimal, e.g. node 12 gives "12", which cannot clash
            // with the five non-numeric named keys.
            String name = packageNo.ToString();
            byte[] data = _simpleStorage.ReadData(name);

            if (data != null)
            {
                MemoryStream memStream = new MemoryStream(data);

                Package package = new Package();
				
                //赋值Package的版本号和FatherStorage的版本号进行匹配，证明和FatherStorage是对应的关系
				//FatherStorage是由Commit进行保存的，而这里加载的是Package，这样保证了Package和FatherStorage是一组对应的存储数据（commit之后）
                package.FatherStorageVersion = _version;
                package.Load(memStream);
                package.Id = packageNo;

                return package;
            }
            else if (!readOnly)
            {
                Package package = new Package();
                package.Id = packageNo;
                package.FatherStorageVersion = _version;
                return package;
            }

            // Null is returned only when the entry is missing and the store is read-only.
            return null;
        }

        /// <summary>
        /// 向存储文件保存package
        /// </summary>
        /// <param name="package"></param>
        private void SavePackage(Package package)
        {
            // Package Id 0 is never written, since node number 0 is treated as invalid.
            if (!_simpleStorage.IsReadOnly && package != null &&
                package.IsModified && package.Id > 0)
            {
                String name = package.Id.ToString();

                MemoryStream memStream = new MemoryStream();
                package.Save(memStream);

                byte[] data = memStream.ToArray();
                _simpleStorage.WriteData(name, data);

                memStream.Close();
            }
        }

        /// <summary>
        /// Called by the package cache on a miss; the store's read-only flag decides whether a
        /// missing package is created.
        /// </summary>
        Package IObjectLoader<int, Package>.LoadObject(int key)
        {
            return LoadPackage(key, _simpleStorage.IsReadOnly);
        }

        /// <summary>
        /// Called when the cache drops a package, so its edits are written back before it leaves
        /// memory.
        /// </summary>
        void IObjectLoader<int, Package>.ReleaseObject(int key, Package obj)
        {
            SavePackage(obj);
        }

        /// <summary>
        /// Returns the current value and then advances it, e.g. with _nextNo at 5 it returns 5 and
        /// leaves 6.
        /// </summary>
        private int NextNo()
        {
            return _nextNo++;
        }

        /// <summary>
        /// 根据临时的编号，获取数据在store package里面的编号
        /// </summary>
        /// <param name="id"></param>
        /// <param name="packageNo"></param>
        /// <param name="branchIndex"></param>
        /// <returns></returns>
        private bool ExtractStoreCode(int id, out int packageNo, out int branchIndex)
        {
            // Valid numbers run from 1 to the mapping count, e.g. with 10 entries both 0 and 11
            // fall through to the failure path; this overload never touches packages.
            if (id > 0 && id <= _no2Store.Count)
            {
                // Each entry is a handle packing the leaf node number and the branch index within
                // it; 0 means the item was removed.
                int storeCode = _no2Store[id - 1];
                packageNo = RTreeHandle.GetNodeNo(storeCode);
                branchIndex = RTreeHandle.GetBranchIndex(storeCode);

                // A removed item has handle 0 and so node 0, which this check rejects.
                return packageNo != 0;
            }

            packageNo = branchIndex = 0;    //都初使化为0，0的packageNo和0的branchIndex是非法的

            return false;
        }

        /// <summary>
        /// Unlike the first overload, this one tests the whole handle for 0 before decoding it and
        /// succeeds only when the package is available, so a read-only store without that package
        /// gives false.
        /// </summary>
        private bool ExtractStoreCode(int id, out Package packageSet, out int branchIndex)
        {
            packageSet = null;
            branchIndex = 0;

            if (id > 0 && id <= _no2Store.Count)
            {
                int storeCode = _no2Store[id - 1];

                if (storeCode == 0)
                {
                    packageSet = null;
                    branchIndex = 0;

                    return false;
                }

                int packageNo = RTreeHandle.GetNodeNo(storeCode);
                branchIndex = RTreeHandle.GetBranchIndex(storeCode);

                // The package is loaded through the cache and may be created empty when the store
                // is writable.
                packageSet = this._packageSets.AccessObject(packageNo, true);

                return packageSet != null;
            }

            packageSet = null;
            branchIndex = 0;

            return false;
        }

        /// <summary>
        /// 获取数据在store package一级中的编号
        /// </summary>
        /// <param name="id"></param>
        /// <param name="storeCode"></param>
        /// <returns></returns>
        private bool GetStoreCode(int id, out int storeCode)
        {
            storeCode = 0;

            if (id > 0 && id <= _no2Store.Count)
            {
                // A removed item still returns true here with a code of 0.
                storeCode = _no2Store[id - 1];

                return true;
            }

            return false;
        }

        #region IGeometryStorage

        /// <summary>
        /// Keyed by temporary number; the indexer fills it, and Add, Modify, Delete and
        /// ResetMemoryStorage clear it, so repeated reads return the same Geometry instance.
        /// </summary>
        private Hashtable<int, Geometry> _hashGeometrys = new Hashtable<int, Geometry>(100003);

        /// <summary>
        /// Replaces the storage and reloads all state from it, discarding any in-memory edits made
        /// before.
        /// </summary>
        public void Load(ISimpleStorage simpleStorage)
        {
            _simpleStorage = simpleStorage;

            InitCommonVar();
        }

        /// <summary>
        /// A null argument keeps the current storage; because SavePackage writes only modified
        /// packages, a new storage receives only the packages changed since they were loaded.
        /// </summary>
        public void Save(ISimpleStorage simpleStorage)
        {
            if (simpleStorage != null)
                _simpleStorage = simpleStorage;

            Commit();
        }

        ////////////////////////////////////////////////
        // storage层接口
        #region

        private int GetItemSize(int id)
        {
            // Gives 0 for removed or out-of-range numbers and for packages that are not available.
            Package package;
            int branchIdx;
            if (ExtractStoreCode(id, out package, out branchIdx))
            {
                return package.GetDataSize(branchIdx);
            }

            return 0;
        }


        private Rect GetItemRange(int id)
        {
            int storeCode;
            // An out-of-range number gives a default Rect.
            if (GetStoreCode(id, out storeCode))
            {
                // Passes the whole handle, not only the branch index, to the index.
                return _index.GetBranchRect(storeCode);
            }

            return new Rect();
        }

        /// <summary>
        /// Returns the package's own array, or null for removed, out-of-range or unavailable items.
        /// </summary>
        private byte[] GetItemData(int id)
        {
            Package package;
            int branchIdx;
            if (ExtractStoreCode(id, out package, out branchIdx))
            {
                return package.GetData(branchIdx);
            }

            return null;
        }


        /// <summary>
        /// An insert can split a leaf and move existing branches to other leaves or positions, so
        /// besides storing the new bytes this replays every move the index reports onto the
        /// packages and _no2Store.
        /// </summary>
        public int CreateItem(Rect range, byte[] data)
        {
            // z has to equal Count + 1 for the new item to take the append path below, e.g. with 4
            // entries and _nextNo at 5, key 5 is greater than 4 and its handle lands at position
            // 4, which is number 5.
            int z = NextNo();

            // The index records which temporary numbers it placed or moved during this insert,
            // mapping each number to its new handle; clearing first keeps only this insert's
            // moves.
            _index.ClearInsertMapping();
            _index.Insert(range, z, 0);

            Hashtable<int, int> mapping = _index.GetInsertMapping();
            int id, packageNo, subNo, oldPackageNo, oldSubNo, newSubNo;
            Package sourecePackage = null;
            Package destPackage = null;

            // Moves are applied in ascending number order so each entry is handled once in a fixed
            // order.
            SortedList<int, int> sortedList = new SortedList<int, int>();
            foreach (int no in mapping.Keys)
            {
                sortedList.Add(no, mapping[no]);
            }
            foreach (int no in sortedList.Keys)
            {
                id = sortedList[no];
                packageNo = RTreeHandle.GetNodeNo(id);
                newSubNo = RTreeHandle.GetBranchIndex(id);

                byte[] sourcedata = null;

                // Negative keys in the mapping do not name items and are skipped.
                if (no < 0)
                    continue;

                //插入新增
                if (no > _no2Store.Count)
                {
                    // A number beyond the list is new and its handle is appended, so its position
                    // matches its number only when it is exactly Count + 1.
                    Package package = _packageSets.AccessObject(packageNo, true);
                    _no2Store.Add(id);
                    if (package != null)
                    {
                        // The node's data size grows by the new bytes so that it tracks what its
                        // package holds.
                        RTreeNode node = _index.GetNode(packageNo);

                        package.SetData(newSubNo, data);
                        if (node != null && data != null)
                            node.ModifyDataSize(data.Length);
                    }
                }
                else  //发生调整
                {
                    // The old handle is read before position no - 1 is overwritten below.
                    int oldId = _no2Store[no - 1];
                    // 已删除的对象(存储编号为0)不随分裂调整, 保持删除
                    if (oldId == 0)
                        continue;
                    oldPackageNo = RTreeHandle.GetNodeNo(oldId);
                    oldSubNo = RTreeHandle.GetBranchIndex(oldId);

                    Package oldPackage = _packageSets.AccessObject(oldPackageNo, true);
                    sourcedata = oldPackage.GetData(oldSubNo);

                    int size = oldPackage.GetDataSize(oldSubNo);

                    //跨节点调整
                    if (oldPackageNo != packageNo)
                    {
                        // For a move between leaves the bytes are copied into the new package and
                        // removed from the old one, and the size moves with them, e.g. a 200-byte
                        // item adds 200 to the new node and takes 200 from the old.
                        Package package = _packageSets.AccessObject(packageNo, true);
                        RTreeNode node = null;
                        if (package != null)
                        {
                            node = _index.GetNode(packageNo);
                            package.SetData(newSubNo, sourcedata);
                            if (node != null)
                                node.ModifyDataSize(size);
                        }

                        oldPackage.RemoveData(oldSubNo);
                        node = _index.GetNode(oldPackageNo);
                        if (node != null)
                            node.ModifyDataSize(-size);
                    }
                    // 节点内发生调整
                    else if (oldPackageNo == packageNo && oldSubNo != newSubNo)
                    {
                        // Within one leaf, branches can be permuted, e.g. 2 and 3 swap; writing
                        // 2's bytes to slot 3 at once would overwrite 3 before it is read, so
                        // moved bytes are staged in a separate package and copied in at the end.
                        if (sourecePackage == null)
                        {
                            sourecePackage = new Package();
                        }
                        // Only the last package with an in-leaf move is recorded, and every staged
                        // entry is copied into it.
                        destPackage = oldPackage;

                        oldPackage.RemoveData(oldSubNo);
                        sourecePackage.SetData(newSubNo, sourcedata);
                    }

					// The mapping gets the new handle whether or not the data moved.
					_no2Store[no - 1] = id;
                }
            }

            // The staged entries go in after all old slots were cleared, so each moved item ends
            // up at its new branch index.
            if (sourecePackage != null && destPackage != null)
            {
                foreach (int subid in sourecePackage.Keys)
                {
                    byte[] subdata = sourecePackage.GetData(subid);
                    destPackage.SetData(subid, subdata);
                }
            }

            //将数据存入 package
            return z;
        }

        /// <summary>
        /// Same procedure as CreateItem, but with a caller-given number instead of a fresh one.
        /// </summary>
        private void InsertItem(int geoNo, Rect range, byte[] data)
        {
            //清空调动Map
            _index.ClearInsertMapping();

            //添加数据到索引中
            _index.Insert(range, geoNo, 0);

            //获取新增/调整map,里面有数据就证明有调整
            Hashtable<int, int> mapping = _index.GetInsertMapping();

            #region 数据调整操作

            //id为插入的RTreeId(map内的值),packageNo为PackageId，subNo为Package内的索引
            //newSubNo 为新Package内的索引
            int id, packageNo, subNo, oldPackageNo, oldSubNo, newSubNo;

            //源Package,目标Package
            Package sourecePackage = null;
            Package destPackage = null;

            //将插入所生成的_ID的value排序后赋值到SortedList中
            SortedList<int, int> sortedList = new SortedList<int, int>();
            foreach (int no in mapping.Keys)
            {
                sortedList.Add(no, mapping[no]);
            }

            // Each moved number is handled as in CreateItem, with geoNo in place of a fresh
            // number.
            foreach (int no in sortedList.Keys)
            {
                id = sortedList[no];
                packageNo = RTreeHandle.GetNodeNo(id);  //插入后的RTreeNodeF的编号
                newSubNo = RTreeHandle.GetBranchIndex(id);  //以packageNo为编号的Package里面的索引

                byte[] subData = null;

                if (no < 0)
                    continue;

                //插入新增
                //插入的对象为Package里面数据的最后一个则判定为发生了_ID的变动，插入的对象不是最后一个则是调整操作
                if (no > _no2Store.Count) //这里证明是对最后一个Package的修改
                {
                    //创建Package，将新输入的数据添加到Package的尾部中
                    Package package = _packageSets.AccessObject(packageNo, true);
                    // geoNo lines up with its position only if it equals Count + 1, e.g. with 7
                    // entries only number 8 is appended in the right slot.
                    _no2Store.Add(id);
                    if (package != null)
                    {
                        RTreeNode node = _index.GetNode(packageNo); //获取以packageNo为编号的RTreeNodeF

						//设置数据，并更改package的数据标致
                        package.SetData(newSubNo, data);
                        //更改Node的数据大小
						if (node != null && data != null)
							node.ModifyDataSize(data.Length);
                    }
                }

                else  //发生调整  对已有的Package进行操作
                {
                    int oldId = _no2Store[no - 1];
                    // 已删除的对象(存储编号为0)不随分裂调整, 保持删除
                    if (oldId == 0)
                        continue;
                    oldPackageNo = RTreeHandle.GetNodeNo(oldId);
                    oldSubNo = RTreeHandle.GetBranchIndex(oldId);//获取到以oldPackageNo为编号的Package内的索引

                    Package oldPackage = _packageSets.AccessObject(oldPackageNo, true);//获取到old的Package
                    subData = oldPackage.GetData(oldSubNo);//获取到Old Package的数据
                    int size = oldPackage.GetDataSize(oldSubNo);//获取到Old Package的数据大小
                    
                    //跨节点调整
                    if (oldPackageNo != packageNo)
                    {
                        Package package = _packageSets.AccessObject(packageNo, false); //以新的编号获取到Package
                        RTreeNode node = null;
                        if (package != null)
                        {
                            node = _index.GetNode(packageNo); //获取到以packageNo为编号的RTreeNode
                            package.SetData(newSubNo, subData); //将数据设置到新的Package中
                            if (node != null)
                                node.ModifyDataSize(size); //更改到RTreeNode中的数据大小
                        }
                        oldPackage.RemoveData(oldSubNo);//清除old Package的数据信息
                        node = _index.GetNode(oldPackageNo);//获取到以oldPackageNo为编号的RTreeNode
                        if (node != null)
                            node.ModifyDataSize(-size); //对于离开的节点，node的Package的大小是少掉oldPackage的大小
                    }
                    // 节点内发生调整
                    else if (oldPackageNo == packageNo && oldSubNo != newSubNo)
                    {
                        if (sourecePackage == null)
                        {
                            sourecePackage = new Package();
                        }
                        destPackage = oldPackage;

                        oldPackage.RemoveData(oldSubNo);
                        sourecePackage.SetData(newSubNo, subData);
                    }

                    //将最开始的第一个存储数据原本对应的ID设置为新的ID
					_no2Store[no - 1] = id;

                    oldPackage = null;
                }
            }

            if (sourecePackage != null && destPackage != null)
            {
                foreach (int subid in sourecePackage.Keys)
                {
                    byte[] subData = sourecePackage.GetData(subid);
                    destPackage.SetData(subid, subData);
                }
            }
            #endregion
        }

        private bool ModifyItem(int id, Rect range, byte[] data)
        {
            int packageNo, subNo;

            // The index's stored rectangle is compared with the new one; when they are equal the
            // upward update is skipped.
            Rect oldRange = GetItemRange(id);
            // The rectangle is updated only when it changed; the stored bytes are replaced either
            // way.
            if (!oldRange.Equals(range) &&
                ExtractStoreCode(id, out packageNo, out subNo))
            {
                RTreeNode rTreeNode = _index.GetNode(packageNo);
                rTreeNode.UpdateBranchRectUpward(subNo, range);
            }

            Package package;
            // Gives false for removed or out-of-range numbers or an unavailable package; in the
            // last case the rectangle has already been changed above.
            if (ExtractStoreCode(id, out package, out subNo))
            {
                package.SetData(subNo, data);
                Rect branchRect = _index.GetBranchRect(subNo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the range is checked, so removing the same number twice returns true both times.
        /// </summary>
        private bool RemoveItem(int id)
        {
            if (id > 0 && id <= _no2Store.Count)
            {
                // Removal only zeroes the mapping entry; the index branch and package data stay,
                // and searches and enumeration filter out zero entries.
                _no2Store[id - 1] = 0;

                return true;
            }

            return false;
        }


        /// <summary>
        /// Results are positions plus one, e.g. a mapping of [h, 0, h] gives numbers 1 and 3.
        /// </summary>
        private int[] EnumItems()
        {
            List<int> list = new List<int>();

            for (int i = 0; i < _no2Store.Count; i++)
            {
                if (_no2Store[i] != 0)
                    list.Add(i + 1);
            }

            return list.ToArray();
        }

        /// <summary>
        /// The index returns the temporary numbers passed to Insert; numbers whose mapping is 0 are
        /// filtered out here.
        /// </summary>
        private int[] SearchItems(Rect range)
        {
            List<int> noList = new List<int>();

            RTreeNode rootNode = _index.GetRoot();

            _index.Search(rootNode, range, noList);

            List<int> rtnList = new List<int>();

            foreach (int no in noList)
            {
                // Numbers from the index are 1-based positions in _no2Store, so no - 1 is the
                // entry.
                if (_no2Store[no - 1] != 0)
                    rtnList.Add(no);
            }

            return rtnList.ToArray();
        }

        /// <summary>
        /// Removal leaves branches in the index, so this range still covers removed items.
        /// </summary>
        public Rect Bounds
        {
            get { return _index.GetRange(); }
        }
        #endregion

        /// <summary>
        /// Counts every number ever allocated, including removed ones.
        /// </summary>
        public int Count
        {
            get { return _no2Store.Count; }
        }

        private int _coordType;
        /// <summary>
        /// Kept only in the config entry, so a change is persisted by the next Commit.
        /// </summary>
        public int CoordType
        {
            get { return _coordType; }
            set { _coordType = value; }
        }


        /// <summary>
        /// The indexer treats a null result as a cache miss.
        /// </summary>
        private Geometry FromCache(int no)
        {
            return _hashGeometrys[no];
        }

        /// <summary>
        /// The key is the number stored inside the geometry, which Add sets to the item's number
        /// before serializing, so later lookups by that number hit.
        /// </summary>
        private void AddToCache(Geometry geometry)
        {
            if (geometry != null)
            {
                _hashGeometrys[geometry.No] = geometry;
            }
        }

        private void ClearCache()
        {
            _hashGeometrys.Clear();
        }

        /// <summary>
        /// Deserializes with StorageHelper on a miss and caches the result, so repeated reads share
        /// one object.
        /// </summary>
        public Geometry this[int no]
        {
            //根据No来获取Byte[]再进行反序列转换之后返回Geometry
            get
            {
                Geometry hit = FromCache(no);
                if (hit != null)
                    return hit;

                byte[] data = GetItemData(no);
                if (data != null)
                {
                    hit = new Geometry();
                    StorageHelper.PersistFromBytes(hit, data);
                    AddToCache(hit);

                    return hit;
                }

                return null;
            }
        }

        /// <summary>
        /// The geometry cache is cleared before each change because an insert can move stored data
        /// between packages.
        /// </summary>
        public int Add(Geometry geometry)
        {
            if (geometry != null)
            {
                // CreateItem hands out _nextNo, so the stored geometry carries its own number
                geometry.No = _nextNo;
                // Serialization follows the assignment so the stored bytes carry the number.
                byte[] data = StorageHelper.PersistToBytes(geometry);

                if (data == null)
                {
                    return 0;
                }

                // Returns the new temporary number, or 0 when the geometry is null or cannot be
                // serialized.
                ClearCache();

                //定位到 CreateItem
                return CreateItem(geometry.Bounds, data);
            }

            return 0;
        }

        /// <summary>
        /// The item is found by geometry.No, and both its rectangle and its bytes are replaced.
        /// </summary>
        public bool Modify(Geometry geometry)
        {
            if (geometry != null)
            {
                byte[] data = StorageHelper.PersistToBytes(geometry);

                if (data == null)
                {
                    return false;
                }

                ClearCache();
                return ModifyItem(geometry.No, geometry.Bounds, data);
            }

            return false;
        }

        /// <summary>
        /// The cache is cleared so a later read does not return the removed geometry.
        /// </summary>
        public bool Delete(int no)
        {
            ClearCache();
            return RemoveItem(no);
        }


        /// <summary>
        /// Each hit goes through the indexer and is cached; numbers whose bytes cannot be read are
        /// left out.
        /// </summary>
        public List<Geometry> Search(Rect range)
        {
            int[] geoNos = SearchItems(range);

            List<Geometry> list = new List<Geometry>();
            if (geoNos != null && geoNos.Length != 0)
            {
                foreach (int no in geoNos)
                {
                    Geometry geometry = this[no];
                    if (geometry != null)
                        list.Add(geometry);
                }
            }
            return list;
        }

        #endregion

        #region IBlockSpatialIndex
        /// <summary>
        /// Leaf node numbers, which are also the package keys.
        /// </summary>
        public int[] EnumBlocks()
        {
            return _index.GetAllLeafBlocksNo().ToArray();
        }

        /// <summary>
        /// An unknown node number gives a default Rect.
        /// </summary>
        public Rect GetBlockRange(int blockID)
        {
            RTreeNode node = _index.GetNode(blockID);
            if (node != null)
                return node.Bounds;

            return new Rect();
        }

        /// <summary>
        /// The index lists every number stored in the leaf; removed ones are dropped here by their
        /// 0 mapping.
        /// </summary>
        public int[] EnumItemsInBlock(int blockID)
        {
            List<int> geoNos = _index.GetNoInBlcok(blockID);

            List<int> retNos = new List<int>();
            foreach (int no in geoNos)
            {
                if (_no2Store[no - 1] != 0)
                    retNos.Add(no);
            }

            return retNos.ToArray();
        }

        /// <summary>
        /// Decodes the handle without loading a package and gives 0 for removed or out-of-range
        /// numbers.
        /// </summary>
        public int GetItemBlockNo(int itemID)
        {
            int pkgNo;
            int subNo;
            if (ExtractStoreCode(itemID, out pkgNo, out subNo))
            {
                return pkgNo;
            }

            return 0;
        }

        /// <summary>
        /// Collects leaf node numbers from the index search; unlike the item searches, removed
        /// items are not filtered.
        /// </summary>
        public int[] SearchBlocks(Rect range)
        {
            List<int> lstNodes = new List<int>();

            _index.SearchLeafNode(_index.GetRoot(), range, lstNodes);

            return lstNodes.ToArray();
        }

        #endregion

        /// <summary>
        /// Follows the simple storage, so it needs Load to have run.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _simpleStorage.IsReadOnly; }
        }

        #region IStorageRoot

        public void Commit()
        {
            // Dirty packages are written first, then config, mapping and index, so that one commit
            // stores packages and the matching structure together.
            foreach (Package package in _packageSets.EnumValues())
            {
                SavePackage(package);
            }

            // On a read-only store SavePackage skips every package and nothing else is written.
            if (!IsReadOnly)
            {
                SaveConfig();
                SaveRTreeConfig();
                // The storage's own Commit comes last, after every entry above has been written.
                _simpleStorage.Commit();
            }
        }

        public void Rollback()
        {

        }

        /// <summary>
        /// Same as Clear: it calls Clear on the simple storage and rebuilds empty in-memory state,
        /// with no commit first.
        /// </summary>
        public void Close()
        {
            this.Clear();
        }

        /// <summary>
        /// Leaves a default index, an empty mapping and _nextNo at 1, while _version and _coordType
        /// keep their values.
        /// </summary>
        public void Clear()
        {
            _simpleStorage.Clear();

            ResetMemoryStorage();
        }

        #endregion

        #region 成员变量

        /// <summary>
        /// Node numbers in this index double as package keys and as the high part of each handle.
        /// </summary>
        private RTreeIndex _index;
        /// <summary>
        /// Uses this class as its loader, so misses call LoadPackage and evictions call
        /// SavePackage.
        /// </summary>
        private ObjectCache<int, Package> _packageSets;

        /// <summary>
        /// Position n - 1 holds the handle of number n, and 0 marks a removed item.
        /// </summary>
        private List<int> _no2Store;

        private int _nextNo;
        /// <summary>
        /// Read from and written to the config, and copied into every package as
        /// FatherStorageVersion.
        /// </summary>
        private int _version;

        #endregion
    }

    public class RTreeHandle
    {
        public static int FormHandle(int nodeNo, int branchIndex)
        {
            // The node number takes the upper 20 bits and the branch index the low 12, e.g. node
            // 3, branch 5 gives 0x3005; branch indices of 4096 or more wrap.
            return (int)(((nodeNo << 12) & 0xFFFFF000) | (branchIndex & 0xFFF));
        }

        /// <summary>
        /// The shift and mask recover the node number, e.g. 0x3005 &gt;&gt; 12 gives 3; the mask
        /// keeps sign bits of a negative handle out of the result.
        /// </summary>
        public static int GetNodeNo(int handle)
        {
            return ((handle >> 12) & 0xFFFFF);
        }

        /// <summary>
        /// The low 12 bits are the branch index, e.g. 0x3005 &amp; 0xFFF gives 5.
        /// </summary>
        public static int GetBranchIndex(int handle)
        {
            return (handle & 0xFFF);
        }
    }

    public class RTreeIndexConfig
    {
        public int MiddleCount;
        public int LeafCount;
        public int MaxNodeSize;
        public int RootNo;
        public int NodeTotoal;
        public Rect Range;
    }

    /// <summary>
    /// Serialized with ObjectSerializeHelper as the rtreeConfig entry; InitConfig and
    /// InitFromConfig copy exactly these three fields.
    /// </summary>
    public class RTreeSpatialStorageConfig
    {
        public int Version;
        public int NextNo;
        public int CoordType;
    }

}
