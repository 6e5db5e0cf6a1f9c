/*
 * Parses a binary container that holds a named mesh, its model bytes and a series of named images.
 * Each item is an Int32 length followed by that many bytes, and names are GB2312 text. FromXZData
 * fills a new reader, and ReadImageData later looks images up by name in the two parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Storage
{
    public class XzFileReader
    {
        public byte[] modelData;
        public string meshName = "";
        /// <summary>
        /// imageNames and imageDatas are parallel lists: entry i of one belongs with entry i of the
        /// other.
        /// </summary>
        public List<string> imageNames = new List<string>();
        public List<byte[]> imageDatas = new List<byte[]>();

        public XzFileReader()
        {
        }

        /// <summary>
        /// Names are matched case-insensitively, and with duplicate names the last match wins.
        /// Returns null when nothing matches or the stored data is null. The result is passed
        /// through MemoryHelper.CloneArray.
        /// </summary>
        public byte[] ReadImageData(string imageName)
        {
            byte[] data = null;
            for (int i = 0; i < imageNames.Count; i++)
            {
                string shortName = imageNames[i];
                if (imageName.ToLower() == shortName.ToLower())
                {
                    byte[] curData = imageDatas[i];
                    if (curData != null)
                    {
                        data = MemoryHelper.CloneArray(curData);
                    }
                }
            }
            return data;
        }

        public static XzFileReader FromXZData(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            // The whole container may itself be gzipped.
            if (StorageHelper.IsCompressedData(data))
            {
                data = StorageHelper.Uncompress(data);
            }
            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            XzFileReader xzReader = new XzFileReader();

            // 读取网格名称及模型数据
            int nCount = reader.ReadInt32();
            // These header reads are outside the try, so a malformed header throws to the caller.
            byte[] shortNameGb = reader.ReadBytes(nCount);
            xzReader.meshName = EncodingHelper.DecodingGb2String(shortNameGb);

            nCount = reader.ReadInt32();
            byte[] modelData = reader.ReadBytes(nCount);

            // 读取所有贴图数据
            try
            {
                // Records are read until one throws, normally BinaryReader's end-of-stream error
                // at the next length. A record is added only after all four reads succeed.
                // ReadBytes returns fewer bytes at the end instead of throwing, so a truncated
                // last image is kept short.
                while (true)
                {
                    nCount = reader.ReadInt32();
                    shortNameGb = reader.ReadBytes(nCount);

                    int nLength = reader.ReadInt32();
                    byte[] imageData = reader.ReadBytes(nLength);

                    string strShortName = EncodingHelper.DecodingGb2String(shortNameGb);
                    xzReader.imageNames.Add(strShortName);
                    // Entries whose name contains '.dsx' are always passed to Uncompress, which
                    // returns them unchanged if they are not gzip.
                    if (strShortName.IndexOf(".dsx") >= 0)
                    {
                        imageData = StorageHelper.Uncompress(imageData);
                    }
                    xzReader.imageDatas.Add(imageData);
                }
            }
            catch (Exception)
            {
            }
            // Model bytes are inflated only when they carry the gzip header.
            if (StorageHelper.IsCompressedData(modelData))
            {
                xzReader.modelData = StorageHelper.Uncompress(modelData);
            }
            else
            {
                xzReader.modelData = modelData;
            }
            return xzReader;
        }
    }
}
