/*
 * Writes a list of geometries as a shapefile pair: the .shp main file and an .SHX index beside it.
 * Export first seeks both writers past the 100-byte header and writes one record per non-null
 * point, line or polygon. Meanwhile m_nRecNum, m_nFileLen, m_nContentLen and m_nOffset track
 * record numbers and lengths in 16-bit words. Only after the records does it seek back to write
 * both headers, so the headers carry the final lengths. Ints marked for reversal are byte-swapped
 * before BinaryWriter's little-endian write, giving big-endian fields on a little-endian machine.
 * The header's shape type comes from the first geometry.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Exchange
{
    public class ShpExport
    {
        /// <summary>
        /// Set by Export and read by the record writers; it holds the caller's list by reference.
        /// </summary>
        List<Geometry> _geoSet = null;
        /// <summary>
        /// Both writers exist only during one Export call; CloseFiles closes them and sets them
        /// back to null.
        /// </summary>
        BinaryWriter _dataFileWriter = null;
        BinaryWriter _indexFileWriter = null;

        /// <summary>
        /// Content length of the record just written, in 16-bit words, not counting its 8-byte
        /// record header; WriteIndexFile copies it into the index entry.
        /// </summary>
        private int m_nContentLen; // 数据库文件中记录长度
        /// <summary>
        /// Start of the current record in 16-bit words, taken from m_nFileLen by WriteIndexFile;
        /// Export sets it to 100 only to seek past the headers, in bytes.
        /// </summary>
        private int m_nOffset; // 偏移量
        private int m_nShapeType; // Shape 类型
        /// <summary>
        /// Running .shp length in 16-bit words: it starts at 50 for the 100-byte header and grows
        /// by 4 plus the content length per record. Example: a header plus one point record gives
        /// 50 + 4 + 10 = 64 words, 128 bytes.
        /// </summary>
        private int m_nFileLen; // 数据文件长度
        /// <summary>
        /// Number given to the next record, starting at 1; after n records it is n + 1, which
        /// WriteIndexHeader uses to size the index.
        /// </summary>
        private int m_nRecNum; // 记录序号

        /// <summary>
        /// Returns false without writing when geoSet is null, when the extension is not .shp in any
        /// letter case, or when either file cannot be created. FileMode.Create replaces existing
        /// files of the same names.
        /// </summary>
        public bool Export(List<Geometry> geoSet, string szOutFile)
        {
            _geoSet = geoSet;
            if (_geoSet == null)
            {
                return false;
            }
            //只支持最基本的几类几何对象
            if (Path.GetExtension(szOutFile).ToUpper() != ".SHP")
            {
                return false;
            }

            // Uses the output's directory and base name with an .SHX extension, e.g. roads.shp
            // gives roads.SHX.
            string idxFile = Path.Combine(Path.GetDirectoryName(szOutFile), Path.GetFileNameWithoutExtension(szOutFile) + ".SHX");
            try
            {
                FileStream fs = new FileStream(szOutFile, FileMode.Create);
                FileStream fs1 = new FileStream(idxFile, FileMode.Create);
                _dataFileWriter = new BinaryWriter(fs);
                _indexFileWriter = new BinaryWriter(fs1);
            }
            catch
            {
                return false;
            }

            m_nContentLen = 0; // 初始值
            m_nOffset = 100;
            // Later geometries of other kinds are still written with their own record type; an
            // empty list or an unmapped first kind gives 0 here.
            m_nShapeType = _geoSet.Count > 0 ? GeometryTypeToShapeType(_geoSet[0].GeoType) : 0; // 按第一个对象的类型
            m_nFileLen = 50;
            m_nRecNum = 1;
            // Records go first, after the space left for the header, because the header needs the
            // final file length.
            _dataFileWriter.Seek(m_nOffset, SeekOrigin.Begin);// 移到文件指针到头部记录的后面
            _indexFileWriter.Seek(m_nOffset, SeekOrigin.Begin);// 索引的头部记录为100个字节

            bool isOk = true;//标记是否成功

            // The extent covers the whole list and goes into both headers.
            Rect bound = Geometry.CalcBounds(_geoSet);

            if (!WriteGeometrySet(_geoSet))
            {
                isOk = false;
            }
            // Runs after all records so m_nFileLen and m_nRecNum hold their final values; the ||
            // skips the index header if the data header fails.
            if (!WriteHeader(bound) || !WriteIndexHeader(bound))
            {
                isOk = false;
            }

            // Runs whether or not a step above failed; flushing and closing commit both files.
            CloseFiles();

            return isOk;
        }

        private void CloseFiles()
        {
            if (_dataFileWriter != null)
            {
                _dataFileWriter.Flush();
                _dataFileWriter.Close();
            }
            if (_indexFileWriter != null)
            {
                _indexFileWriter.Flush();
                _indexFileWriter.Close();
            }
            _dataFileWriter = null;
            _indexFileWriter = null;
        }

        /// <summary>
        /// Maps the three supported kinds to shape type codes; any other kind gives 0.
        /// </summary>
        private int GeometryTypeToShapeType(GeoType geoType)
        {
            switch (geoType)
            {
                case GeoType.Point:
                    {
                        return (int)ShapeElemType.point;
                    }
                case GeoType.Line:
                    {
                        return (int)ShapeElemType.polyline;
                    }
                case GeoType.Polygon:
                    {
                        return (int)ShapeElemType.poly;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Reverses the array in place with len / 2 swaps; for a 4-byte int, bytes 0 and 3 trade
        /// places, then 1 and 2.
        /// </summary>
        private void SwapBytes(byte[] bytes)
        {
            byte tmp;
            int i = 0;
            int len = bytes.Length;
            for (int iMax = len / 2; i < iMax; i++)
            {
                tmp = bytes[i];
                bytes[i] = bytes[len - 1 - i];
                bytes[len - 1 - i] = tmp;
            }
        }

        /// <summary>
        /// With bReverse the int's bytes are swapped and reinterpreted, and BinaryWriter writes
        /// that little-endian, so 9994 lands as 00 00 27 0A on a little-endian machine. Without it
        /// the value is written little-endian.
        /// </summary>
        private void WriteIntInner(BinaryWriter writer, int nData, bool bReverse)
        {
            if (bReverse)
            {
                byte[] bytes = BitConverter.GetBytes(nData);
                SwapBytes(bytes);
                writer.Write(BitConverter.ToInt32(bytes, 0));
            }
            else
            {
                writer.Write(nData);
            }
        }

        /// <summary>
        /// Same byte reversal as WriteIntInner for an 8-byte double; every caller here passes
        /// false.
        /// </summary>
        private void WriteDoubleInner(BinaryWriter writer, double dfData, bool bReverse)
        {
            if (bReverse)
            {
                byte[] bytes = BitConverter.GetBytes(dfData);
                SwapBytes(bytes);
                writer.Write(BitConverter.ToDouble(bytes, 0));
            }
            else
            {
                writer.Write(dfData);
            }
        }

        /// <summary>
        /// WriteInt and WriteDouble target the .shp, WriteIndexInt and WriteIndexDouble the index.
        /// </summary>
        private void WriteInt(int nData, bool bReverse = false)
        {
            WriteIntInner(_dataFileWriter, nData, bReverse);
        }

        private void WriteDouble(double dfData, bool bReverse = false)
        {
            WriteDoubleInner(_dataFileWriter, dfData, bReverse);
        }

        private void WriteIndexInt(int nData, bool bReverse = false)
        {
            WriteIntInner(_indexFileWriter, nData, bReverse);
        }

        private void WriteIndexDouble(double dfData, bool bReverse = false)
        {
            WriteDoubleInner(_indexFileWriter, dfData, bReverse);
        }

        /// <summary>
        /// Rewrites the .shp header at offset 0: nine ints (code, five zeros, big-endian length in
        /// words, then version and type little-endian), four extent doubles and eight zero ints, 36
        /// + 32 + 32 = 100 bytes.
        /// </summary>
        private bool WriteHeader(Rect rect)
        {
            if (_dataFileWriter == null)
            {
                return false;
            }

            _dataFileWriter.Seek(0, SeekOrigin.Begin);
            int nUnused = 0;

            #region 第一部分包含9个字段，每个字段为一个32位整数，大端排序。
            const int nFileCodeOrder = 0x270A;
            WriteInt(nFileCodeOrder, true); //文件编码，定值：9994

            for (int i = 0; i < 5; i++) //未使用
            {
                WriteInt(nUnused, true);
            }
            WriteInt(m_nFileLen, true); //以16位字为单位的文件长度(此字段对应的文件字长包含头文件100字节）
            const int nVersion = 1000; //版本
            WriteInt(nVersion);
            WriteInt(m_nShapeType); //Shape 类型
            #endregion

            #region   第一部分剩余64个字节，存放4个8字节大的数值数据（小端排序）
            // Left, Top, Right, Bottom serve as minimum X, minimum Y, maximum X, maximum Y.
            WriteDouble(rect.Left);
            WriteDouble(rect.Top);
            WriteDouble(rect.Right);
            WriteDouble(rect.Bottom);
            #endregion

            #region //第一部分的剩余字段为8个32位的整数，保留由将来扩展用（大端排序）
            for (int i = 0; i < 8; i++)
            {
                WriteInt(nUnused, true);
            }
            #endregion

            return true;

        }

        /// <summary>
        /// Same layout as WriteHeader, except the length is 50 header words plus 4 per 8-byte
        /// entry. Example: after three records m_nRecNum is 4, giving 50 + 3 * 4 = 62 words, 124
        /// bytes.
        /// </summary>
        private bool WriteIndexHeader(Rect rect)
        {
            if (_dataFileWriter == null)
            {
                return false;
            }

            _indexFileWriter.Seek(0, SeekOrigin.Begin);
            int nUnused = 0;

            #region 第一部分包含9个字段，每个字段为一个32位整数，大端排序。
            const int nFileCodeOrder = 0x270A;
            WriteIndexInt(nFileCodeOrder, true); //文件编码，定值：9994

            for (int i = 0; i < 5; i++) //未使用
            {
                WriteIndexInt(nUnused, true);
            }

            //以16位字为单位的文件长度(此字段对应的文件字长包含头文件100字节）
            WriteIndexInt(50 + (this.m_nRecNum - 1) * 4, true);
            const int nVersion = 1000; //版本
            WriteIndexInt(nVersion);
            WriteIndexInt(m_nShapeType); //Shape 类型
            #endregion

            #region   第一部分剩余64个字节，存放4个8字节大的数值数据（小端排序）

            WriteIndexDouble(rect.Left);
            WriteIndexDouble(rect.Top);
            WriteIndexDouble(rect.Right);
            WriteIndexDouble(rect.Bottom);
            #endregion

            #region//第一部分的剩余字段为8个32位的整数，保留由将来扩展用（大端排序）
            for (int i = 0; i < 8; i++)
            {
                WriteIndexInt(nUnused, true);
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Appends one 8-byte index entry, the record's offset and content length in big-endian
        /// words. It must run after m_nContentLen is set and before m_nFileLen grows, so the offset
        /// is where this record begins; the first gets 50.
        /// </summary>
        private bool WriteIndexFile()
        {
            if (_indexFileWriter == null)
            {
                return false;
            }

            //索引文件的记录区：8字节为一记录，记录每一条Shape记录与Shape记录头部。
            m_nOffset = m_nFileLen; // 偏移量
            WriteIndexInt(m_nOffset, true);// offset，存放数据的偏移量
            WriteIndexInt(m_nContentLen, true);// 存放记录文件内容
            return true;
        }

        /// <summary>
        /// Writes the record number big-endian as the first half of the record header, then
        /// advances it.
        /// </summary>
        private bool WriteRecNum()
        {
            WriteInt(m_nRecNum, true);
            m_nRecNum++;

            return true;
        }

        /// <summary>
        /// Null entries are skipped and take no record number; the result is true whatever the
        /// writes return.
        /// </summary>
        private bool WriteGeometrySet(List<Geometry> geoset)
        {
            for (int i = 0, count = geoset.Count; i < count; i++)
            {
                Geometry geo = geoset[i];
                if (geo != null)
                {
                    WriteGeometry(geo);
                }
            }

            return true;
        }

        /// <summary>
        /// Kinds other than polygon, line and point are skipped without a record, and the writers'
        /// results are dropped.
        /// </summary>
        private bool WriteGeometry(Geometry geometry)
        {
            if (geometry == null)
            {
                return false;
            }

            if (geometry.GeoType == GeoType.Polygon)
            {
                WriteOnePoly(geometry);
            }
            else if (geometry.GeoType == GeoType.Line)
            {
                WriteOneLine(geometry);
            }
            else if (geometry.GeoType == GeoType.Point)
            {
                WriteOnePoint(geometry.Position);
            }

            return true;
        }

        /// <summary>
        /// Content length in words is (44 + 4 per part + 16 per point) / 2; the 44 bytes hold the
        /// type, 32-byte box and two counts. Example: one part of 5 points gives (44 + 4 + 80) / 2
        /// = 64, so m_nFileLen grows by 68. Empty arrays return false with nothing written.
        /// </summary>
        private bool WriteNumParts(ShapeElemType shapeType, int[] aNumParts, System.Windows.Point[] aPt, Rect rect)
        {
            if (_dataFileWriter == null)
            {
                return false;
            }

            if (aNumParts.Length < 1 || aPt.Length < 1)
            {
                return false;
            }

            WriteRecNum();
            m_nContentLen = (44 + aNumParts.Length * 4 + aPt.Length * 2 * 8)/ 2;
            WriteInt(m_nContentLen, true);

            WriteIndexFile();
            m_nFileLen += 4 + m_nContentLen;

            // After the 8-byte header the fields are little-endian: type, box, part count, point
            // count, part start indexes, then X,Y pairs.
            WriteInt((int)shapeType);
            WriteRect(rect);

            WriteInt(aNumParts.Length);
            WriteInt(aPt.Length);

            for (int i = 0; i < aNumParts.Length; i++)
                WriteInt(aNumParts[i]);
            for (int i = 0; i < aPt.Length; i++) // 明细点
            {
                WriteDouble(aPt[i].X);
                WriteDouble(aPt[i].Y);
            }

            return true;
        }

        private void WriteRect(Rect rect)
        {
            WriteDouble(rect.Left);
            WriteDouble(rect.Top);
            WriteDouble(rect.Right);
            WriteDouble(rect.Bottom);
        }

        /// <summary>
        /// Writes no record when Points3 has fewer than three entries; otherwise all of Points
        /// forms one part.
        /// </summary>
        private bool WriteOnePoly(Geometry geoRegion)
        {
            if (_dataFileWriter == null)
            {
                return false;
            }
            if (geoRegion == null)
            {
                return false;
            }
            if (geoRegion.Points3.Length < 3)
            {
                return false;
            }

            // A single part whose first point is index 0.
            int[] aNumParts = { 0 };
            System.Windows.Point[] aPt = geoRegion.Points;

            return WriteNumParts(ShapeElemType.poly, aNumParts, aPt, geoRegion.Bounds);
        }

        /// <summary>
        /// Writes every point as one part; an empty Points array makes WriteNumParts return false
        /// with nothing written.
        /// </summary>
        private bool WriteOneLine(Geometry geoLine)
        {
            if (_dataFileWriter == null)
            {
                return false;
            }
            if (geoLine == null)
            {
                return false;
            }

            /*
            polyline 格式是一条record 一条多段线。 polygon格式类似。
            没有自相交的要求，只需要是一条连在一起的线，记录号还是按照顺序。
            */
            int[] aNumParts = { 0 };
            System.Windows.Point[] aPt = geoLine.Points;

            return WriteNumParts(ShapeElemType.polyline, aNumParts, aPt, geoLine.Bounds);
        }

        /// <summary>
        /// A point's content is 10 words: the 4-byte type and two 8-byte coordinates, so m_nFileLen
        /// grows by 14.
        /// </summary>
        private bool WriteOnePoint(System.Windows.Point point)
        {
            if (_dataFileWriter == null)
            {
                return false;
            }

            WriteRecNum();
            m_nContentLen = 10;
            WriteInt(m_nContentLen, true);
            WriteIndexFile();

            m_nFileLen += 4 + m_nContentLen;
            WriteInt((int)ShapeElemType.point);
            WriteDouble(point.X);
            WriteDouble(point.Y);


            return true;
        }


        /// <summary>
        /// Writes all points as one multipoint record of (40 + 16 per point) / 2 words, 40 bytes
        /// holding type, box and count. Example: 3 points give (40 + 48) / 2 = 44.
        /// </summary>
        private bool WriteMultiPoints(System.Windows.Point[] aPt, Rect rect)
        {
            if (_dataFileWriter == null)
            {
                return false;
            }
            if (aPt.Length < 1)
            {
                return false;
            }

            //每条记录对应的区域不变
            WriteRecNum();
            m_nContentLen = (40 + aPt.Length * 2 * 8) / 2;
            WriteInt(m_nContentLen, true);

            WriteIndexFile();

            m_nFileLen += 4 + m_nContentLen;
            WriteInt((int)ShapeElemType.multipoint);
            WriteRect(rect); // 文件X,Y 坐标取值范围
            WriteInt(aPt.Length);
            for (int i = 0; i < aPt.Length; i++) // 明细点
            {
                WriteDouble(aPt[i].X);
                WriteDouble(aPt[i].Y);
            }

            return true;
        }
    }
}
