/*
 * Stores each named byte array as one file in a single directory, with no sub-storages. Most
 * methods build the path by appending the data name to the directory string prepared by
 * StorageHelper.CheckDir and work directly on the file system, so there is nothing to commit. Each
 * call opens and closes its own file. Failures inside the try blocks become null, false or 0
 * instead of exceptions.
 */
using System.Collections.Generic;
using System.IO;
using Ralrarix.Kernel;

namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 格式规范存储结构,不支持多级结构
    /// </summary>
    public class WinDirSimpleStorage : StorageRoot, ISimpleStorage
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
        /// <param name="directoryName">存储目录名称</param>
        /// <param name="readOnly">节点是否为只读</param>
        public WinDirSimpleStorage(string directoryName, bool readOnly)
        {
            _directory = directoryName;
            // Replaces the read-only default that the StorageRoot constructor sets.
            _readOnly = readOnly;

            StorageHelper.CheckDir(ref _directory);

            // The directory is created only for a writable storage; a read-only storage that
            // points at a missing directory leaves it missing.
            if (!readOnly && !Directory.Exists(_directory))
            {
                Directory.CreateDirectory(_directory);
            }
        }
        /// <summary>
        /// 返回完整的文件名
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string FormFileName(string name)
        {
            // Plain concatenation with no separator added here; any separator comes from the
            // string CheckDir left in _directory.
            return _directory + name;
        }
        #region ISimpleStorage 成员

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>一个包含读取的字节值的数组，如果读取失败，数组为空</returns>
        public byte[] ReadData(string dataName)
        {
            try
            {
                string fileName = FormFileName(dataName);
                if (File.Exists(fileName))
                {
                    FileInfo fd = new FileInfo(fileName);
                    // The array is sized from the file length before a single Read call. A missing
                    // file gives null, and so does any exception.
                    byte[] data = new byte[fd.Length];
                    // FileShare.Read lets other readers open the file at the same time but keeps
                    // writers out.
                    FileStream fileSt = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read );
                    fileSt.Read(data, 0, data.Length);
                    fileSt.Close();
                    return data;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="dataName">存储名</param>
        /// <param name="dataBuf">需要写入的数据</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool WriteData(string dataName, byte[] dataBuf)
        {
            try
            {
                if (dataBuf == null)
                    return false;
                string fileName = FormFileName(dataName);
                FileStream fileSt;
                // An existing file is truncated to zero length and a new one is created otherwise,
                // so either way the file ends up holding exactly dataBuf; FileShare.None keeps
                // other opens out during the write.
                if (File.Exists(fileName))
                {
                    fileSt = File.Open(fileName, FileMode.Truncate, FileAccess.Write, FileShare.None);
                }
                else
                {
                    fileSt = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                fileSt.Write(dataBuf, 0, dataBuf.Length);
                fileSt.Flush();
                fileSt.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 删除存储节点
        /// </summary>
        /// <param name="dataName">需要删除的存储节点名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool Remove(string dataName)
        {
            try
            {
                // File.Delete does not throw when the file does not exist (its directory must
                // exist), so removing an absent name returns true.
                File.Delete(FormFileName(dataName));
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 列出存储结点下面的所有存储数据
        /// </summary>
        /// <returns>存储结点名的列表</returns>
        public List<string> EnumDatas()
        {
            // Lists only files, as bare names without the directory. This call is outside any try,
            // so an error from Directory.GetFiles, such as a missing directory, reaches the
            // caller.
            string[] files = Directory.GetFiles(_directory);
            if (files != null)
            {
                List<string> strNames = new List<string>();
                for (int i = 0; i < files.Length; i++)
                {
                    string strName = Path.GetFileName(files[i]);
                    strNames.Add(strName);
                }
                return strNames;
            }
            return null;
        }
        /// <summary>
        /// 判断是否包含指定的数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>是否包含</returns>
        public bool Contains(string dataName)
        {
            // Only files count; a subdirectory with that name gives false.
            return File.Exists(FormFileName(dataName));
        }

        #region ISimpleStorage 成员


        /// <summary>
        /// 重命名一个存储节点
        /// </summary>
        /// <param name="oldName">原始存储节点名称</param>
        /// <param name="newName">新存储节点名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool Rename(string oldName, string newName)
        {
            try
            {
                string srcFilename = FormFileName(oldName);
                string dstFilename = FormFileName(newName);
                // File.Move throws when the target already exists or the source is missing, and
                // the method then returns false.
                File.Move(srcFilename, dstFilename);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
        /// <summary>
        /// 写入大数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <param name="streamSource">需要写入的数据</param>
        /// <returns>数据大小</returns>
        public int WriteLargeData(string dataName, IStreamSource streamSource)
        {
            try
            {
                string fileName = FormFileName(dataName);
                FileStream fileSt;
                if (File.Exists(fileName))
                {
                    fileSt = File.Open(fileName, FileMode.Truncate, FileAccess.Write, FileShare.None);
                }
                else
                {
                    fileSt = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
                }

                // Copies in 1 MiB chunks (256 × 4096 = 1,048,576 bytes) until the source returns 0
                // or less, and flushes after each chunk.
                int buflen = 256 * 4096;
                byte[] buf = new byte[buflen];
                int count=0;
                int nTotalCount=0;
                while ((count= streamSource.ReadData(buf, 0, buflen))>0)
                {
                    fileSt.Write(buf, 0, count);
                    fileSt.Flush();
                    nTotalCount+= count;
                }
                fileSt.Close();
                // Returns the total number of bytes copied; 0 is returned both for an empty source
                // and for any failure.
                return nTotalCount;
            }
            catch
            {
                return 0;
            }
        }
        #endregion
    }

}
