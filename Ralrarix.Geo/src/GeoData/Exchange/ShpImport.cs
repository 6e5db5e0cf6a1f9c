/*
 * Reads a shapefile's main file into geometries through the DataImport base. ReadHeader loads the
 * 100-byte header into the shared _buf and sets _nextRecordPos to 100. A loop chosen by the
 * header's shape type then calls one record reader per pass until the stream ends. Each reader
 * reads its header with ReadRecordHead, which seeks to _nextRecordPos and moves it past the
 * content. Part and point data go through ReadLineCoords, results pass to AddOnePolygon,
 * AddLineGroup or AddOnePoint into the caller's list, and progress is raised through OnLongTask.
 * GetImportInfo walks only the record headers.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;

using Ralrarix.Database;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// 批量图形导入服务
    /// </summary>
    public class ShpImport : DataImport
    {
        /// <summary>
        /// One reader at a time; OpenReader and the stream ReadGeoData close any earlier one, and
        /// CloseReader's Close also closes the underlying stream.
        /// </summary>
        private BinaryReader _inReader = null;
        /// <summary>
        /// The caller's list; parsed geometries are added to it directly.
        /// </summary>
        private List<Geometry> _destGeometrySet = null;
        private string _taskFileName;

        /// <summary>
        /// Set from the header and used for every record; the per-record type field is read past,
        /// not checked.
        /// </summary>
        ShapeElemType _nShapeType;
        Rect _mapExtent;
        /// <summary>
        /// 对象唯一ID
        /// </summary>
        int _dwObjectID;

        /// <summary>
        /// Stored in 16-bit words; byte lengths are twice this.
        /// </summary>
        int _nContentLen;   // 数据库文件中记录长度, 2 for a null shape record (its type only)
        /// <summary>
        /// Absolute byte offset of the next record header; ReadHeader sets it to 100 and each
        /// ReadRecordHead moves it to the end of the record just read.
        /// </summary>
        long _nextRecordPos;    // 下一记录的开始位置
        int _nRecNum;       // 记录序号
        /// <summary>
        /// Counts from the last ReadLineCoords; SkipOnePointsBlock reuses _nNumPoints to size the Z
        /// and M blocks.
        /// </summary>
        int _nNumParts;     //环的个数
        int _nNumPoints;    //点的个数
        /// <summary>
        /// Header length in 16-bit words; only the progress steps use it.
        /// </summary>
        int _nFileLen = 50;     // 数据文件长度

        /// <summary>
        /// Shared by every read; ReadToBuf fills it from index 0, so each single read, the largest
        /// being the 100-byte header, must fit in 128 bytes.
        /// </summary>
        byte[] _buf = new byte[128];

        public ShpImport()
        {
        }

        /// <summary>
        /// Returns null rather than throwing when the file cannot be opened; it opens read-only and
        /// lets others read too.
        /// </summary>
        private BinaryReader OpenReader(string fileName)
        {
            CloseReader();

            BinaryReader reader = null;
            try
            {
                FileStream inStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (inStream != null)
                {
                    reader = new BinaryReader(inStream);
                }
            }
            catch { }

            return reader;
        }

        /// <summary>
        /// Returns false only when the file cannot be opened. GeometryTotal is the last record's
        /// number, equal to the count only when records run 1 to n. Multipoint and unknown types
        /// leave GeoType at its default.
        /// </summary>
        public bool GetImportInfo(string fileName, out DataImportInfo info)
        {
            info = new DataImportInfo();

            // The 100-byte header gives the type and extent, the record headers the count; also
            // whether a .dbf sits beside the file. The reader is closed before returning.
            _inReader = OpenReader(fileName);
            if (_inReader == null)
            {
                return false;
            }

            string dbfFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".dbf");
            //是否有属性数据
            info.HasAttr = File.Exists(dbfFile);

            ReadHeader();
            // 逐条读记录头, 跳过记录内容, 得到最后的记录序号
            _dwObjectID = 0;
            while (ReadRecordHead())
            {
                _inReader.BaseStream.Seek(_nContentLen * 2, SeekOrigin.Current);
            }
            switch (_nShapeType)
            {
                case ShapeElemType.point:
                case ShapeElemType.pointM:
                case ShapeElemType.pointZ:
                    {
                        info.GeoType = GeoType.Point;
                        break;
                    }
                case ShapeElemType.polyline:
                case ShapeElemType.polylineM:
                case ShapeElemType.polylineZ:
                    {
                        info.GeoType = GeoType.Line;
                        break;
                    }
                case ShapeElemType.poly:
                case ShapeElemType.polyM:
                case ShapeElemType.polyZ:
                    {
                        info.GeoType = GeoType.Polygon;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }


            // The bounds are the header's extent, not computed from the records.
            info.Bounds = _mapExtent.Clone();
            info.GeometryTotal = _dwObjectID;

            CloseReader();

            return true;
        }

        //读取几何数据，暂时只读几何数据。
        public bool ReadGeoData(string fileName, List<Geometry> destGeometrySet)
        {
            // The overload reads and closes the opened stream; any exception while opening or
            // reading returns false.
            try
            {
                FileStream inStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                return ReadGeoData(inStream, destGeometrySet, fileName);
            }
            catch { return false; }
        }

        /// <summary>
        /// 通过给定shp图形文件的路径和名称来读取对应的属性数据文件。
        /// </summary>
        /// <param name="fileName"> shp图形文件名</param>
        public MemoryDataTable ReadAttrData(string fileName)
        {
            //属性数据文件的路径+捉到的图形文件名+后缀.dbf
            string dbfFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".dbf");
            if (!File.Exists(dbfFile))
            {
                //如果没有属性数据文件则返回null
                return null;
            }

            //读取属性数据文件
            return DbfHelper.Read(dbfFile);

        }


        /// <summary>
        /// Returns false only for a null stream or list, otherwise true even when nothing is read;
        /// multipoint types add nothing. The header is read from the current position, records by
        /// absolute seeks, so the stream must be seekable. It is closed on return.
        /// </summary>
        public bool ReadGeoData(System.IO.Stream stream, List<Geometry> destGeometrySet,string taskFileName="")
        {
            if (stream == null || destGeometrySet == null) return false;
            CloseReader();

            _inReader = new BinaryReader(stream);
            _destGeometrySet = destGeometrySet;
            _taskFileName = taskFileName;
            ReadHeader();
            switch (_nShapeType)
            {
                case ShapeElemType.point:
                case ShapeElemType.pointM:
                case ShapeElemType.pointZ:
                    ReadPoints();
                    break;
                case ShapeElemType.polyline:
                case ShapeElemType.polylineM:
                case ShapeElemType.polylineZ:
                    ReadLines();
                    break;
                case ShapeElemType.poly:
                case ShapeElemType.polyM:
                case ShapeElemType.polyZ:
                    ReadPolys();
                    break;
                //因为有编辑处理功能，暂不考虑添加多点的情况
                case ShapeElemType.multipoint:
                case ShapeElemType.multipointM:
                case ShapeElemType.multipointZ:
                    break;
                default:
                    break;
            }
            CloseReader();
            return true;
        }

        private void CloseReader()
        {
            if (_inReader != null)
            {
                _inReader.Close();
            }
            _inReader = null;
        }

        /// <summary>
        /// Any exception from Position or Length counts as end of stream, which stops the read
        /// loops.
        /// </summary>
        private bool IsEof()
        {
            try
            {
                return _inReader.BaseStream.Position >= _inReader.BaseStream.Length;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Reverses nLen bytes in place from startIndex, turning a big-endian field into host order
        /// on a little-endian machine.
        /// </summary>
        private void SwapBytes(byte[] bytes, int startIndex, int nLen)
        {
            byte tmp;
            int i = 0;
            for (int iMax = nLen / 2; i < iMax; i++)
            {
                tmp = bytes[i + startIndex];
                bytes[i + startIndex] = bytes[nLen - 1 - i + startIndex];
                bytes[nLen - 1 - i + startIndex] = tmp;
            }
        }

        /// <summary>
        /// Reads up to elemSize * elemCount bytes into _buf from index 0; the returned count is
        /// ignored and exceptions are swallowed, so a short read leaves earlier bytes beyond what
        /// arrived.
        /// </summary>
        private void ReadToBuf(int elemSize, int elemCount, BinaryReader reader)
        {
            try
            {
                reader.Read(_buf, 0, elemSize * elemCount);
            }
            catch { }
        }

        private bool ReadRecordHead()
        {
            // Both record-header fields are big-endian. The end-of-file test comes after the read,
            // so a read at or past the end of data stops the loops. Each record starts where the
            // content of the one before ends, whatever its reader took.
            _inReader.BaseStream.Seek(_nextRecordPos, SeekOrigin.Begin);
            ReadToBuf(1, 8, _inReader);
            if (IsEof())
            {
                return false;
            }
            SwapBytes(_buf, 0, 4);
            _nRecNum = BitConverter.ToInt32(_buf, 0); // 记录序号
            // The object ID follows the record number, so after a full scan it holds the last
            // record's number.
            _dwObjectID = _nRecNum; // 将序号强制转成整型数据

            SwapBytes(_buf, 4, 4);
            _nContentLen = BitConverter.ToInt32(_buf, 4);   // 数据库记录的长度
            // Lengths are in words: a point record of 10 words puts the next header 20 bytes past
            // the current position.
            _nextRecordPos = _inReader.BaseStream.Position + _nContentLen * 2;

            return true;
        }

        /// <summary>
        /// Two little-endian doubles, X then Y.
        /// </summary>
        private void ReadCoord(out double x, out double y)
        {
            ReadToBuf(1, 16, _inReader);
            x = BitConverter.ToDouble(_buf, 0);
            y = BitConverter.ToDouble(_buf, 8);
        }

        /// <summary>
        /// Reads the 44-byte start of a part-based record (type, box, part count at 36, point count
        /// at 40), then part start indexes and X,Y pairs, and splits the points into one array per
        /// part.
        /// </summary>
        private void ReadLineCoords(out List<System.Windows.Point[]> lines)
        {
            lines = new List<System.Windows.Point[]>();
            ReadToBuf(1, 44, _inReader);
            _nNumParts = BitConverter.ToInt32(_buf, 36);
            _nNumPoints = BitConverter.ToInt32(_buf, 40);

            //环与点的个数不能超过文件剩余的数据量
            if (_nNumParts < 0 || _nNumPoints < 0 ||
                (long)_nNumParts * 4 + (long)_nNumPoints * 16 > RemainingBytes())
            {
                // Negative counts, or counts needing more bytes than remain, zero both and return
                // an empty list; the long casts keep large counts from overflowing. Example: 2
                // parts and 10 points need 8 + 160 = 168 bytes.
                _nNumParts = 0;
                _nNumPoints = 0;
                return;
            }

            List<int> partIndexes = new List<int>(_nNumParts);
            List<System.Windows.Point> points = new List<System.Windows.Point> (_nNumPoints);

            int startIndex, endIndex;

            for (int i = 0; i < _nNumParts; i++)
            {
                ReadToBuf(1, 4, _inReader);
                partIndexes.Add(BitConverter.ToInt32(_buf, 0));
            }
            for (int i = 0; i < _nNumPoints; i++)
            {
                double x, y;
                ReadCoord(out x, out y);
                points.Add(new System.Windows.Point(x,y));
            }

            // Each part runs from its start index to the next part's start, the last to the point
            // count; out-of-range or backward spans are skipped. Example: starts [0, 4] with 10
            // points give points 0-3 and 4-9.
            for (int p = 0; p < partIndexes.Count; p++)
            {
                startIndex = partIndexes[p];
                if (p < partIndexes.Count - 1)
                    endIndex = partIndexes[p + 1];
                else
                    endIndex = points.Count;

                if (startIndex < 0 || endIndex > points.Count || endIndex < startIndex)
                {
                    continue;
                }

                System.Collections.Generic.List<System.Windows.Point> linePoints = new List<System.Windows.Point>(endIndex-startIndex);
                for (int i=startIndex;i<endIndex;i++ )
                {
                    linePoints.Add(points[i]);
                }

                lines.Add(linePoints.ToArray());
                startIndex = endIndex;
            }
        }

        /// <summary>
        /// Returns 0 on any exception, so any positive count then fails the check in
        /// ReadLineCoords.
        /// </summary>
        private long RemainingBytes()
        {
            try
            {
                return _inReader.BaseStream.Length - _inReader.BaseStream.Position;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads past one Z or M block: a 16-byte min/max range, then 8 bytes for each of the last
        /// record's _nNumPoints, stopping early at end of stream.
        /// </summary>
        private void SkipOnePointsBlock()
        {
            ReadToBuf(1, 16, _inReader);
            for (int i = 0; i < _nNumPoints; i++)
            {
                ReadToBuf(1, 8, _inReader);
                if (IsEof()) break;
            }
        }

        /// <summary>
        /// Returns false only without a reader. Of the header, the code at 0 and length at 24 are
        /// big-endian and swapped; the type at 32 and extent doubles from 36 are little-endian; the
        /// version at 28 is not read.
        /// </summary>
        private bool ReadHeader()
        {
            if (_inReader == null)
            {
                return false;
            }
            ReadToBuf(1, 100, _inReader);
            _nextRecordPos = 100;

            #region //第一部分包含9个字段，每个字段为一个32位整数，大端排序。
            SwapBytes(_buf, 0, 4);
            int nFileCodeOrder = BitConverter.ToInt32(_buf, 0);
            SwapBytes(_buf, 24, 4);
            _nFileLen = BitConverter.ToInt32(_buf, 24); //以16位字为单位的文件长度(此字段对应的文件字长包含头文件100字节）
            _nShapeType = (ShapeElemType)BitConverter.ToInt32(_buf, 32); // shape类型
            #endregion

            #region //第一部分剩余64个字节，存放4个8字节大的数值数据（小端排序）
            double l = BitConverter.ToDouble(_buf, 36);
            double t = BitConverter.ToDouble(_buf, 44);
            double r = BitConverter.ToDouble(_buf, 52);
            double b = BitConverter.ToDouble(_buf, 60);
            // The doubles are X min, Y min, X max, Y max, so width and height are differences; a
            // maximum below its minimum gives a negative size, which the Rect constructor rejects
            // with an exception.
            _mapExtent = new Rect(l,t,r-l,b-t);
            #endregion

            return true;
        }

        private bool ReadPolys()
        {
            int nLoopLength = 0;
            int nFilePos = 0;
            int ProgressPos = 0;

            int nCurPos = 100; // 无需从数据文件中读取，固定的
            int nProgressBase = 0;
            // Progress runs in units of 500: with a length of 100000 words, nLoopLength is 200 and
            // nProgressBase 4, so an event fires each time nCurPos / 500 moves 4 units past the
            // last report. Both are at least 2.
            nLoopLength = Math.Max(2, _nFileLen / 500);
            nProgressBase = Math.Max(2, nLoopLength / 50);
            while (!IsEof())
            {
                // Adds 4 plus the content length left by the previous pass, since this pass's
                // header is read inside the record reader.
                nCurPos += 4 + _nContentLen;
                nFilePos = nCurPos / 500;
                if (nFilePos - ProgressPos >= nProgressBase)
                {
                    string msg = " Import shape -- total:  " + nLoopLength.ToString() + "  current:" + ProgressPos.ToString() + "   " + _taskFileName;
					this.OnLongTask(this, new LongTaskEventArgs(msg, nLoopLength, ProgressPos, ""));
                    
                    ProgressPos = nFilePos;
                }

                switch (_nShapeType)
                {
                    case ShapeElemType.poly:
                        ReadOnePoly();
                        break;
                    case ShapeElemType.polyZ:
                        ReadOnePolyZ();
                        break;
                    case ShapeElemType.polyM:
                        ReadOnePolyM();
                        break;
                    default:
                        break;
                }


            }
            return true;
        }

        /// <summary>
        /// Same loop and progress steps as ReadPolys, for line records.
        /// </summary>
        private bool ReadLines()
        {
            int nLoopLength = 0;
            int nFilePos = 0;
            int ProgressPos = 0;

            int nCurPos = 100; // 无需从数据文件中读取，固定的
            int nProgressBase = 0;
            nLoopLength = Math.Max(2, _nFileLen / 500);
            nProgressBase = Math.Max(2, nLoopLength / 50);
            while (!IsEof())
            {
                nCurPos += 4 + _nContentLen;
                nFilePos = nCurPos / 500;
                if (nFilePos - ProgressPos >= nProgressBase)
                {
                    string msg = " Import shape -- total:  " + nLoopLength.ToString() + "  current:" + ProgressPos.ToString() + "   " + _taskFileName;
                    this.OnLongTask(this, new LongTaskEventArgs(msg, nLoopLength, ProgressPos, ""));
                    ProgressPos = nFilePos;
                }

                switch (_nShapeType)
                {
                    case ShapeElemType.polyline:
                        ReadOneLine();
                        break;
                    case ShapeElemType.polylineZ:
                        ReadOneLineZ();
                        break;
                    case ShapeElemType.polylineM:
                        ReadOneLineM();
                        break;
                    default:
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Same loop and progress steps as ReadPolys, for point records.
        /// </summary>
        private bool ReadPoints()
        {
            int nLoopLength = 0;
            int nFilePos = 0;
            int ProgressPos = 0;

            int nCurPos = 100; // 无需从数据文件中读取，固定的
            int nProgressBase = 0;
            nLoopLength = Math.Max(2, _nFileLen / 500);
            nProgressBase = Math.Max(2, nLoopLength / 50);
            while (!IsEof())
            {
                nCurPos += 4 + _nContentLen; //当前记录的大小
                nFilePos = nCurPos / 500;
                if (nFilePos - ProgressPos >= nProgressBase)
                {

                    string msg = " Import shape -- total:  " + nLoopLength.ToString() + "  current:" + ProgressPos.ToString() + "   " + _taskFileName;
                    this.OnLongTask(this, new LongTaskEventArgs(msg, nLoopLength, ProgressPos, ""));
                    ProgressPos = nFilePos;
                }

                switch (_nShapeType)
                {
                    case ShapeElemType.point:
                        ReadOnePoint();
                        break;
                    case ShapeElemType.pointZ:
                        ReadOnePointZ();
                        break;
                    case ShapeElemType.pointM:
                        ReadOnePointM();
                        break;
                    default:
                        break;
                }
            }
            return true;
        }

        private bool ReadOnePoly()
        {
            // Each record reader starts by reading its own 8-byte record header. A false result
            // here means the stream ended, and the enclosing loop then stops at its next
            // end-of-file check. A null shape record adds no geometry.
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            List<System.Windows.Point[]> lines;
            ReadLineCoords(out lines);

            // All parts of the record go to AddOnePolygon together, as rings of one polygon.
            return AddOnePolygon(_destGeometrySet, lines,"","","");
        }

        private bool ReadOnePolyZ()
        {
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            List<System.Windows.Point[]> lines;
            ReadLineCoords(out lines);
            // A Z polygon carries a Z block then an M block after its X,Y data; both are read past
            // and only X,Y are kept.
            SkipOnePointsBlock();
            SkipOnePointsBlock();
            return AddOnePolygon(_destGeometrySet, lines, "", "", "");
        }

        private bool ReadOnePolyM()
        {
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            List<System.Windows.Point[]> lines;
            ReadLineCoords(out lines);
            // The M variant has only the M block after the points.
            SkipOnePointsBlock();

            return AddOnePolygon(_destGeometrySet, lines, "", "", "");
        }

        private bool ReadOneLine()
        {
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            List<System.Windows.Point[]> lines;
            ReadLineCoords(out lines);

            return AddLineGroup(_destGeometrySet, lines, "", "");
        }

        private bool ReadOneLineZ()
        {
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            
            List<System.Windows.Point[]> lines;
            ReadLineCoords(out lines);
            // Z lines read past both the Z and M blocks; only X and Y reach the result.
            SkipOnePointsBlock();
            SkipOnePointsBlock();

            return AddLineGroup(_destGeometrySet, lines, "", "");
        }

        private bool ReadOneLineM()
        {
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            List<System.Windows.Point[]> lines;
            ReadLineCoords(out lines);
            // The M variant has one extra block after the points.
            SkipOnePointsBlock();

            return AddLineGroup(_destGeometrySet, lines, "", "");
        }

        private bool ReadOnePoint()
        {
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            ReadToBuf(1, 4, _inReader); //跳过非数据字段
            double x, y;
            ReadCoord(out x, out y);

            return AddOnePoint(_destGeometrySet, x, y,"");
        }

        private bool ReadOnePointZ()
        {
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            ReadToBuf(1, 4, _inReader); //跳过非数据字段
            double x, y;
            ReadCoord(out x, out y);
            // Reads past the Z and M doubles that follow X and Y in a Z point.
            ReadToBuf(1, 16, _inReader);

            return AddOnePoint(_destGeometrySet, x, y,"");
        }

        private bool ReadOnePointM()
        {
            if (!ReadRecordHead() || _nContentLen == 2)
                return false;

            ReadToBuf(1, 4, _inReader); //跳过非数据字段
            double x, y;
            ReadCoord(out x, out y);
            // Reads past the M double of an M point.
            ReadToBuf(1, 8, _inReader);

            return AddOnePoint(_destGeometrySet, x, y,"");
        }
    }
}
