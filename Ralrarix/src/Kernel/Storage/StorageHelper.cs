/*
 * Static helpers that move data between streams, byte arrays, files and WPF file dialogs, and also
 * gzip, base64 and text encoding. Object data goes out through PersistToBytes (Save into a
 * GeoBinaryWriter) and can be gzip-compressed, and it comes back in reverse through Uncompress and
 * PersistFromBytes. The only shared state is LastDialogOpenFile, which DialogLoad writes for
 * callers to read afterwards. Most methods catch exceptions and return null, false, an empty
 * result or their input unchanged, so callers must check return values. The exceptions are
 * ReadFromFileInfo, EnumSubDirPairs and PersistFromBytes, which let exceptions through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Resources;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using Ralrarix.Kernel.Xml;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Storage
{
    public class StorageHelper
    {
        /// <summary>
        /// Static, so every caller shares it. DialogLoad clears it on entry and sets it only after
        /// the chosen file has been read, so it stays "" after a cancel or a failure.
        /// </summary>
        public static string LastDialogOpenFile = "";

        /// <summary>
        /// Returns the content as a new array and never closes the input. A MemoryStream input is
        /// rewound and returned whole from position 0, whatever its current position. Any other
        /// stream is copied from its current position to its end.
        /// </summary>
        public static byte[] StreamToBytes(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            MemoryStream memStream;
            // No copy is made here, but the Seek below moves the caller's MemoryStream to position
            // 0 and then leaves it at its end.
            if (stream is MemoryStream)
            {
                memStream = stream as MemoryStream;
            }
            else
            {
                memStream = new MemoryStream();
                int nReadSize;
                byte[] bufBlock = new byte[1024];
                while (true)
                {
                    // Read returning 0 marks the end of the stream. A short read just writes fewer
                    // bytes and the loop goes on.
                    nReadSize = stream.Read(bufBlock, 0, bufBlock.Length);
                    if (nReadSize <= 0)
                    {
                        break;
                    }
                    memStream.Write(bufBlock, 0, nReadSize);
                }
            }
            byte[] data = new byte[memStream.Length];
            memStream.Seek(0, SeekOrigin.Begin);
            memStream.Read(data, 0, data.Length);
            // 关闭内存流时，不能关闭原始传入流，避免对传入流的破坏
            return data;
        }

        /// <summary>
        /// Returns null for both null and empty input. The stream is rewound so a reader starts at
        /// byte 0.
        /// </summary>
        public static Stream ByteToStream(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            MemoryStream memStream = new MemoryStream();
            memStream.Write(data, 0, data.Length);
            memStream.Seek(0, SeekOrigin.Begin);
            return memStream;
        }

        /// <summary>
        /// The object writes itself through a GeoBinaryWriter into a memory stream. StreamToBytes
        /// then rewinds that stream, so everything written from position 0 is returned.
        /// </summary>
        public static byte[] PersistToBytes(IBinaryPersist binaryPersist)
        {
            if (binaryPersist == null)
            {
                return null;
            }
            MemoryStream stream = new MemoryStream();
            GeoBinaryWriter writer = new GeoBinaryWriter(stream);
            binaryPersist.Save(writer);
            stream.Flush();
            byte[] data = StreamToBytes(stream);
            // 关闭内存流不能关闭原始流，避免对原始流的破坏
            return data;
        }

        /// <summary>
        /// binaryPersist must be non-null. It returns false only for null data, returns true once
        /// Load returns, and any exception from Load reaches the caller.
        /// </summary>
        public static bool PersistFromBytes(IBinaryPersist binaryPersist, byte[] data)
        {
            if (data == null)
            {
                return false;
            }
            MemoryStream stream = new MemoryStream(data);
            GeoBinaryReader reader = new GeoBinaryReader(stream);
            binaryPersist.Load(reader);
            // 关闭流
            stream.Close();
            return true;
        }

        /// <summary>
        /// Matches the gzip header: magic 1F 8B, method 08 (deflate) and a flags byte of 00. So a
        /// gzip stream with any header flag set, or data under 4 bytes, counts as not compressed.
        /// </summary>
        public static bool IsCompressedData(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return false;
            }
            return data[0] == 0x1F && data[1] == 0x8B && data[2] == 0x08 && data[3] == 0x00;
        }

        /// <summary>
        /// Null or empty input gives null. On any exception the raw input comes back unchanged, so
        /// the result alone does not show whether compression happened; IsCompressedData can tell.
        /// </summary>
        public static byte[] Compress(byte[] rawData)
        {
            try
            {
                if (rawData == null || rawData.Length == 0)
                {
                    return null;
                }
                MemoryStream dataInstream = new System.IO.MemoryStream();
                GZipOutputStream gzipOutStream = new GZipOutputStream(dataInstream);
                gzipOutStream.Write(rawData, 0, rawData.Length);
                gzipOutStream.Flush();
                // Finish writes the remaining deflate data and the gzip trailer. Without it,
                // ToArray would return a truncated stream.
                gzipOutStream.Finish();
                return dataInstream.ToArray();
            }
            catch
            {
            }
            return rawData;
        }

        /// <summary>
        /// Null or empty gives null. On any exception the input comes back as given, so bytes that
        /// fail to decompress pass through unchanged.
        /// </summary>
        public static byte[] Uncompress(byte[] zipData)
        {
            try
            {
                if (zipData == null || zipData.Length == 0)
                {
                    return null;
                }
                GZipInputStream gzipInStream = new GZipInputStream(new MemoryStream(zipData));
                byte[] buf = new byte[16 * 1024];
                int leftLen = buf.Length;
                int curPos = 0;
                MemoryStream dataOutStream = new MemoryStream();
                while (true)
                {
                    // curPos stays 0 and leftLen stays the full 16 KB, so each Read refills the
                    // buffer from its start, and only the first nCurLen bytes are copied out.
                    int nCurLen = gzipInStream.Read(buf, curPos, leftLen);
                    if (nCurLen <= 0)
                    {
                        break;
                    }
                    dataOutStream.Write(buf, 0, nCurLen);
                }
                // StreamToBytes rewinds the MemoryStream, so the whole decompressed output is
                // returned.
                return StreamToBytes(dataOutStream);
            }
            catch
            {
            }
            return zipData;
        }

        /// <summary>
        /// Encodes the text as UTF-16LE (Encoding.Unicode), gzips it and then base64-encodes it.
        /// For example, "ab" becomes the bytes 61 00 62 00 before compression. Null or empty text
        /// gives "".
        /// </summary>
        public static string CompressToBase64(string strRaw)
        {
            if (string.IsNullOrEmpty(strRaw))
            {
                return "";
            }
            byte[] rawData = System.Text.Encoding.Unicode.GetBytes(strRaw);
            byte[] zipData = Compress(rawData);
            return Convert.ToBase64String(zipData);
        }

        /// <summary>
        /// Reverses CompressToBase64. Because Uncompress falls back to returning its input, base64
        /// of plain UTF-16LE bytes also decodes to the text. Invalid base64 throws FormatException
        /// to the caller.
        /// </summary>
        public static string UnCompressFromBase64(string strBase64)
        {
            byte[] zipData = Convert.FromBase64String(strBase64);
            byte[] rawData = Uncompress(zipData);
            char[] chs = System.Text.Encoding.Unicode.GetChars(rawData);
            return new string(chs);
        }

        /// <summary>
        /// Decodes the bytes to text with EncodingHelper.DecodingGb2String, parses it as XML and
        /// reads the string at /base64Binary. It returns null when that string is empty, and the
        /// decoded bytes otherwise.
        /// </summary>
        public static byte[] ExtractGb2312Base64(byte[] rawData)
        {
            if (rawData == null)
            {
                return null;
            }
            byte[] data = null;
            string strBase64 = XmlDataReader.FromString(EncodingHelper.DecodingGb2String(rawData)).ReadString("/base64Binary",null);
            if (strBase64.Length > 0)
            {
                data = Convert.FromBase64String(strBase64);
            }
            return data;
        }

        /// <summary>
        /// Resolves a relative URI through WPF Application.GetResourceStream. Returns null when the
        /// resource is absent or any step throws.
        /// </summary>
        public static byte[] LoadResourceData(string resourceUriName)
        {
            try
            {
                StreamResourceInfo shaderResource = Application.GetResourceStream(new Uri(resourceUriName, UriKind.Relative));
                if (shaderResource != null && shaderResource.Stream != null)
                {
                    return StreamToBytes(shaderResource.Stream);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Converts the stream with StreamToBytes and then delegates. A MemoryStream is therefore
        /// saved whole from position 0, and other streams from their current position.
        /// </summary>
        public static bool DialogSave(Stream fileContent, string fileFilter = "", string fileExt = "", string defaultFileName = "", int filterIndex = 1)
        {
            if (fileContent == null)
            {
                return false;
            }
            byte[] data = StreamToBytes(fileContent);

            return DialogSave(data, fileFilter, fileExt, defaultFileName, filterIndex);
        }

        /// <summary>
        /// Returns false on a cancelled dialog, and also after showing a message box when opening
        /// or writing throws. An empty array still creates an empty file.
        /// </summary>
        public static bool DialogSave(byte[] fileContent, string fileFilter = "", string fileExt = "", string defaultFileName = "", int filterIndex = 1)
        {
            if (fileContent == null)
            {
                return false;
            }
            try
            {
                Stream outStream = DialogSaveFileStream(fileFilter, fileExt, defaultFileName, filterIndex);
                if (outStream != null)
                {
                    outStream.Write(fileContent, 0, fileContent.Length);
                    outStream.Close();
                    return true;
                }
            }
            catch
            {
                MessageBox.Show("文件不能写入！");
            }
            return false;
        }

        /// <summary>
        /// The default extension is "dat". With no filter given, one is built from the extension;
        /// for example, "png" gives "png (*.png)|*.png|所有文件 (*.*)|*.*". Returns null on cancel,
        /// otherwise an open stream that the caller must close.
        /// </summary>
        public static Stream DialogSaveFileStream(string fileFilter = "", string fileExt = "", string defaultFileName = "", int filterIndex = 1)
        {
            if (string.IsNullOrEmpty(fileExt))
            {
                fileExt = "dat";
            }
            if (string.IsNullOrEmpty(fileFilter))
            {
                fileFilter = string.Format("{0} (*.{1})|*.{2}|所有文件 (*.*)|*.*", fileExt, fileExt, fileExt);
            }
            Microsoft.Win32.SaveFileDialog opsf = new Microsoft.Win32.SaveFileDialog();
            opsf.DefaultExt = fileExt;
            opsf.Filter = fileFilter;
            // FilterIndex is 1-based, so the default of 1 selects the first filter pair.
            opsf.FilterIndex = filterIndex;
            opsf.FileName = defaultFileName;
            if (opsf.ShowDialog() == true)
            {
                return opsf.OpenFile();
            }
            return null;
        }

        /// <summary>
        /// Shows a single-file open dialog and reads the whole file. Cancel gives null, and any
        /// exception is shown in full in a message box and then gives null.
        /// </summary>
        public static byte[] DialogLoad(string fileFilter = "", int filterIndex = 0)
        {
            LastDialogOpenFile = "";
            try
            {
                Microsoft.Win32.OpenFileDialog opsf = new Microsoft.Win32.OpenFileDialog();
                opsf.Multiselect = false;
                opsf.Filter = fileFilter;
                opsf.FilterIndex = filterIndex;
                if (opsf.ShowDialog() == true)
                {
                    using (Stream fileStream = DialogOpenFileStream(opsf))
                    {
                        // The buffer is sized from the stream length before reading.
                        byte[] data = new byte[fileStream.Length];
                        fileStream.Read(data, 0, data.Length);

                        // Set only after the read succeeds, so the field never names a file whose
                        // data was not returned.
                        LastDialogOpenFile = opsf.FileName;
                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Opens the file selected in the dialog; the caller owns the returned stream and must
        /// dispose it.
        /// </summary>
        public static Stream DialogOpenFileStream(Microsoft.Win32.OpenFileDialog dialog)
        {
            return dialog.OpenFile();
        }

        /// <summary>
        /// Builds one FileInfo per selected name, in the dialog's order; with nothing selected the
        /// list is empty.
        /// </summary>
        public static List<FileInfo> DialogGetFileInfos(Microsoft.Win32.OpenFileDialog dialog)
        {
            List<FileInfo> fileInfos = new List<FileInfo>();
            foreach (string strFile in dialog.FileNames)
            {
                fileInfos.Add(new FileInfo(strFile));
            }
            return fileInfos;
        }

        /// <summary>
        /// Creates the directory, with any missing parents, only when it is absent; existing
        /// contents are kept.
        /// </summary>
        public static void CreateDir(string dir)
        {
            string strDir = dir;
            CheckDir(ref strDir);
            if (!Directory.Exists(strDir))
            {
                Directory.CreateDirectory(strDir);
            }
        }

        /// <summary>
        /// Deletes the whole existing tree and then recreates it empty, so anything inside is lost.
        /// </summary>
        public static void CreateDirTrunc(string dir)
        {
            string strDir = dir;
            CheckDir(ref strDir);
            if (Directory.Exists(strDir))
            {
                Directory.Delete(strDir,true);
            }
            Directory.CreateDirectory(strDir);
        }

        /// <summary>
        /// Appends a backslash when the last character is not one. For example, "C:\data" becomes
        /// "C:\data\". A trailing '/' is not recognised, and null or empty is left as is.
        /// </summary>
        public static void CheckDir(ref string dir)
        {
            if (dir == null || dir.Length <= 0)
            {
                return;
            }
            if (dir[dir.Length - 1] != '\\')
            {
                dir = dir + '\\';
            }
        }

        /// <summary>
        /// Value-returning form of CheckDir that leaves the caller's variable untouched.
        /// </summary>
        public static string ToValidDir(string dir)
        {
            string strDir = dir;
            CheckDir(ref strDir);
            return strDir;
        }

        /// <summary>
        /// A backslash wins anywhere in the string. Only when there is none is the last '/' used,
        /// so "a/b\c/d" gives 3, not 5. It returns -1 when neither is found.
        /// </summary>
        public static int FindFileSeperatorPos(string fullPath)
        {
            int nPos = fullPath.LastIndexOf('\\');
            if (nPos >= 0)
            {
                return nPos;
            }
            return fullPath.LastIndexOf('/');
        }

        /// <summary>
        /// Keeps the separator. For example, "dir\file.txt" gives "dir\". Without a separator the
        /// input is returned unchanged.
        /// </summary>
        public static string ExtractPath(string fullPath)
        {
            int nPos = FindFileSeperatorPos(fullPath);
            if (nPos >= 0)
            {
                return fullPath.Substring(0, nPos + 1);
            }
            return fullPath;
        }

        /// <summary>
        /// Strips trailing backslashes and then takes what follows the last remaining backslash.
        /// For example, "C:\a\b\\" trims to "C:\a\b", the backslash is at 4, and the result is "b".
        /// If that backslash is at index 0 or absent, the original string comes back, trailing
        /// backslashes included.
        /// </summary>
        public static string GetLastSubDirName(string dir)
        {
            string strDir = dir;
            int nLen = strDir.Length - 1;
            for (; nLen >= 0; nLen--)
            {
                char ch = strDir[nLen];
                if (ch != '\\')
                {
                    break;
                }
            }
            strDir = strDir.Substring(0, nLen + 1);
            int nPos = strDir.LastIndexOf("\\");
            if (nPos > 0)
            {
                return strDir.Substring(nPos + 1, strDir.Length - nPos - 1);
            }
            return dir;
        }

        /// <summary>
        /// Fills two parallel lists, where srcDirs[i] maps to destDirs[i], in depth-first pre-order
        /// with the root first. For example, "C:\src" with a subfolder x and destDir "D:\dst" gives
        /// ["C:\src","C:\src\x"] and ["D:\dst","D:\dst\x"]. Exceptions from enumeration reach the
        /// caller.
        /// </summary>
        public static void EnumSubDirPairs(string curDir,string destDir, out List<string> srcDirs, out List<string> destDirs)
        {
            srcDirs = new List<string>();
            destDirs = new List<string>();
            EnumSubDirsRecursive(curDir, destDir, srcDirs, destDirs);
        }

        private static void EnumSubDirsRecursive(string curDir,string destDir, List<string> srcDirs, List<string> destDirs)
        {
            srcDirs.Add(curDir);
            destDirs.Add(destDir);
            IEnumerable<string> subDirs = Directory.EnumerateDirectories(curDir);
            if (subDirs != null)
            {
                foreach (string fullPath in subDirs)
                {
                    string strDirName = Path.GetFileName(fullPath);
                    // The destination is built by joining with a backslash, so a destDir that
                    // already ends in one yields a doubled separator.
                    EnumSubDirsRecursive(fullPath, destDir+"\\"+ strDirName, srcDirs, destDirs);
                }
            }
        }

        /// <summary>
        /// Searches only the top level of srcDir, one pattern at a time. Results keep the pattern
        /// order, and a file matched by two patterns appears twice.
        /// </summary>
        public static List<string> GetFiles(string srcDir, List<string> searchPatterns)
        {
            List<string> fileList = new List<string>();
            foreach (string strPattern in searchPatterns)
            {
                string[] fileNames = Directory.GetFiles(srcDir, strPattern);
                if (fileNames != null && fileNames.Length > 0)
                {
                    fileList.AddRange(fileNames);
                }
            }
            return fileList;
        }

        /// <summary>
        /// Deletes the files, recurses into the subdirectories and finally removes the now-empty
        /// directory. Any exception, such as a read-only file or a locked file, gives false, but
        /// files already deleted stay deleted.
        /// </summary>
        public static bool DeleteFilesRecursive(string path)
        {
            if (!Directory.Exists(path))
            {
                return false;
            }
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            FileInfo[] fileInfos = dirInfo.GetFiles();
            try
            {
                //删除文件
                foreach (FileInfo fi in fileInfos)
                {
                    File.Delete(fi.FullName);
                }
                //获取目录下的子目录个数，当大于0时循环遍历子目录下的每个文件夹删除
                if (dirInfo.GetDirectories().Length != 0)
                {
                    foreach (DirectoryInfo dir in dirInfo.GetDirectories())
                    {
                        // The Contains checks are case-sensitive. A skipped folder stays in place,
                        // so the non-recursive Directory.Delete below throws on the non-empty
                        // parent and the method returns false.
                        if (!dir.Name.Contains("$") && !dir.Name.Contains("Boot"))  //过滤掉文件夹名为"$RECYCLE.BIN"(回收站)和"Boot"的文件夹
                        {
                            // The recursive result is ignored. A child that fails leaves content
                            // behind, which makes the parent's delete throw as well.
                            DeleteFilesRecursive(dirInfo.ToString() + "\\" + dir.Name);  //递归调用删除子目录下的内容
                        }
                    }
                }
                Directory.Delete(path);  //删除目录
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sizes the buffer from FileInfo.Length and opens with FileShare.Read, so other readers
        /// may share the file but writers are refused. A missing file or any exception gives null.
        /// </summary>
        public static byte[] ReadFileData(string dataFileName)
        {
            try
            {
                if(!File.Exists(dataFileName))
                {
                    return null;
                }
                FileInfo fileInfo = new FileInfo(dataFileName);
                byte[] data = new byte[fileInfo.Length];
                FileStream fileStream = File.Open(dataFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                fileStream.Read(data, 0, data.Length);
                fileStream.Close();
                return data;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// With isOverwrite false an existing file is left alone and false is returned. The result
        /// is true only when the stream opened and the write did not throw.
        /// </summary>
        public static bool WriteFileData(string dataFileName, byte[] data, bool isOverwrite = true)
        {
            if(data == null)
            {
                return false;
            }
            if (!isOverwrite)
            {
                if (File.Exists(dataFileName))
                {
                    return false;
                }
            }
            try
            {
                FileStream fileStream = OpenFileStreamToWrite(dataFileName);
                if (fileStream != null)
                {
                    fileStream.Write(data, 0, data.Length);
                    fileStream.Close();
                }
                return fileStream != null;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Unlike ReadFileData, open and read exceptions reach the caller; the using block closes
        /// the stream in either case.
        /// </summary>
        public static byte[] ReadFromFileInfo(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                return null;
            }
            using (FileStream fileStream = fileInfo.OpenRead())
            {
                byte[] data = new byte[fileStream.Length];
                fileStream.Read(data, 0, data.Length);
                return data;
            }
        }

        /// <summary>
        /// Returns null when OpenFileStreamToWrite cannot open the file. Close the writer with
        /// CloseBinaryWriter.
        /// </summary>
        public static BinaryWriter OpenFileBinaryWriter(string fileName)
        {
            FileStream stream = OpenFileStreamToWrite(fileName);
            if (stream != null)
            {
                return new BinaryWriter(stream);
            }
            return null;
        }

        /// <summary>
        /// Flushing first makes buffered bytes reach the file before the underlying stream closes.
        /// </summary>
        public static void CloseBinaryWriter(BinaryWriter writer)
        {
            if (writer != null)
            {
                writer.Flush();
                writer.BaseStream.Close();// 关闭基础流
                writer.Close();
            }
        }

        /// <summary>
        /// An existing file is truncated to zero length and a new one is created. FileShare.None
        /// locks it until closed. Any failure, such as a missing folder, gives null.
        /// </summary>
        public static FileStream OpenFileStreamToWrite(string fileName)
        {
            try
            {
                FileStream stream;
                if (File.Exists(fileName))
                {
                    stream = File.Open(fileName, FileMode.Truncate, FileAccess.Write, FileShare.None);
                }
                else
                {
                    stream = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                return stream;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Same open as OpenFileBinaryWriter; pair it with CloseWriter.
        /// </summary>
        public static BinaryWriter OpenFileWriter(string fileName)
        {
            FileStream stream = OpenFileStreamToWrite(fileName);
            if (stream != null)
            {
                return new BinaryWriter(stream);
            }
            return null;
        }

        public static void CloseWriter(BinaryWriter writer)
        {
            if (writer != null)
            {
                writer.Flush();
                writer.BaseStream.Close();// 关闭基础流
                writer.Close();
            }
        }

        /// <summary>
        /// Returns null when the file cannot be opened for reading; release it with
        /// CloseBinaryReader.
        /// </summary>
        public static BinaryReader OpenFileBinaryReader(string fileName)
        {
            FileStream stream = OpenFileStreamToRead(fileName);
            if (stream != null)
            {
                return new BinaryReader(stream);
            }
            return null;
        }

        public static void CloseBinaryReader(BinaryReader reader)
        {
            if (reader != null)
            {
                reader.BaseStream.Close();// 关闭基础流
                reader.Close();
            }
        }

        /// <summary>
        /// FileMode.Open fails on a missing file, and that or any other failure gives null.
        /// </summary>
        public static FileStream OpenFileStreamToRead(string fileName)
        {
            try
            {
                return File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Decodes as GB2312, but this StreamReader constructor also detects byte-order marks, so a
        /// UTF-8 or UTF-16 file with a BOM is read in that encoding. Any failure gives null.
        /// </summary>
        public static StreamReader OpenTextReader(string fileName)
        {
            try
            {
                return new StreamReader(fileName, System.Text.Encoding.GetEncoding("GB2312"));
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Line terminators are stripped. An unopenable file gives an empty list, and an exception
        /// partway through returns the lines read so far.
        /// </summary>
        public static List<string> ReadLinesFromFile(string fileName)
        {
            List<string> lines = new List<string>();

            try
            {
                StreamReader reader = OpenTextReader(fileName);
                if (reader == null)
                {
                    return lines;
                }

                while (true)
                {
                    string strLine = reader.ReadLine();
                    if (strLine == null)
                    {
                        break;
                    }
                    lines.Add(strLine);
                }
                reader.Close();
            }
            catch
            {
            }
            return lines;
        }

        /// <summary>
        /// Returns "" when the file cannot be opened or reading throws.
        /// </summary>
        public static string ReadStringFromFile(string fileName)
        {
            string strLines = "";
            try
            {
                StreamReader reader = OpenTextReader(fileName);
                if (reader == null)
                {
                    return strLines;
                }

                strLines = reader.ReadToEnd();
                reader.Close();
            }
            catch
            {
            }
            return strLines;
        }

        /// <summary>
        /// Null entries are skipped, and each other line gets the writer's newline. A null list
        /// throws inside the try and yields false.
        /// </summary>
        public static bool WriteLinesToFile(List<string> lines, string fileName)
        {
            try
            {
                StreamWriter writer = OpenTextWriter(fileName);
                if (writer == null)
                {
                    return false;
                }

                for (int i = 0; i < lines.Count; i++)
                {
                    string strLine = lines[i];
                    if(strLine != null)
                    {
                        writer.WriteLine(strLine);
                    }
                }
                writer.Flush();
                writer.Close();
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Truncates an existing file or creates a new one, with GB2312 encoding.
        /// FileShare.ReadWrite lets others open the file meanwhile. Exceptions are not caught here;
        /// WriteLinesToFile catches them.
        /// </summary>
        public static StreamWriter OpenTextWriter(string fileName)
        {
            FileStream fs;
            if (File.Exists(fileName))
            {
                fs = new FileStream(fileName, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite);
            }
            else
            {
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            }
            return new StreamWriter(fs, System.Text.Encoding.GetEncoding("GB2312"));
        }
    }
}
