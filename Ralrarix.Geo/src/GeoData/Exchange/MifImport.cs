/*
 * Imports MIF/MID exchange files: the field lines between COLUMNS and DATA become FieldSchema
 * lists, attribute rows come from the sibling .mid file through CsvHelper, and geometry objects
 * are parsed from the MIF body. ReadGeoData wraps the stream in an ImportReader, reads the header
 * up to DATA, then peeks the first word of each line, skips lines that are not object keywords and
 * hands each object to a Read* method that consumes its lines. Those methods share _reader,
 * _destGeometrySet and _dimension, which ReadGeoData sets at the start of each call, and add their
 * results through the base class Add* helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using Ralrarix.Database;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Exchange
{
    // MIF导入解析器
    public class MifImport : DataImport
    {
        /// <summary>
        /// When false, ReadPenAttr consumes no style lines, so pen, brush and center lines are left
        /// for the main loop to skip and style arguments arrive empty; ReadText reads its two extra
        /// lines either way.
        /// </summary>
        public bool IsPreserveDisplay=false;            //是否保存原有格式信息。

        /// <summary>
        /// Only the keys matter: every value is 1, and lookups call ContainsKey with an upper-cased
        /// command to match the upper-case MifToken keys.
        /// </summary>
        private Hashtable<string, int> _objectTypes;    //类型映射
        /// <summary>
        /// Highest dimension met in the current ReadGeoData call: 1 for points, 2 for lines and
        /// polylines, 3 for regions and rectangles; ellipses and text leave it unchanged.
        /// </summary>
        private int _dimension;                         //当前图形的维数

        /// <summary>
        /// Both fields are set by ReadGeoData and used by every Read* method, so those methods only
        /// work during that call.
        /// </summary>
        private ImportReader _reader;                   //传入的读取器。
        private List<Geometry> _destGeometrySet;        //返回的几何集合

        public MifImport()
        {
            _dimension = 0;

            InitObjectTypes();
        }

        /// <summary>
        /// 从Mif文件的头解析出表结构模式。
        /// </summary>
        /// <param name="srcMifFile">Mif文件名。</param>
        /// <returns>字段模式。</returns>
        public List<FieldSchema> ReadFieldSchemas(string srcMifFile)
        {
            // Decoded with Encoding.Default and passed to the stream overload, which reads until
            // the DATA line or the end of the file.
            StreamReader inMifFile = new StreamReader(srcMifFile, Encoding.Default);

            return ReadFieldSchemas(inMifFile);
        }

        bool ExtractTableStructure(string srcMifFile, out List<string> names, out List<string> types)
        {
            // 设置几何为空
            this.SpaType = 0;

            StreamReader inMifFile = new StreamReader(srcMifFile, Encoding.Default);

            return ExtractTableStructure(inMifFile, out names, out types);
        }

        /// <summary>
        /// 读取Mif/Mid中的属性数据。
        /// </summary>
        /// <param name="srcMifFile">mif文件名。</param>
        /// <returns>属性表。</returns>
        public MemoryDataTable ReadAttrData(string srcMifFile)
        {
            // The attribute file is the .mid file with the same base name in the same folder, e.g.
            // roads.mif gives roads.mid; without it the result is null.
            string outMidFile = Path.Combine(Path.GetDirectoryName(srcMifFile), Path.GetFileNameWithoutExtension(srcMifFile) + ".mid");

            if (!File.Exists(outMidFile))
                return null;

            StreamReader mifReader = new StreamReader(srcMifFile, Encoding.Default);
            StreamReader midDataReader = new StreamReader(outMidFile, Encoding.Default);

            return ReadAttrData(mifReader, midDataReader);
        }

        /// <summary>
        /// 读取Mif/Mid中的属性数据。
        /// </summary>
        /// <param name="mifReader">mif读取器。</param>
        /// <param name="midReader">Mid读取器。</param>
        /// <returns>属性表。</returns>
        public MemoryDataTable ReadAttrData(StreamReader mifReader, StreamReader midReader)
        {
            if (mifReader == null || midReader == null)
                return null;

            // 读取列定义
            List<FieldSchema> fs = ReadFieldSchemas(mifReader);
            // With no field definitions there is no table to fill, so null is returned before the
            // .mid file is read.
            if (fs.Count <= 0)
                return null;

            // 读取行数据
            MemoryDataTable  table = new MemoryDataTable(fs, null);
            CsvHelper.ReadIntoTable(midReader, table, false, false);

            return table;
        }

        public List<FieldSchema> ReadFieldSchemas(StreamReader reader)
        {
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();

            // 创建模式
            List<string> names, types;
            if (ExtractTableStructure(reader, out names, out types))
            {
                for (int i = 0; i < names.Count; i++)
                {
                    // Types arrive already rewritten by ExtractTableStructure and are lower-cased
                    // here, e.g. Char(20) becomes VarChar(20) and then varchar(20).
                    fieldSchemas.Add(FieldSchema.CreateFromDbType(names[i], types[i].ToLower(), 0));
                }
            }

            return fieldSchemas;
        }

        bool ExtractTableStructure(StreamReader reader, out List<string> names, out List<string> types)
        {
            // 设置几何为空
            this.SpaType = 0;

            string inLine;
            string fieldName,fieldType;
            char[] sparators = { ' ', '\t' };
            string[] tmplst;

            names = new List<string>();
            types = new List<string>();

            // Lines are ignored until one contains COLUMNS anywhere, in any case; that line itself
            // holds no field, so field parsing starts on the next line.
            bool bExtracted = false;
            while (true)
            {
                inLine = reader.ReadLine();
                if (inLine == null)
                    break;

                if (!bExtracted)
                {
                    if (inLine.ToLower().IndexOf(MifToken.CMD_COLUMNS.ToLower()) >= 0)
                    {
                        bExtracted = true;
                    }
                }
                else
                {
                    inLine = inLine.Trim();
                    // The length check makes the stop exact: only a trimmed line equal to DATA in
                    // any case ends the scan, not a field whose name starts with Data.
                    if (inLine.Length == MifToken.CMD_DATA.Length)
                    {
                        // 碰到数据关键字，则停止。
                        if (inLine.ToLower() == MifToken.CMD_DATA.ToLower())
                            break;
                    }

                    // 否则就是字段定义
                    tmplst = inLine.Split(sparators);
                    // Split keeps empty tokens, so this expects the name and type to be separated
                    // by a single space or tab; lines with fewer than two tokens are skipped.
                    if (tmplst.Length >= 2)
                    {
                        fieldName = tmplst[0].Trim();
                        fieldType = tmplst[1].Trim();
                        // Replace is case-sensitive: Char(10) becomes VarChar(10), Date becomes
                        // VarChar(30), and any type containing decimal, such as Decimal(10,2),
                        // collapses to plain Decimal without precision.
                        fieldType = fieldType.Replace("Char", "VarChar");
                        fieldType = fieldType.Replace("Date", "VarChar(30)");

                        if (fieldType.ToLower().IndexOf("decimal") >= 0)
                        {
                            fieldType = "Decimal";
                        }

                        names.Add(fieldName);
                        types.Add(fieldType);
                    }
                }                
            }

            // True only if at least one field was found; a file with no COLUMNS line or no field
            // lines yields false.
            return names.Count > 0;
        }

        /// <summary>
        /// 初始化导入映射表
        /// </summary>
        private void InitObjectTypes()
        {
            _objectTypes = new Hashtable<string, int> ();
            _objectTypes.Add(MifToken.OBJ_POINT, 1);
            _objectTypes.Add(MifToken.OBJ_REGION, 1);
            _objectTypes.Add(MifToken.OBJ_LINE, 1);
            _objectTypes.Add(MifToken.OBJ_PLINE, 1);
            _objectTypes.Add(MifToken.OBJ_RECT, 1);
            _objectTypes.Add(MifToken.OBJ_ROUNDRECT, 1);
            _objectTypes.Add(MifToken.OBJ_ARC, 1);
            _objectTypes.Add(MifToken.OBJ_ELLIPSE, 1);
            _objectTypes.Add(MifToken.OBJ_TEXT, 1);
            _objectTypes.Add(MifToken.OBJ_NONE, 1);
        }

        /// <summary>
        /// 判断是否是Mif对象。
        /// </summary>
        /// <param name="command">Mif命令。</param>
        /// <returns>是否为对象定义。</returns>
        private bool IsObjectType(string command)
        {
            // A null command, as PeekNextCommand gives at end of input, is never an object.
            if (string.IsNullOrEmpty(command))
            {
                return false;
            }

            return _objectTypes.ContainsKey(command);
        }

        /// <summary>
        /// 判断下一行是否是Mif对象定义。
        /// </summary>
        private bool IsNextLineObject()
        {
            // Peeks only, so the line stays available for the next ReadLine; the command is
            // upper-cased to match the keys.
            string next = _reader.PeekNextCommand();
            return IsObjectType(next == null ? null : next.ToUpper());
        }

        bool ExtractPoint(ref string textLine, out double x, out double y)
        {
            x = y = 0;

            // Numbers are taken from the front of textLine; && stops at the first number that
            // fails, and the method then returns false.
            if (StringParserRoot.ExtractDouble(ref textLine, out x) &&
                StringParserRoot.ExtractDouble(ref textLine, out y))
            {
                return true;
            }

            return false;
        }

        bool ExtractRect(ref string textLine, out double x1, out double y1, out double x2, out double y2)
        {
            x1 = y1 = x2 = y2 = 0;
            // Reads four numbers in the order x1 y1 x2 y2 and returns true only when all four
            // parse.
            if (StringParserRoot.ExtractDouble(ref textLine, out x1) &&
                StringParserRoot.ExtractDouble(ref textLine, out y1) &&
                StringParserRoot.ExtractDouble(ref textLine, out x2) &&
                StringParserRoot.ExtractDouble(ref textLine, out y2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 读取MIF文件头。
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="coordType"></param>
        /// <returns></returns>
        private bool ReadMifHeader(ImportReader reader, out int coordType)
        {
            bool successFlag = false;
            bool eof = false;
            coordType = -1;

            // Reads until a bare DATA line sets eof or the input ends; coordType keeps the last
            // CoordSys result and stays -1 when none is found.
            while (!eof)
            {
                string textLine = reader.ReadLine();
                if (textLine == null)
                    break;

                int tmpCoordType;
                ParseMifHeaderLine(ref textLine, out eof, ref successFlag, out tmpCoordType);
                if (tmpCoordType != -1)
                {
                    coordType = tmpCoordType;
                }
            }

            // successFlag becomes true only from a CoordSys Earth or NonEarth line, so a header
            // without one makes ReadGeoData parse no objects.
            return successFlag;
        }

        /// <summary>
        /// 解析一行头部定义。
        /// </summary>
        /// <param name="textLine">输入输出</param>
        /// <param name="bBreak">输出</param>
        /// <param name="bSuccess">输入输出</param>
        /// <param name="coordType">输出，坐标类型。</param>
        /// <returns>解析是否成功，主要指后续处理。如果解析失败，返回false</returns>
        private bool ParseMifHeaderLine(ref string textLine, out bool bBreak, ref bool bSuccess, out int coordType)
        {
            bBreak = false;
            coordType = -1;

            string cmd;
            StringParserRoot.ExtractString(ref textLine, out cmd);

            // string.Compare with true ignores case, so CoordSys and COORDSYS both match.
            if (string.Compare(cmd, "COORDSYS", true) == 0)
            {
                string eFlag;
                StringParserRoot.ExtractString(ref textLine, out eFlag);

                if (string.Compare(eFlag, MifToken.MOD_EARTH, true) == 0)
                {
                    // For Earth systems the next token and a projection number are read and
                    // dropped; coordType 0 marks earth coordinates and 1 below marks non-earth
                    // ones.
                    StringParserRoot.ExtractString(ref textLine, out eFlag);
                    //not support   projection
                    int projType;
                    StringParserRoot.ExtractInt(ref textLine, out projType);

                    int unitType = 1;
                    bBreak = false;
                    coordType = 0;
                    bSuccess = true;
                }
                else if (string.Compare(eFlag, MifToken.MOD_NONEARTH, true) == 0)
                {
                    bBreak = false;
                    coordType = 1;
                    bSuccess = true;
                }
                else
                {
                    // Any other CoordSys form clears bSuccess, even after an earlier valid line.
                    bSuccess = false;
                }
            }
            else if (string.Compare(cmd, "VERSION", true) == 0 ||
                     string.Compare(cmd, "DELIMITER", true) == 0 ||
                     string.Compare(cmd, "UNIQUE", true) == 0 ||
                     string.Compare(cmd, "INDEX", true) == 0 ||
                     string.Compare(cmd, "TRANSFORM", true) == 0 ||
                     string.Compare(cmd, "COLUMNS", true) == 0)
            {
            }
            else if (string.Compare(cmd, "DATA", true) == 0 && string.IsNullOrEmpty(textLine))
            {
                // DATA ends the header only when nothing follows the keyword on its line.
                bBreak = true;
            }

            // Always true; ReadMifHeader relies on bBreak, bSuccess and coordType instead.
            return true;
        }

        /// <summary>
        /// 读取样式行。如果下一行不是对象定义，则把整行读入。
        /// </summary>
        private string ReadPenAttr()
        {
            // Without IsPreserveDisplay nothing is consumed and the caller gets an empty string.
            if (!IsPreserveDisplay)
            {
                return "";
            }

            string strAttr = "";
            // A style line is taken only when the next line is not an object keyword, so an absent
            // style line never swallows the next object; at end of input the result is null.
            if (!IsNextLineObject())
            {
                strAttr = _reader.ReadLine();
            }

            return strAttr;
        }

        // 读取点
        private bool ReadPoint()
        {
            // Consumes the keyword line that the main loop left in the peek buffer; the
            // coordinates follow the keyword on the same line, e.g. Point 10 20.
            string textLine = _reader.ReadLineNoCommand();

            // 维数至少是1维
            if (_dimension < 1)
                _dimension = 1;

            double cx=0, cy=0;
            // A point whose coordinates do not parse is dropped, but the method still returns
            // true.
            if (ExtractPoint(ref textLine, out cx, out cy))
            {
                AddOnePoint(_destGeometrySet, cx, cy, "");
            }

            return true;
        }

        // 读取多边形
        private bool ReadRegion()
        {
            string textLine = _reader.ReadLineNoCommand();

            if (_dimension < 3)
                _dimension = 3;

            // 周线数
            List<Point[]> subpolygons = new List<Point[]>();

            int contourCount = 0;
            // Layout: Region n, then for each of the n polygons a line with its vertex count
            // followed by that many coordinate lines, e.g. Region 1, then 4, then four x y lines.
            StringParserRoot.ExtractInt(ref textLine, out contourCount);

            // 读文本行，获取每个闭合折线的顶点个数
            for (int i = 0; i < contourCount; i++)
            {
                double x=0, y=0;
                List<Point> coords = new List<Point>();

                // 读闭合折线的点数
                int ptCount = 0;
                textLine = _reader.ReadLine();
                // If input ends early the polygon keeps the points read so far, and a polygon with
                // no points is dropped.
                if (textLine != null)
                {
                    StringParserRoot.ExtractInt(ref textLine, out ptCount);

                    // 读闭合折线的顶点坐标值
                    for (int j = 0; j < ptCount; j++)
                    {
                        textLine = _reader.ReadLine();
                        if (textLine == null)
                            break;

                        if (ExtractPoint(ref textLine, out x, out y))
                        {
                            coords.Add(new Point(x, y));
                        }
                    }
                }

                if (coords.Count > 0)
                {
                    subpolygons.Add(coords.ToArray());
                }
            }

            // 最后一行数据可能出现在1、3、4行。但是绘图的时候，可能未必生成，增加下述的处理过程
            if (contourCount > 0)
            {
                // A count of 0 adds nothing and reads no style lines. Otherwise, with
                // IsPreserveDisplay, up to three following non-object lines are read in order and
                // passed as brush, pen and center; the center line loses its keyword and keeps its
                // x y.
                string brushType = ReadPenAttr();
                string pen = ReadPenAttr();

                string collFeature = ReadPenAttr();
                double cx = 0, cy = 0;
                if (collFeature != "")
                {
                    string tmpStr = "";
                    StringParserRoot.ExtractString(ref collFeature, out tmpStr);
                    ExtractPoint(ref collFeature, out cx, out cy);
                }

                // 没有读到顶点时，以中心点生成一个退化多边形，保留该对象。
                if (subpolygons.Count <= 0)
                {
                    // Without IsPreserveDisplay cx and cy stay 0, so this placeholder sits at
                    // (0,0).
                    List<Point> defaultCoords = new List<Point>();
                    defaultCoords.Add(new Point(cx, cy));
                    defaultCoords.Add(new Point(cx, cy));
                    defaultCoords.Add(new Point(cx, cy));
                    subpolygons.Add(defaultCoords.ToArray());
                }

                AddOnePolygon(_destGeometrySet, subpolygons, "", brushType, pen);
            }

            return true;
        }

        // 一条线
        private bool ReadLine()
        {
            string textLine =  _reader.ReadLineNoCommand();

            if (_dimension < 2)
                _dimension = 2;

            double x1=0, y1=0, x2 = 0, y2 = 0;
            // The usual form is Line x1 y1 x2 y2 on one line; when nothing follows the keyword,
            // the two points are read from the next two lines instead.
            textLine = textLine.Trim();
            if (string.IsNullOrEmpty(textLine))
            {
                // Read First Coordinate
                textLine = _reader.ReadLine();
                ExtractPoint(ref textLine, out x1, out y1);

                // Read Second Coordinate
                textLine = _reader.ReadLine();
                ExtractPoint(ref textLine, out x2, out y2);
            }
            else
            {
                ExtractRect(ref textLine, out x1, out y1, out x2, out y2);
            }

            // A two-point line is added in every case, even if the coordinates did not parse.
            List<Point> coords = new List<Point>();
            coords.Add(new Point(x1, y1));
            coords.Add(new Point(x2, y2));

            string attrLine = ReadPenAttr();

            AddOneLine(_destGeometrySet, coords, "", attrLine);

            return true;
        }

        // 多组线
        private bool ReadPLine()
        {
            string textLine = _reader.ReadLineNoCommand();

            // 获取最小维数
            if (_dimension < 2)
                _dimension = 2;

            // 折线个数
            int polygonType = 1;

            // 折线的顶点数,数组的数量
            int vertexCount = 0;
            double x=0, y=0;

            List<List<Point>> polyLine = new List<List<Point>>();

            string token;
            // The first token is either MULTIPLE, followed by the section count, or the vertex
            // count of a single polyline; e.g. Pline 3 then three x y lines, or Pline Multiple 2
            // then two sections, each led by its own count line.
            StringParserRoot.ExtractString(ref textLine, out token);

            token = token.ToUpper();

            // 有多条折线
            if (token == MifToken.MOD_MULTI)
            {
                // 读取折线个数
                if (StringParserRoot.ExtractInt(ref textLine, out polygonType))
                {
                    for (int i = 0; i < polygonType; i++)
                    {
                        // 读取一条折线的点个数
                        textLine = _reader.ReadLine();
                        if (textLine != null)
                        {
                            StringParserRoot.ExtractInt(ref textLine, out vertexCount);
                        }

                        // 读取一条折线的点坐标
                        List<Point> tmpCoords = new List<Point>();
                        for (int j = 0; j < vertexCount; j++)
                        {
                            textLine = _reader.ReadLine();
                            if (textLine != null && ExtractPoint(ref textLine, out x, out y))
                            {
                                tmpCoords.Add(new Point(x, y));
                            }
                        }

                        // Sections whose points all fail to parse are left out.
                        if (tmpCoords.Count > 0)
                        {
                            polyLine.Add(tmpCoords);
                        }
                    }
                }
            }
            // 单一折线
            else
            {
                // The token must be an integer here, since int.Parse throws otherwise.
                vertexCount = int.Parse(token);
                List<Point> tmpCoords = new List<Point>();
                for (int j = 0; j < vertexCount; j++)
                {
                    textLine = _reader.ReadLine();
                    if (textLine != null && ExtractPoint(ref textLine, out x, out y))
                    {
                        tmpCoords.Add(new Point(x, y));
                    }
                }

                if (tmpCoords.Count > 0)
                {
                    polyLine.Add(tmpCoords);
                }
            }

            string pen = ReadPenAttr();

            // 逐条折线读入并创建相应的形体
            // 单条折线情况
            if (polyLine.Count <= 1)
            {
                AddOneLine(_destGeometrySet, polyLine[0], "", pen);
            }
            // 多条折线情况
            else
            {
                // 线逐个形体创建并存入形体集合
                List<Geometry> geosets = new List<Geometry>();
                for (int i = 0; i < polyLine.Count; i++)
                {
                    // 这个节点不需要插入管理器中管理, 存储由外面的工程负责进行。
                    Geometry newGeo = Geometry.CreateFromPointArray(GeoType.Line, polyLine[i].ToArray());
                    geosets.Add(newGeo);
                }

                // 创建多重线空间对象并插入
                Geometry newMultiLine = Geometry.CreateFromGeometryArray(geosets.ToArray());
                commitAddGeometry(_destGeometrySet, newMultiLine);
            }

            return true;
        }

        // 创建矩形
        private bool ReadRect()
        {
            string textLine = _reader.ReadLineNoCommand();

            // 获取最小维数
            if (_dimension < 3)
                _dimension = 3;

            double x1, y1, x2, y2;
            // Rect x1 y1 x2 y2 on one line; with IsPreserveDisplay the next two non-object lines
            // are passed as brush and then pen. If the four numbers do not parse, nothing is added
            // and no style lines are read.
            if (ExtractRect(ref textLine, out x1, out y1, out x2, out y2))
            {
                string br = ReadPenAttr();
                string pen = ReadPenAttr();

                AddOneRectangle(_destGeometrySet, x1, y1, x2, y2, "", br, pen);
            }

            return true;
        }

        // 创建圆角矩形
        private bool ReadRoundRect()
        {
            string textLine = _reader.ReadLineNoCommand();

            // 获取最小维数
            if (_dimension < 3)
                _dimension = 3;

            double x1, y1, x2, y2;
            // Only the four corner numbers are used, so a rounded rectangle is added exactly like
            // a plain rectangle.
            if (ExtractRect(ref textLine, out x1, out y1, out x2, out y2))
            {
                string br = ReadPenAttr();
                string pen = ReadPenAttr();
                AddOneRectangle(_destGeometrySet, x1, y1, x2, y2, "", br, pen);
            }
            
            return true;
        }

        // 创建椭圆
        private bool ReadEllipse()
        {
            string textLine = _reader.ReadLineNoCommand();
            double x1, y1, x2, y2;
            // One style line is read and passed as the brush; the pen argument is always empty.
            if (ExtractRect(ref textLine, out x1, out y1, out x2, out y2))
            {
                string br = ReadPenAttr();
                AddOneEllipse(_destGeometrySet, x1, y1, x2, y2, "", br,"");
            }

            return true;
        }

        // 创建文本
        private bool ReadText()
        {
            string textLine = _reader.ReadLineNoCommand();

            // The rest of the keyword line is discarded; the text is read from the next line,
            // trimmed, and stripped of its first and last characters, e.g. "Main St" becomes Main
            // St.
            textLine = _reader.ReadLine();
            string tStr = textLine;
            if (tStr != null && tStr.Length > 0)
            {
                tStr = tStr.Trim();
                tStr = tStr.Substring(1, tStr.Length - 2);
            }

            // Read in info and calculate text regions
            textLine = _reader.ReadLine();
            double x1, y1, x2, y2;
            // The line after the text holds the x1 y1 x2 y2 box; nothing is added if it fails to
            // parse.
            if( ExtractRect(ref textLine, out x1, out y1, out x2, out y2))
            {
                List<Point> twoCoord = new List<Point>();
                twoCoord.Add(new Point(x1, y1));
                twoCoord.Add(new Point(x2, y2));

                // Read attribute
                string anotherline = IsNextLineObject() ? "" : _reader.ReadLine();
                string font = IsNextLineObject() ? "" : _reader.ReadLine();

                AddOneText(_destGeometrySet, twoCoord, tStr, anotherline, font);
            }

            return true;
        }

        #region Read Task
        /// <summary>
        /// 使用Reader读取数据。
        /// </summary>
        /// <param name="srcMifFile">MIF文件名。</param>
        /// <param name="destGeometrySet">读取的几何数据。</param>
        /// <param name="coordType">坐标类型。</param>
        /// <returns>读取是否成功。</returns>
        public bool ReadGeoData(string srcMifFile, List<Geometry> destGeometrySet, out int coordType)
        {
            // The file length in bytes feeds the progress total; the overload closes the
            // StreamReader.
            StreamReader inMifFile = new StreamReader(srcMifFile, Encoding.Default);
            FileInfo info = new FileInfo(srcMifFile);
            return ReadGeoData(inMifFile, destGeometrySet, out coordType,srcMifFile,info.Length);
        }

        /// <summary>
        /// 使用Reader读取数据。
        /// </summary>
        /// <param name="streamReader">输入数据流读取器。</param>
        /// <param name="destGeometrySet">读取的几何数据。</param>
        /// <param name="coordType">坐标类型。</param>
        /// <returns>读取是否成功。</returns>
        public bool ReadGeoData(StreamReader streamReader, List<Geometry> destGeometrySet, out int coordType
            , string fileName = "", long fileLen = 0)
        {
            coordType = 0;
            if (streamReader == null || destGeometrySet == null)
            {
                return false;
            }

            // A fresh ImportReader per call means no lookahead carries over from an earlier call.
            this._destGeometrySet = destGeometrySet;
            this._reader = new ImportReader(streamReader);

            // 设置进度条变量
            long lastpos = 0;
            int NowPosition = 0;
            int totalnum = 0;
            // Progress is counted in KB, e.g. a 1,048,576-byte file gives totalnum 1024; with the
            // default fileLen of 0 the total is 0.
            totalnum = (int)(fileLen / 1024);

            // 设置几何为空
            this._dimension = 0;

            // 如果头解析成功,继续解析
            bool headerRead = ReadMifHeader(this._reader, out coordType);
            if (headerRead)
            {
                while (true)
                {
                    string tmpstr;
                    long tmps = this._reader.GetCurrentPosition();
                    // A progress event fires each time the stream position has moved more than
                    // 16384 bytes since the last event; e.g. position 20,000 reports 19 of 1024.
                    if (tmps - lastpos > 16384)
                    {
                        NowPosition = (int)tmps / 1024;
                        tmpstr = " Import mif -- total:  " + totalnum.ToString() + "  current:" + NowPosition.ToString() + "   " + fileName;
                        this.OnLongTask(this, new LongTaskEventArgs(tmpstr, totalnum, NowPosition, ""));
                        lastpos = tmps;
                    }
                    // The line is only peeked, so an object's keyword line stays buffered for its
                    // Read* method to consume; null means end of input.
                    string nextCommand = this._reader.PeekNextCommand();
                    if (nextCommand == null)
                    {
                        break;
                    }

                    nextCommand = nextCommand.ToUpper();

                    // 跳过非形体语句
                    if (!IsObjectType(nextCommand))
                    {
                        // Non-object lines, such as style lines not taken by an object reader, are
                        // consumed one at a time and ignored.
                        this._reader.ReadLine();
                        continue;
                    }

                    // Every case consumes at least the keyword line, so each pass of the loop
                    // moves forward.
                    switch (nextCommand)
                    {
                        // 构建单点
                        case MifToken.OBJ_POINT:
                            ReadPoint();
                            break;

                        // 构建多边形
                        case MifToken.OBJ_REGION:
                            ReadRegion();
                            break;

                        // 构建单线
                        case MifToken.OBJ_LINE:
                            ReadLine();
                            break;

                        // 构建多重线
                        case MifToken.OBJ_PLINE:
                            ReadPLine();
                            break;

                        // 构建矩形
                        case MifToken.OBJ_RECT:
                            ReadRect();
                            break;

                        // 构建圆角矩形
                        case MifToken.OBJ_ROUNDRECT:
                            ReadRoundRect();
                            break;

                        // ARC goes through the line reader, so its four numbers become a straight
                        // two-point line.
                        case MifToken.OBJ_ARC:
                            ReadLine();
                            break;

                        // 构建椭圆
                        case MifToken.OBJ_ELLIPSE:
                            ReadEllipse();
                            break;

                        // 构建文本
                        case MifToken.OBJ_TEXT:
                            ReadText();
                            break;

                        case MifToken.OBJ_NONE:
                            // NONE has no coordinates; only its keyword line is consumed before
                            // AddLastGeometry is called.
                            this._reader.ReadLine();
                            AddLastGeometry(_destGeometrySet);
                            break;
                    }
                }
            }
            // The caller's stream is closed here even if the header failed, and the method
            // returns whether the header was read.
            streamReader.Close();
            return headerRead;
        }
        #endregion
    }
}
