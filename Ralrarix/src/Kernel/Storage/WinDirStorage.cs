/*
 * Maps a storage tree onto the local file system. Each storage is a directory, its data items are
 * files in that directory, and its sub-storages are subdirectories opened as further instances of
 * this class. Names are joined to the directory string prepared by StorageHelper.CheckDir, and
 * every change goes straight to disk, so nothing waits for a commit. The read-only flag given to
 * the constructor is passed down to opened sub-storages and blocks WriteData, Rename, Remove and
 * the creation of sub-storages.
 */
using System.Collections.Generic;
using System.IO;
using Ralrarix.Kernel;

namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 基于本地文件系统的存储
    /// </summary>
    public class WinDirStorage : StorageRoot, IStorage
    {
        internal string _directory;
        /// <summary>
        /// 存储目录名
        /// </summary>
        public string DirectoryName
        {
            get { return _directory; }
        }
        /// <summary>
        /// 创建节点
        /// </summary>
        /// <param name="directoryName">存储器目录</param>
        /// <param name="readOnly">设置存储器是否为读属性</param>
        public WinDirStorage(string directoryName, bool readOnly)
        {
            _directory = directoryName;
            // Replaces the read-only default set by the StorageRoot constructor.
            _readOnly = readOnly;

            StorageHelper.CheckDir(ref _directory);

            // A writable storage creates its directory when it is missing; a read-only storage
            // does not.
            if (!readOnly && !Directory.Exists(_directory))
            {
                Directory.CreateDirectory(_directory);

            }
        }

        private string FormFileName(string name)
        {
            return _directory + name;
        }
        #region IStorage 成员

        /// <summary>
        /// 列出存储节点下面的所有子存储结点
        /// </summary>
        /// <returns>子存储的名称列表</returns>
        public List<string> EnumStorages()
        {
            // Returns only subdirectory names, without their path; exceptions from
            // Directory.GetDirectories are not caught.
            string[] directories = Directory.GetDirectories(_directory);
            if (directories != null)
            {
                for (int i = 0; i < directories.Length; i++)
                {
                    directories[i] = Path.GetFileName(directories[i]);
                }
                return new List<string>(directories);
            }
            return null;
        }
        /// <summary>
        /// 打开一个子存储
        /// </summary>
        /// <param name="name">子存储名</param>
        /// <param name="autoCreate">子存储不存在时，是否自动创建</param>
        /// <returns>子存储，失败则返回null</returns>
        public IStorage OpenStorage(string name, bool autoCreate)
        {

            string fullPathName = FormFileName(name);
            // CheckDir is applied to the child path too, giving it the same form the constructor
            // gives _directory.
            StorageHelper.CheckDir(ref fullPathName);
            if (!Directory.Exists(fullPathName))
            {
                if (autoCreate)
                {
                    // Creation goes through CreateStorage, which returns null when this storage is
                    // read-only, so autoCreate has no effect in that case.
                    return CreateStorage(name);
                }
                return null;
            }
            // An existing child is opened with this storage's read-only flag.
            return (new WinDirStorage(fullPathName, IsReadOnly));
        }
        private IStorage CreateStorage(string name)
        {
            if (IsReadOnly)
            {
                return null;
            }
            string fullPathName = FormFileName(name);
            StorageHelper.CheckDir(ref fullPathName);
            // The child is always opened writable, because this point is only reached when this
            // storage is not read-only.
            Directory.CreateDirectory(fullPathName);
            return new WinDirStorage(fullPathName, false);
        }
        #region ISimpleStorage 成员

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>一个包含读取的字节值的数组，如果读取失败，数组为空</returns>
        public byte[] ReadData(string dataName)
        {
            Stream  stream = null;
            try
            {
                string fileName = FormFileName(dataName);
                if (File.Exists(fileName))
                {
                    // FileShare.ReadWrite lets other processes keep the file open for reading and
                    // writing during the read. A missing file leaves stream null. Only failures
                    // while opening return null here, because StorageHelper.StreamToBytes runs
                    // outside the try.
                    stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
            }
            catch
            {
                return null;
            }
            return StorageHelper.StreamToBytes(stream);
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="dataName">存储名</param>
        /// <param name="dataBuf">需要写入的数据</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool WriteData(string dataName, byte[] dataBuf)
        {
            // A read-only storage, a null buffer, or a null or empty name is refused before the
            // disk is touched.
            if (IsReadOnly || dataBuf == null || string.IsNullOrEmpty(dataName))
            {
                return false;
            }
            try
            {
                string fileName = FormFileName(dataName);
                Stream stream=null;
                if( File.Exists(fileName) )
                {
                    // An existing file is truncated and rewritten, and a new one is created
                    // otherwise; FileShare.Read allows readers during the write.
                    stream = File.Open(fileName, FileMode.Truncate, FileAccess.ReadWrite, FileShare.Read);
                }
                else 
                {
                    stream = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                }
                if (stream != null)
                {
                    stream.Write(dataBuf, 0, dataBuf.Length);
                    stream.Flush();
                    stream.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// 列出存储结点下面的所有存储数据
        /// </summary>
        /// <returns>存储结点名的列表</returns>
        public List<string> EnumDatas()
        {
            // Lists only files; sub-storages come from EnumStorages.
            string[] files = Directory.GetFiles(_directory);
            if (files != null)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    files[i] = Path.GetFileName(files[i]);
                }
                return new List<string>(files);
            }
            return null;
        }
        /// <summary>
        /// 判断是否包含指定的数据
        /// </summary>
        /// <param name="name">数据名称</param>
        /// <returns>是否包含</returns>
        public bool Contains(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            string fileName = FormFileName(name);
            // A subdirectory counts too, so Contains is true for a sub-storage name as well as for
            // a data item.
            return File.Exists(fileName) || Directory.Exists(fileName);
        }

        #endregion
        #region ISimpleStorage 成员


        /// <summary>
        /// 重命名一个存储节点
        /// </summary>
        /// <param name="oldName">原始存储节点名称</param>
        /// <param name="newName">新存储节点名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool Rename(string oldName, string newName)
        {
            if (IsReadOnly)
            {
                return false;
            }
            try
            {
                string srcFilename = FormFileName(oldName);
                string dstFilename = FormFileName(newName);
                // The Directory bit of the attributes chooses Directory.Move for a sub-storage and
                // File.Move for a data item; a missing source makes GetAttributes throw, and the
                // method returns false.
                FileAttributes att= File.GetAttributes(srcFilename);
                if( (int)FileAttributes.Directory == (((int)att) & (int)FileAttributes.Directory))
                    Directory.Move(srcFilename, dstFilename);
                else
                    File.Move(srcFilename, dstFilename);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
        #region ISimpleStorage 成员

        /// <summary>
        /// 删除存储节点
        /// </summary>
        /// <param name="dataName">需要删除的存储节点名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool Remove(string dataName)
        {
            if (IsReadOnly)
            {
                return false;
            }
            try
            {
                string fileName = FormFileName(dataName);
                // An absent name counts as already removed and returns true.
                if( !Directory.Exists(fileName) && !File.Exists(fileName)  )
                    return true;
                FileAttributes att= File.GetAttributes(fileName);
                if( (int)FileAttributes.Directory == (((int)att) & (int)FileAttributes.Directory))
                {
                    // A sub-storage is deleted recursively, together with all its contents.
                    Directory.Delete(fileName, true);
                }
                else
                {
                    File.Delete(fileName);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
        #endregion
    }

}
