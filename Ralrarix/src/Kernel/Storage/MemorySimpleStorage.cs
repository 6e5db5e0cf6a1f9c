/*
 * Keeps named byte blocks in one in-memory stream laid out like a small file system, and splits
 * text into tokens. Writes are held in each index entry's buffer until CommitData places them in
 * block-padded slots after the header area and then rewrites the header at offset 0. ReadData
 * prefers a pending buffer over the stream. Reset gives an empty stream and index, InitFromData
 * rebuilds the index from a serialized image, and ToBytes commits before handing the stream to
 * StorageHelper.StreamToBytes. The static methods of StringParserRoot each cut the first token off
 * a string passed by ref, using a shared set of separators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Ralrarix.Kernel;

namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 内存存储形式
    /// </summary>
    /// <remarks>
    /// 采用文件系统形式的存储
    /// encoding of MemorysimpleStorage: VersionN | IndexHeadSize | BlockSize | Nums | Index-Head-Area | Data-Block-Area | Free-Block-Area
    /// refer an IndexUnit: Name | Pos | Length
    /// </remarks>
    public class MemorySimpleStorage : StorageRoot, ISimpleStorage
    {
        /// <summary>
        /// In-memory state of an entry: Create for a name first written since the last commit,
        /// Modify for rewritten data, Normal once committed; CommitData writes data only for Create
        /// and Modify and then resets every entry to Normal.
        /// </summary>
        private enum UnitStat
        {
            Normal = 0, Create = 1, Modify = 2, Delete = 3
        }

        /// <summary>
        /// One index entry. Name, Pos and Length are what the header stores for each entry, while
        /// Stat and Data exist only in memory until the next commit.
        /// </summary>
        private class IndexHeadUnit
        {
            internal string Name;
            internal int Pos;
            internal int Length;
            internal UnitStat Stat;//非持久元数据
            internal byte[] Data;//data buffer, not save to permantent storage

            public IndexHeadUnit()
            {
                Stat = UnitStat.Normal;
            }
        }
        /// <summary>
        /// Once the pending bytes counted by UpdateModifyDataSize exceed these 4 MiB, a commit runs
        /// on its own.
        /// </summary>
        const int BUFFER_SIZE = 1024 * 1024 * 4;//内存缓冲最大为4M
        /// <summary>
        /// 存储元名
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// 数据名索引
        /// </summary>
        Hashtable<string, IndexHeadUnit> _hashNames;
        /// <summary>
        /// All entries in header order, including removed ones whose name was set to empty;
        /// _hashNames maps the named entries to the same objects.
        /// </summary>
        List<IndexHeadUnit> _units;

        /// <summary>
        /// 版本号由内存数据维护
        /// </summary>
        int _version;
        /// <summary>
        /// Holds the whole image: the header at offset 0 and data from _headSize on. Reset replaces
        /// it, and IsReady only checks that it is not null.
        /// </summary>
        Stream _stream;
        /// <summary>
        /// 索引头区域大小
        /// </summary>
        int _headSize = 1024 * 32;
        /// <summary>
        /// Unit of allocation in bytes; every stored data block is padded up to a multiple of it
        /// (see GetStoreSize).
        /// </summary>
        int _blockSize = 1024;
        /// <summary>
        /// 临时缓冲数据的大小
        /// </summary>
        int _modifyDataSize;

        /// <summary>
        /// 创建一个空的存储器对象
        /// </summary>
        /// <param name="name">存储对象名</param>
        public MemorySimpleStorage(string name)
        {
            Name = name;
            // Reset supplies the empty stream and index; the header area is only filled in at the
            // first commit.
            Reset();
        }

        /// <summary>
        /// 以一个现有数据块创建存储器对象
        /// </summary>
        /// <param name="name">存储对象名</param>
        /// <param name="data">数据块</param>
        public MemorySimpleStorage(string name, byte[] data)
        {
            Name = name;
            // Reset runs first so that a null data array still leaves a usable empty storage,
            // because InitFromData returns early on null.
            Reset();
            InitFromData(data);
        }
        ~MemorySimpleStorage()
        {
            // Releases the stream through Reset; pending writes are not committed here.
            Reset();
        }

        /// <summary>
        /// 以一个现有数据块创建存储器对象
        /// </summary>
        /// <param name="data">数据块</param>
        protected void InitFromData(byte[] data)
        {
            if (data == null)
                return;
            // The bytes are copied into a fresh MemoryStream, so later changes to the caller's
            // array do not affect this storage.
            _stream = new MemoryStream();
            _stream.Write(data, 0, data.Length);
            if (!IsReady())
                return;
            // Header order: version, header size, block size, entry count, then for each entry a
            // length-prefixed name and two Int32 values, matching SaveIndexHead; the stored header
            // and block sizes replace the defaults.
            _stream.Seek(0, SeekOrigin.Begin);
            BinaryReader br = new BinaryReader(_stream);
            _version = br.ReadInt32();
            _headSize = br.ReadInt32();
            _blockSize = br.ReadInt32();
            int nums = br.ReadInt32();
            // Loaded entries start as Normal with no buffer, so reads of them go to the stream at
            // their stored Pos.
            _hashNames = new Hashtable<string, IndexHeadUnit>();
            _units = new List<IndexHeadUnit>();
            for (int i = 0; i < nums; i++)
            {
                IndexHeadUnit unit = new IndexHeadUnit();
                unit.Name = br.ReadString();
                unit.Pos = br.ReadInt32();
                unit.Length = br.ReadInt32();
                _units.Add(unit);
                // Entries saved with an empty name keep their place in the list and the header but
                // cannot be reached by name.
                if (unit.Name != "")
                {
                    _hashNames[unit.Name] = unit;
                }
            }
            
        }
        bool IsReady()
        {
            return _stream != null;
        }
        void Reset()
        {
            // Makes the storage writable, replacing the read-only default set by the StorageRoot
            // constructor; _version, _headSize, _blockSize and _modifyDataSize keep their current
            // values.
            _readOnly = false;
            if (_stream != null)
                _stream.Close();
            _stream = new MemoryStream();

            _hashNames = new Hashtable<string, IndexHeadUnit>();
            _units = new List<IndexHeadUnit>();
        }
        /// <summary>
        /// 保存模型头文件
        /// </summary>
        void SaveIndexHead()
        {
            if (!IsReady())
                return;
            // Overwrites the start of the stream in place; before calling this, CommitData has
            // grown _headSize so the header ends before the first data slot.
            _stream.Seek(0, SeekOrigin.Begin);
            BinaryWriter bw = new BinaryWriter(_stream);
            bw.Write(_version);
            bw.Write(_headSize);
            bw.Write(_blockSize);
            bw.Write(_units.Count);
            for (int i = 0; i < _units.Count; i++)
            {
                IndexHeadUnit unit = _units[i];
                bw.Write(unit.Name);
                bw.Write(unit.Pos);
                bw.Write(unit.Length);
            }
        }
        IndexHeadUnit GetUnit(string name)
        {
            // Lookup by name through _hashNames; callers test the result for null.
            return _hashNames[name];
        }
        void InnerSeek(int pos)
        {
            _stream.Seek(pos, SeekOrigin.Begin);
        }

        int GetStoreSize(int actualSize)
        {
            // Rounds up to whole blocks with a minimum of one block: with 1024-byte blocks, sizes
            // 0 and 1024 give 1024, and 1025 gives 2048.
            return (Math.Max(0, actualSize - 1) / _blockSize + 1) * _blockSize;
        }

        void UpdateModifyDataSize(int newlyModify)
        {
            _modifyDataSize += newlyModify;
            // Example: pending writes of 3 MiB and then 2 MiB reach 5 MiB, which is above
            // BUFFER_SIZE, so the second call commits and CommitData sets the counter back to 0.
            if (_modifyDataSize > BUFFER_SIZE)
            {
                CommitData();
            }
        }
        void InnerWriteData(byte[] dataBuf, int count)
        {
            // Writes at the current position and zero-pads the data to its block size, so that the
            // slot can later take a rewrite up to that size in place.
            int storeSize = GetStoreSize(count);
            byte[] buf = new byte[storeSize];
            System.Buffer.BlockCopy(dataBuf, 0, buf, 0, count);
            _stream.Write(buf, 0, storeSize);
        }
        /// <summary>
        /// 提交生成数据
        /// </summary>
        void CommitData()
        {
            // Data blocks are written first and the header last, so the header records the final
            // positions. A header grown past its area gets an area twice its length, and named
            // entries stored inside the new area are written again after it.
            MemoryStream head = new MemoryStream();
            // Names are written with the same BinaryWriter encoding that SaveIndexHead uses, so
            // head.Length is the exact byte count of all names with their length prefixes.
            BinaryWriter headWriter = new BinaryWriter(head);
            foreach (IndexHeadUnit unit in _units)
                headWriter.Write(unit.Name);
            // 16 bytes for the four Int32 header fields plus 8 bytes per entry for Pos and Length.
            // Example: three entries named "abc" take 4 bytes each, giving 16 + 12 + 24 = 52.
            int headLength = 16 + (int)head.Length + 8 * _units.Count;
            if (headLength > _headSize)
                _headSize = headLength * 2;
            foreach (IndexHeadUnit unit in _units)
            {
                // ReadData fetches these entries from their current Pos before anything is
                // written, and the Modify state sends them through the append path below. Unnamed
                // (removed) entries are left where they are.
                if (unit.Name != "" && unit.Data == null && unit.Pos < _headSize)
                {
                    unit.Data = ReadData(unit.Name);
                    unit.Stat = UnitStat.Modify;
                }
            }
            for (int i = 0; i < _units.Count; i++)
            {
                IndexHeadUnit unit = _units[i];
                if (unit == null)
                    continue;
                switch (unit.Stat)
                {
                    case UnitStat.Create:
                        if (unit.Data != null)
                        {
                            _stream.Seek(0, SeekOrigin.End);
                            // Appends at the end of the stream but never before _headSize: on an
                            // empty or short stream the position jumps to _headSize, and
                            // MemoryStream fills the gap with zeros when the data is written.
                            if (_stream.Position < _headSize)
                                _stream.Seek(_headSize, SeekOrigin.Begin);
                            // Pos and Length are taken before the write because InnerWriteData
                            // moves the position.
                            unit.Pos = (int)_stream.Position;
                            unit.Length = unit.Data.Length;
                            InnerWriteData(unit.Data, unit.Data.Length);
                        }
                        break;
                    case UnitStat.Modify:
                        if (unit.Data != null)
                        {
                            // Rewrites in place only if the new data fits the slot's padded size
                            // and the slot lies past the header area. Example with 1024-byte
                            // blocks: a 1500-byte entry has a 2048-byte slot, so 2000 new bytes
                            // overwrite it, while 2100 bytes are appended at the end and the old
                            // slot is no longer referenced.
                            if (unit.Data.Length <= GetStoreSize(unit.Length) && unit.Pos >= _headSize)
                            {
                                InnerSeek(unit.Pos);
                                InnerWriteData(unit.Data, unit.Data.Length);
                                // Pos stays the same; only the recorded length follows the new
                                // data.
                                unit.Length = unit.Data.Length;
                            }
                            else
                            {
                                _stream.Seek(0, SeekOrigin.End);
                                if (_stream.Position < _headSize)
                                    _stream.Seek(_headSize, SeekOrigin.Begin);
                                unit.Pos = (int)_stream.Position;
                                unit.Length = unit.Data.Length;
                                InnerWriteData(unit.Data, unit.Data.Length);
                            }
                        }
                        break;
                    case UnitStat.Normal:
                        break;
                    case UnitStat.Delete:
                        break;
                }
                // Every entry ends as Normal with no buffer whatever its state was, so later reads
                // of it go to the stream.
                unit.Stat = UnitStat.Normal;
                unit.Data = null;
            }
            SaveIndexHead();
            _stream.Flush();
            // Starts the pending-byte count used by UpdateModifyDataSize again from zero.
            _modifyDataSize = 0;
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>一个包含读取的字节值的数组，如果读取失败，数组为空</returns>
        public byte[] ReadData(string dataName)
        {
            // A null or empty name returns null, and so does a name that GetUnit does not find.
            if (!IsReady() || string.IsNullOrEmpty(dataName))
                return null;
            IndexHeadUnit unit = GetUnit(dataName);
            if (unit != null)
            {
                int length = 0;
                // A pending buffer from WriteData takes precedence over the committed bytes, so a
                // read sees the last write even before any commit.
                if (unit.Data != null)
                {
                    length = unit.Data.Length;
                }
                else
                {
                    length = unit.Length;
                }
                // Always a new array, so the caller cannot change buffered or stored data through
                // it.
                byte[] ret = new byte[length];

                if (unit.Data != null)
                {
                    System.Buffer.BlockCopy(unit.Data, 0, ret, 0, Math.Min(unit.Data.Length, ret.Length));
                }
                else
                {
                    // Reads Length bytes from Pos. This moves the stream position, which
                    // CommitData does not depend on because it seeks before each of its writes.
                    InnerSeek(unit.Pos);
                    _stream.Read(ret, 0, Math.Min(unit.Length, ret.Length));
                }
                
                return ret;
            }
            else
                return null;
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="dataName">存储名</param>
        /// <param name="dataBuf">需要写入的数据</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool WriteData(string dataName, byte[] dataBuf)
        {
            // Returns false for a null buffer, for a storage without a stream, or for a null or
            // empty name. An empty array is accepted and later takes one full block.
            if (dataBuf == null)
                return false;
            if (!IsReady() || string.IsNullOrEmpty(dataName))
                return false;
            int actualSize = dataBuf.Length;
            IndexHeadUnit unit = GetUnit(dataName);
            if (unit != null)
            {
                // The data is copied, so the caller may reuse its buffer. An entry still in the
                // Create state becomes Modify here; because its Pos is 0 it fails the in-place
                // test in CommitData and is appended, just as a created entry would be.
                unit.Stat = UnitStat.Modify;
                unit.Data = new byte[actualSize];
                System.Buffer.BlockCopy(dataBuf, 0, unit.Data, 0, actualSize);
            }
            else
            {
                unit = new IndexHeadUnit();
                unit.Name = dataName;
                unit.Stat = UnitStat.Create;
                unit.Data = new byte[actualSize];
                System.Buffer.BlockCopy(dataBuf, 0, unit.Data, 0, actualSize);
                // Pos and Length stay 0 until CommitData assigns the slot.
                unit.Pos = 0;
                unit.Length = 0;
                _hashNames[dataName] = unit;
                _units.Add(unit);
            }
            // Counts the full new size even when it replaces existing data, so this call can
            // trigger an automatic commit.
            UpdateModifyDataSize(actualSize);
            return true;
        }
        /// <summary>
        /// 删除存储节点
        /// </summary>
        /// <param name="dataName">需要删除的存储节点名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool Remove(string dataName)
        {
            if ( !IsReady() ) return false;
            if (string.IsNullOrEmpty(dataName))
                return false;
            IndexHeadUnit unit = GetUnit(dataName);
            if (unit != null)
            {
                // The entry is unnamed rather than dropped from _units, so it is still written to
                // the header with its old Pos and Length and is reloaded as an unnamed entry.
                unit.Name = "";
                _hashNames.Remove(dataName);
                // Its stored length counts toward the pending total, so a removal can also trigger
                // a commit.
                UpdateModifyDataSize(unit.Length);
            }
            // Also returns true when the name is not present.
            return true;
        }
        /// <summary>
        /// 列出存储结点下面的所有存储数据
        /// </summary>
        /// <returns>存储结点名的列表</returns>
        public List<string> EnumDatas()
        {
            List<string> ls = new List<string>();
            // Lists names straight from _units, so removed entries appear as empty strings and
            // uncommitted writes are included.
            foreach (IndexHeadUnit unit in _units)
            {
                if (unit != null)
                {
                    ls.Add(unit.Name);
                }
            }
            return ls;
        }
        /// <summary>
        /// 判断是否包含指定的数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>是否包含</returns>
        public bool Contains(string dataName)
        {
            // Looks only at _hashNames, so removed names are absent and uncommitted writes are
            // present.
            return _hashNames.ContainsKey(dataName);
        }
        /// <summary>
        /// 重命名一个存储节点
        /// </summary>
        /// <param name="oldName">原始存储节点名称</param>
        /// <param name="newName">新存储节点名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool Rename(string oldName, string newName)
        {
            if (!IsReady()) return false;
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
                return false;
            IndexHeadUnit unit = GetUnit(oldName);
            if (unit == null)
            {
                return false;
            }
            // The same entry object is stored under the new key and its data is not moved. The
            // commit below writes the new name to the header and also writes all other pending
            // data.
            unit.Name = newName ;
            _hashNames.Remove(oldName);
            _hashNames[newName] = unit;
            CommitData();
            return true;
        }
        /// <summary>
        /// 提交修改, 申请持久化存储
        /// </summary>
        public new void Commit()
        {
            // This method is declared new, so a call through a StorageRoot reference runs the
            // empty base method instead of this one.
            if (!IsReady()) return;
            CommitData();
        }

        /// <summary>
        /// 关闭存储节点
        /// </summary>
        public new void Close()
        {
            if (!IsReady()) return;
            // Commits before Reset, because Reset discards the stream and the index; afterwards
            // the object remains usable as an empty storage.
            Commit();
            Reset();
        }
        /// <summary>
        /// 清除存储数据
        /// </summary>
        public new void Clear()
        {
 
        }
        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes()
        {
            // Commits first so that pending buffers and the header are in the stream before it is
            // converted.
            Commit();
            return StorageHelper.StreamToBytes(_stream);
        }
    }

    /// <summary>
    /// 单词分解器的根类, 支持以逗号隔开的方式
    /// </summary>
    public class StringParserRoot
    {
        /// <summary>
        /// Shared by every Extract method: space, tab, parentheses, comma, semicolon and double
        /// quote each end a token.
        /// </summary>
        protected static char[] _seperator = { ' ', '\t', '(', ')', ',', ';', '\"' };
        /// <summary>
        /// 分别出一个分隔符
        /// </summary>
        /// <param name="str">源字符串，分离之后会移走分隔符</param>
        /// <param name="strDest">目标分隔符</param>
        /// <returns>成功返回true，否则false</returns>
        public static bool ExtractDelimiterChars(ref string str, out string strDest)
        {
            // Splitting with a count of 2 gives the text before the first separator and the rest.
            // This method does not trim, so a leading separator yields an empty token, and
            // SubtractString still drops one character: "(x" gives an empty strDest and leaves
            // "x".
            string[] desStr = str.Split(_seperator, 2);
            strDest = "";
            if (desStr != null)
            {
                strDest = desStr[0];
                str = SubtractString(str, strDest);
            }
            // Returns true even for an empty token.
            return true;
        }

        /// <summary>
        /// 分离一个标识符，允许分离出带字符串
        /// </summary>
        /// <param name="str">源字符串，分离之后会移走该标识符</param>
        /// <param name="strDest">目标标识符</param>
        /// <returns>成功返回true，否则false</returns>
        public static bool ExtractStringAllowSpace(ref string str, out string strDest)
        {
            strDest = "";
            // Surrounding blanks are removed first, so blank or empty input returns false before
            // any split.
            str = str.Trim();
            if (string.IsNullOrEmpty(str))
                return false;
            string[] desStr = str.Split(_seperator, 2);
            if (desStr != null)
            {
                strDest = desStr[0];
                // SubtractString removes the token plus one separator: "ab,cd ef" gives strDest
                // "ab" and leaves "cd ef".
                str = SubtractString(str, strDest);
                strDest = strDest.Trim();
            }
            // Input that starts with a separator such as a double quote gives an empty token and
            // false, although one character has still been removed from str.
            if (string.IsNullOrEmpty(strDest))
                return false;
            return true;
        }
        /// <summary>
        /// 分离一个不带空格的标识符，分离之后会移走该标识符
        /// </summary>
        /// <param name="str">源字符串</param>
        /// <param name="strDest">目标字符串</param>
        /// <returns>成功返回true，否则false</returns>
        public static bool ExtractString(ref string str, out string strDest)
        {
            strDest = "";
            str = str.Trim();
            if (string.IsNullOrEmpty(str))
                return false;
            string[] desStr = str.Split(_seperator, 2);
            if (desStr != null)
            {
                // Same token step as ExtractStringAllowSpace: "x;y" gives "x" and leaves "y".
                strDest = desStr[0];
                str = SubtractString(str, strDest);
                strDest = strDest.Trim();
            }
            if (string.IsNullOrEmpty(strDest))
                return false;
            return true;
        }

        /// <summary>
        /// 分离出一个浮点数, 分离之后会移走该浮点数
        /// </summary>
        /// <param name="str">源字符串</param>
        /// <param name="dDest">浮点数</param>
        /// <returns>成功返回true，否则false</returns>
        public static bool ExtractDouble(ref string str, out double dDest)
        {
            string strDest = "";
            str = str.Trim();
            string[] desStr = str.Split(_seperator, 2);
            if (desStr != null)
            {
                strDest = desStr[0];
                str = SubtractString(str, strDest);
                strDest = strDest.Trim();
            }

            // There is no check for empty input, so empty or blank text gives 0 and the method
            // still returns true.
            if (string.IsNullOrEmpty(strDest))
            {
                dDest = 0;
            }
            else
            {
                // double.Parse uses the invariant culture and throws on text that is not a number.
                dDest = double.Parse(strDest, CultureInfo.InvariantCulture);
            }

            return true;
        }


        /// <summary>
        /// 分离一个整数, 分离之后会移走该整数
        /// </summary>
        /// <param name="str">源字符串</param>
        /// <param name="nDest">整数</param>
        /// <returns>成功返回true，否则false</returns>
        public static bool ExtractInt(ref string str, out int nDest)
        {
            string strDest = "";
            str = str.Trim();
            string[] desStr = str.Split(_seperator, 2);
            if (desStr != null)
            {
                strDest = desStr[0];
                str = SubtractString(str, strDest);
                strDest = strDest.Trim();
            }
           
            if (string.IsNullOrEmpty(strDest))
            {
                nDest = 0;
            }
            else
            {
                // int.Parse is called without a culture, so it uses the current culture, and it
                // throws on text that is not an integer; the exception is not caught. Example:
                // "12;x" gives 12 and leaves "x".
                nDest = int.Parse(strDest);
            }

            // Returns true in every case that does not throw.
            return true;
        }


        /// <summary>
        /// 减字符串
        /// </summary>
        /// <param name="srcString"></param>
        /// <param name="subString"></param>
        /// <returns></returns>
        public static string SubtractString(string srcString, string subString)
        {
            if (string.IsNullOrEmpty(srcString))
                return "";
            // Drops the token's length plus one separator, capped at the string length: "abc"
            // minus "abc" gives "", and "ab cd" minus "ab" gives "cd".
            return srcString.Substring(Math.Min(subString.Length + 1, srcString.Length));
        }

    }
}
