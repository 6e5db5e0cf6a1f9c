/*
 * Packs tagged byte arrays into one buffer, writing each as a 4-byte type, a 4-byte length, then
 * its bytes, in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Ralrarix.ToolLib.Storage
{
    /// <summary>
    /// 将多个内存块形成一个新的内存块
    /// </summary>
    public class XzDataPack
    {
        public int Count {
            get { return _units.Count; }
        }
        public void AddData(byte[] data,int type = 0) 
        {
            // Null arrays are skipped, so they add nothing to Count or the output.
            if (data != null) {
                _units.Add(new XzDataPackUnit(data,type));
            }
        }
        public byte[] ToBytes() 
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            for (int i = 0; i < _units.Count; i++) 
            {
                var u = _units[i];
                // For example, a 3-byte array takes 4 + 4 + 3 = 11 bytes.
                bw.Write(u.Type);
                bw.Write(u.Data.Length);
                bw.Write(u.Data);
            }

            // An empty pack yields an empty array.
            return ms.ToArray();
        }
        List<XzDataPackUnit> _units = new List<XzDataPackUnit>();
    }
}
