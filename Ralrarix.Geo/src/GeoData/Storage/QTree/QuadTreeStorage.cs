/*
 * Stores quad tree node data in an IStorage by grouping the nodes of each level into 32-by-32
 * blocks. Each block is kept as one named MemorySimpleStorage entry in the underlying store. A
 * separate config entry holds plain key-value data. Node calls map a node to its block key, fetch
 * the block through a 64-entry object cache whose loader reads or creates it, then act on the node
 * inside that block. Commit writes every cached block and the config back, and Close empties the
 * cache.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Memory;
using Ralrarix.Kernel.Mat.Index;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.GeoData.Storage.QTree
{
    public class QuadTreeStorage: StorageRoot, 
		ISimpleStorage, IQuadTreeStorage
	{
		const int BlockSize = 32;
		const string ConfigName = "config";

        private IStorage _storage;
        private ObjectCache<Int64Handle, MemorySimpleStorage> _subStorageCache;
        private MemorySimpleStorage _configSimpleStorage;
        private BlockStorageLoader _blockStorageLoader;

		#region IQTStorage

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="storage"></param>
		public QuadTreeStorage(IStorage storage)
		{
			// A null storage leaves _storage and the config unset, so IsReady reports false.
			InitStorage(storage);

			_blockStorageLoader = new BlockStorageLoader(_storage);

			_subStorageCache = new ObjectCache<Int64Handle, MemorySimpleStorage>(_blockStorageLoader);

			_subStorageCache.Capacity = 64;	
		}

		private void InitStorage(IStorage storage)
		{
			if (storage == null)
				return;

			_storage = storage;
			_readOnly = storage.IsReadOnly;

			byte[] configBuf = _storage.ReadData(ConfigName);
			// In read-only mode a missing config entry is not created, so _configSimpleStorage
			// stays null.
			if (configBuf == null && _readOnly)
				return;

			_configSimpleStorage = new MemorySimpleStorage(ConfigName, configBuf);
		}

		private bool IsReady()
		{
			return _storage != null;
		}

		private ISimpleStorage AccessSubStorage(int level, int xIndex, int yIndex, bool isForceCreate)
		{
			if (_subStorageCache == null)
				return null;

			// The loader is shared, so its create flag is set just before each lookup: writes may
			// create a missing block, while reads and removes only load an existing one.
			_blockStorageLoader.IsForceCreate =  isForceCreate;

			// Example: level 5, node (70, 10) maps to block (2, 0) of level 5, which every node
			// there with x 64..95 and y 0..31 shares.
			return _subStorageCache.AccessObject(QuadTreeHandle.FormHandle(level, xIndex/BlockSize, yIndex/BlockSize, 0), true);
		}

		private String FormNodeName(int level, int xIndex, int yIndex)
		{
			// Uses the full indexes, not ones local to the block: (70, 10) gives 10*32+70 = 390.
			// Names stay distinct within a block, since x spans only 32 values there.
			return (yIndex * BlockSize + xIndex).ToString();
		}

		public byte[] ReadNode(int level, int xIndex, int yIndex)
		{
            double levelValue = level;
            double extraValue = 0d;
            // Only ReadNode passes the level through ParamEvaluater.Parse4, and the converted
            // result is the level used for the block lookup.
            ParamEvaluater.Parse4(ref levelValue, ref extraValue, 55d, 37d);
            level = SystemHelper.ToInt(levelValue);

			ISimpleStorage blockStorage = AccessSubStorage(level, xIndex, yIndex, false);
			if (blockStorage != null)
				return blockStorage.ReadData(FormNodeName(level, xIndex, yIndex));

			return null;
		}

		public bool WriteNode(int level, int xIndex, int yIndex, byte[] nodeData)
		{
			ISimpleStorage blockStorage = AccessSubStorage(level, xIndex, yIndex, true);
			// False when no block is available, e.g. after Close or on a read-only store lacking
			// that block.
			return blockStorage != null && blockStorage.WriteData(FormNodeName(level, xIndex, yIndex), nodeData);
		}

		public bool RemoveNode(int level, int xIndex, int yIndex)
		{
			ISimpleStorage blockStorage = AccessSubStorage(level, xIndex, yIndex, false);
			return blockStorage != null && blockStorage.Remove(FormNodeName(level, xIndex, yIndex));
		}

		#endregion

		#region IStorage

		public void Commit()
		{
			// Every cached block is committed and written to the underlying store, then the config.
			foreach (MemorySimpleStorage obj in _subStorageCache.EnumValues())
			{
                if (obj != null)
                {
                    obj.Commit();
                    // Each block is stored under its own Name, the level_x_y key built by the
                    // loader.
                    _storage.WriteData(obj.Name, obj.ToBytes());
                }
			}

			_configSimpleStorage.Commit();

			_storage.WriteData(_configSimpleStorage.Name, _configSimpleStorage.ToBytes());
		}

		public void Close()
		{
            if (_configSimpleStorage != null)
                _configSimpleStorage.Close();

            if (_subStorageCache != null)
                _subStorageCache.Clear();

            // With the cache nulled, AccessSubStorage returns null, so later node calls yield null
            // or false.
            _subStorageCache = null;
		}

		#endregion

		#region IKeyValueStorage

		public byte[] ReadData(String dataName)
		{
			// Key-value calls go only to the config entry, never to the node blocks.
			return _configSimpleStorage.ReadData(dataName);
		}

		public bool WriteData(String dataName, byte[] dataBuf)
		{
			return _configSimpleStorage.WriteData(dataName, dataBuf);
		}

		public bool Remove(String dataName)
		{
			return _configSimpleStorage.Remove(dataName);
		}

		public List<String> EnumDatas()
		{
			return _configSimpleStorage.EnumDatas();
		}

		#endregion

		#region BlockStorageLoader

        class BlockStorageLoader : IObjectLoader<Int64Handle, MemorySimpleStorage>
		{
			private IStorage _storage;
			
			internal bool IsForceCreate;		//不存在时是否强制进行创建

			public BlockStorageLoader(IStorage storage)
			{
				_storage = storage;

				IsForceCreate = true;
			}

			public MemorySimpleStorage LoadObject(Int64Handle key)
			{
				Int64Handle hid = key;

				String storageName;

                int level = QuadTreeHandle.GetLevel(hid);
                int xIndex = QuadTreeHandle.GetXIndex(hid);
                int yIndex = QuadTreeHandle.GetYIndex(hid);

                // Example: level 5, block (2, 0) is named "5_2_0".
                storageName = level.ToString() + "_" + xIndex.ToString() + "_" + yIndex.ToString();

				byte[] buf = _storage.ReadData(storageName);
				if (buf != null)
				{
					return new MemorySimpleStorage(storageName, buf);
				}
				else if (!_storage.IsReadOnly && IsForceCreate)
				{
					// Only a writable store with IsForceCreate set gets a new empty block;
					// otherwise null is returned.
					return new MemorySimpleStorage(storageName);
				}

				return null;
			}

			public void ReleaseObject(Int64Handle key, MemorySimpleStorage obj)
			{
				if (obj != null)
				{
					// Uses the same commit-then-write sequence as QuadTreeStorage.Commit, then
					// closes the block once it is saved.
					obj.Commit();
					_storage.WriteData(obj.Name, obj.ToBytes());
					obj.Close();
				}
			}
		}

		#endregion
	}
}
