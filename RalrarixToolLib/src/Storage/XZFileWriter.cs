/*
 * XzFileWriter collects named items in a memory stream, each written as a UTF-8 name length, the
 * name bytes, a data length and the data. CommitToFile puts an int -1 in front of the collected
 * bytes, compresses the result with StorageHelper.Compress and writes it to disk. Image files that
 * TextureGlobal marks as LOD images are first expanded by TextureLod into several items. Any
 * number of items may be added before CommitToFile, which writes everything added so far because
 * the stream is never cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Texture;

namespace Ralrarix.ToolLib.Storage
{
    class XzDataPackUnit 
    {
        public int Type;
        public byte[] Data;
        public XzDataPackUnit(byte[] data, int type)
        {
            Data = data;
            Type = type;
        }
    }

    public class XzFileWriter
    {
        private MemoryStream _stream;
        private BinaryWriter _outWriter;

        public XzFileWriter()
        {
            _stream = new MemoryStream();
            _outWriter = new BinaryWriter(_stream);
        }

        public void WriteEmptyXItem(string xItemName)
        {
            // The buffer holds ten zero bytes; WriteItem drops a zero-length buffer, and then no
            // item would be written.
            byte[] data = new byte[10];
            WriteItem(xItemName, data);
        }

        public void WriteItem(string itemName, byte[] dataFileBuf)
        {
            // Null or empty names and null or empty data are skipped without error, so nothing is
            // written for them.
            if (string.IsNullOrEmpty(itemName) || dataFileBuf == null || dataFileBuf.Length ==0)
            {
                return;
            }
            //先写item名称的长度和item名称
            byte[] nameBuf = Encoding.UTF8.GetBytes(itemName);
            // The prefix is the UTF-8 byte count, which differs from the character count for
            // non-ASCII names.
            _outWriter.Write(nameBuf.Length);
            _outWriter.Write(nameBuf);

            //再写item数据的长度和item数据
            _outWriter.Write(dataFileBuf.Length);
            _outWriter.Write(dataFileBuf, 0, dataFileBuf.Length);
        }

        public void WriteOneImageItemWithLod(string itemFileName, byte[] dataFileBuf)
        {
            string ext = Path.GetExtension(itemFileName).ToLower();
            if (TextureGlobal.IsLodImageFile(itemFileName))
            {
                List<string> itemFileNames;
                List<byte[]> dataBytesList;
                TextureLod.GetLodImageItems(dataFileBuf, Path.GetFileNameWithoutExtension(itemFileName),
                    out itemFileNames, out dataBytesList, ext, 512);

                // When the two lists differ in length, nothing is written for this image; null
                // entries in the list are skipped one by one.
                if (itemFileNames.Count == dataBytesList.Count)
                {
                    for (int i = 0; i < itemFileNames.Count; i++)
                    {
                        var newItemName = itemFileNames[i];
                        var dataFileBufNew = dataBytesList[i];
                        if (dataFileBufNew != null)
                        {
                            WriteItem(newItemName, dataFileBufNew);
                        }
                    }
                    return;
                }
            }
            else
            {
                // The directory part is removed, so the item name is just the file name with its
                // extension.
                WriteItem(Path.GetFileName(itemFileName), dataFileBuf);
                return;
            }
        }
        public void WriteOneDataFile(string dataFileName)
        {
            // Any exception from reading or writing is caught and the method just returns, so the
            // caller sees no error.
            try
            {
                
                byte[] dataFileBuf = StorageHelper.ReadFileData(dataFileName);
                if (dataFileBuf == null)
                {
                    return;
                }
                WriteOneImageItemWithLod(Path.GetFileName(dataFileName), dataFileBuf);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// 把流写成文件buf,用流多一层解析 内压层指针-1，方便扩充xz,xu等格式，
        /// </summary>
        /// <param name="destFileName"></param>
        public void CommitToFile(string destFileName)
        {
            // Flushes first so every pending item is in _stream before its bytes are copied.
            _outWriter.Flush();
            byte[] bufCollFiles = StorageHelper.StreamToBytes(_stream);
            MemoryStream tmpStream = new MemoryStream();
            BinaryWriter tmpWriter = new BinaryWriter(tmpStream);
            tmpWriter.Write(-1);
            tmpWriter.Write(bufCollFiles);
            tmpWriter.Flush();

            byte[] result = StorageHelper.Compress(StorageHelper.StreamToBytes(tmpStream));
            
            // When no writer is returned, the file is simply not written.
            BinaryWriter  outWriter= StorageHelper.OpenFileWriter(destFileName);
            if (outWriter != null)
            {
                outWriter.Write(result);
                StorageHelper.CloseBinaryWriter(outWriter);
            }
        }

        #region 特殊打包方式

        public static void WriteOneImageFile(string destDir,string itemName, byte[] data)
        {
            if (data == null)
            {
                return;
            }
            // destDir is joined by plain concatenation, so it must already end with a separator.
            var destFname = destDir + itemName + ".xz";
            XzFileWriter writer = new XzFileWriter();
            writer.WriteEmptyXItem("empty.x");
            writer.WriteItem(itemName, data);
            writer.CommitToFile(destFname);
        }

        #endregion 
    }
}
