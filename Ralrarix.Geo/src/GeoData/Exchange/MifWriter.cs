/*
 * Writes a MIF/MID text pair: a .mif with a header, a column block and one object entry per point,
 * line, polyline or region, and a .mid with one comma-separated attribute line per object. A
 * caller attaches two writers through OpenStreams(mifOut, midOut), which writes the header, then
 * calls WriterTableSchema, then interleaves geometry calls on the .mif with attribute lines on the
 * .mid, and ends with CloseStreams. The static ConvertOneDataRow overloads turn a row or the
 * current data reader row into such a line. PrepareAttrLines and WriteAttrTable batch these lines
 * and report progress.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Data.Common;
using System.Windows;

using Ralrarix.Database;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// 目前仅支持写出点、线、多边形 
    /// </summary>
    public class MifWriter
    {
        /// <summary>
        /// 输出 mif 属性格式文件
        /// </summary>
        protected StreamWriter m_mifOut = null;
        /// <summary>
        /// 输出 mid 属性值文件
        /// </summary>
        protected StreamWriter m_midOut = null;

        /// <summary>
        /// The delimiter declared here is the comma that AppendOneField puts between .mid values.
        /// The same coordinate-system line is written for every file, whatever the data.
        /// </summary>
        private void WriteMifHeader()
        {
            m_mifOut.WriteLine("Version 300");
            m_mifOut.WriteLine("Delimiter \",\"");
            m_mifOut.WriteLine("CoordSys Earth Projection 1, 1001");
        }

        /// <summary>
        /// 打开流
        /// </summary>
        /// <param name="mifFile"></param>
        /// <returns></returns>
        public bool OpenStreams(String mifFile, out StreamWriter mifOut, out StreamWriter midOut)
        {
            // The .mid file keeps the same folder and base name as the .mif. This overload only
            // creates the two writers and does not attach them to this instance or write the
            // header.
            String midFile = Path.Combine(Path.GetDirectoryName(mifFile), Path.GetFileNameWithoutExtension(mifFile) + ".mid");

            // Both files use Encoding.Default, so their text encoding follows the platform
            // default. The false argument overwrites any existing file.
            mifOut = new StreamWriter(mifFile, false, Encoding.Default);
            midOut = new StreamWriter(midFile, false, Encoding.Default);

            // The result is always true. A failure to create either file surfaces as an exception
            // from the StreamWriter constructor.
            return true;
        }

        /// <summary>
        /// 注意：这种方式传入的流在写完之后，需要由调用者自己关闭
        /// </summary>
        /// <param name="mifOut"></param>
        /// <param name="midOut"></param>
        /// <returns></returns>
        public bool OpenStreams(StreamWriter mifOut, StreamWriter midOut)
        {
            // Streams already attached are never replaced. A second call returns false until
            // CloseStreams resets both fields.
            if (m_midOut != null || m_mifOut != null)
            {
                return false;
            }

            m_mifOut = mifOut;
            m_midOut = midOut;

            // The header has to come first in the .mif, before the column schema and the objects.
            WriteMifHeader();

            return true;
        }

        /// <summary>
        /// Closes whichever writers are attached and clears both fields. Clearing the fields is
        /// what lets a later OpenStreams call attach new writers. Closing a StreamWriter also
        /// closes the stream beneath it.
        /// </summary>
        public void CloseStreams()
        {
            if (m_mifOut != null)
            {
                m_mifOut.Flush();
                m_mifOut.Close();
            }

            if (m_midOut != null)
            {
                m_midOut.Flush();
                m_midOut.Close();
            }

            m_mifOut = null;
            m_midOut = null;
        }

        /// <summary>
        /// Pushes buffered text out without detaching the writers, so writing can go on afterwards.
        /// </summary>
        public void FlushStream()
        {
            if (m_mifOut != null)
            {
                m_mifOut.Flush();
            }
            if (m_midOut != null)
            {
                m_midOut.Flush();
            }
        }

        /// <summary>
        /// Writes nothing when no .mid writer is attached. Each call adds exactly one line, and MID
        /// rows pair with .mif objects by order, so calls must follow the same sequence as the
        /// geometry writes.
        /// </summary>
        public void WriteMidID(int id)
        {
            if (m_midOut == null)
            {
                return;
            }

            m_midOut.WriteLine(id.ToString());
        }

        public void WriteMidString(string str)
        {
            if (m_midOut == null)
            {
                return;
            }

            m_midOut.WriteLine(str);
        }

        public void WritePoint(double x, double y)
        {
            if (m_mifOut == null)
            {
                return;
            }

            // Invariant culture keeps a '.' decimal separator in every locale. For example, x =
            // 116.5 and y = 39.25 give "Point 116.5 39.25".
            string str = string.Format(CultureInfo.InvariantCulture, "Point {0} {1}", x, y);
            m_mifOut.WriteLine(str);
        }

        /// <summary>
        /// 写出直线
        /// </summary>
        public void WriteLine(double x1, double y1, double x2, double y2)
        {
            if (m_mifOut == null)
            {
                return;
            }

            // The two endpoints go on one line, and an indented Pen clause follows as the object's
            // style.
            string str = string.Format(CultureInfo.InvariantCulture, "Line {0} {1} {2} {3}", x1, y1, x2, y2);
            m_mifOut.WriteLine(str);
            //写出线样式
            m_mifOut.WriteLine("   Pen (1,0,0)");
        }

        /// <summary>
        /// 写出多线
        /// </summary>
        public void WritePLine(System.Windows.Point[] points)
        {
            if (m_mifOut == null)
            {
                return;
            }

            if (points == null || points.Length == 0)
            {
                return;
            }

            // The point count comes first, as in "Pline 3", and then one "x y" line per point. A
            // null or empty array writes nothing at all.
            string str = "Pline ";
            m_mifOut.WriteLine(str + points.Length.ToString());
            for (int i = 0; i < points.Length; i++)
            {
                m_mifOut.WriteLine(points[i].X.ToString(CultureInfo.InvariantCulture) + " " + points[i].Y.ToString(CultureInfo.InvariantCulture));
            }
            //写出线样式
            m_mifOut.WriteLine("   Pen (1,0,0)");
        }

        /// <summary>
        /// 写出多线
        /// </summary>
        public void WritePLine(double[] xCoords, double[] yCoords)
        {
            if (m_mifOut == null)
            {
                return;
            }

            // Arrays of equal length, including two empty ones, pass this check. Empty arrays
            // produce "Pline 0" followed by the pen line.
            if (xCoords == null || yCoords == null || xCoords.Length != yCoords.Length)
            {
                return;
            }

            string str = "Pline ";
            m_mifOut.WriteLine(str + xCoords.Length.ToString());
            for (int i = 0; i < xCoords.Length; i++)
            {
                m_mifOut.WriteLine(xCoords[i].ToString(CultureInfo.InvariantCulture) + " " + yCoords[i].ToString(CultureInfo.InvariantCulture));
            }
            //写出线样式
            m_mifOut.WriteLine("   Pen (1,0,0)");
        }

        /// <summary>
        /// 写出多边形
        /// </summary>
        public void WriteRegion(System.Windows.Point[] points)
        {
            if (m_mifOut == null)
            {
                return;
            }

            if (points == null || points.Length == 0)
            {
                return;
            }

            //先写出多边形的轮廓
            m_mifOut.WriteLine("Region 1 ");
            // "Region 1" declares a single ring, and this line gives its point count. For example,
            // four points write "Region 1", " 4" and four coordinate lines. The points go out as
            // given, with no closing point added.
            m_mifOut.WriteLine(" " + points.Length.ToString());

            for (int i = 0; i < points.Length; i++)
            {
                m_mifOut.WriteLine(points[i].X.ToString(CultureInfo.InvariantCulture) + " " + points[i].Y.ToString(CultureInfo.InvariantCulture));
            }

            //写出线样式
            m_mifOut.WriteLine("   Pen (1,0,0)");
            //写出面样式
            m_mifOut.WriteLine("   Brush (18,10551200,16777215)");
        }

        /// <summary>
        /// 输出表结构
        /// </summary>
        public void WriterTableSchema(List<FieldSchema> fieldSchemas)
        {
            // The column block follows the header and ends with DATA, after which the object lines
            // go. Each column is written as its name followed by the MIF type.
            m_mifOut.WriteLine("");

            // Needs a writer attached by OpenStreams(mifOut, midOut) and must run before any
            // object is written. The count has to equal the number of values in each .mid line,
            // which ConvertOneDataRow derives from the same list.
            int count = fieldSchemas.Count;
            m_mifOut.WriteLine("COLUMNS " + count.ToString());

            for (int i = 0; i < count; i++)
            {
                FieldSchema schema = fieldSchemas[i];
                // Each column line is indented by two spaces, for example "  NAME Char(20)".
                string str = "  " + schema.Name + " " + ToMifAttrType(schema);
                m_mifOut.WriteLine(str);
            }

            m_mifOut.WriteLine("DATA");
            m_mifOut.WriteLine("");
        }

        /// <summary>
        /// 将系统类型，转换为MIFF属性类型
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private static string ToMifAttrType(FieldSchema schema)
        {
            //类型名称，这个名称是需要进行转换的，而不是硬赋值的
            switch (schema.SysType.ToString())
            {
                case "System.string":
                case "System.String":
                    {
                        // String columns take their width from the schema, so Length 20 gives
                        // Char(20).
                        return "Char(" + schema.Length.ToString() + ")";
                    }
                case "System.Int32":
                    {
                        return "Integer";
                    }
                case "System.Int16":
                    {
                        return "Smallint";
                    }
                case "System.Boolean":
                    {
                        return "Logical";
                    }
                case "System.Float":
                case "System.Double":
                    {
                        return "Float";
                    }
                case "System.DateTime":
                    {
                        return "Date";
                    }

                default:
                    {
                        // Any type not listed here, such as Int64 or Decimal, falls back to a
                        // 30-character text column.
                        return "Char(30)";
                    }
            }
        }

        /// <summary>
        /// 将一行属性数据转换为 mid 文件中的一行
        /// </summary>
        /// <param name="fieldSchemas"></param>
        /// <param name="srcDataRow"></param>
        /// <returns></returns>
        public static string ConvertOneDataRow(List<FieldSchema> fieldSchemas, IDbRowRead srcDataRow)
        {
            string attrLine = "";

            // Any failure while building the row yields an empty line, so the .mid keeps one line
            // per row.
            try
            {
                // Values are fetched by schema name, in schema order, so they line up with the
                // COLUMNS block that WriterTableSchema wrote from the same list.
                int totalCount = fieldSchemas.Count;
                for (int i = 0; i < totalCount; i++)
                {
                    FieldSchema schema = fieldSchemas[i];
                    AppendOneField(ref attrLine, schema.SysType.ToString(), srcDataRow[schema.Name], totalCount, i);
                }

                return attrLine;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 直接处理DbDataReader的方法，省掉了禁掉MemoryRow的代价
        /// </summary>
        /// <param name="dataReader"></param>
        /// <returns></returns>
        public static string ConvertOneDataRow(DbDataReader dataReader)
        {
            // A null reader gives an empty line, the same as a failed conversion.
            if (dataReader == null)
            {
                return "";
            }

            string attrLine = "";

            try
            {
                // Reads the row the reader is currently on, so the caller has to have advanced it
                // with Read(). The columns follow the reader's own order, not a schema list.
                int totalCount = dataReader.FieldCount;
                for (int i = 0; i < totalCount; i++)
                {
                    // The type's full name drives quoting, so string columns get the same quoting
                    // as in the schema-based overload.
                    string fieldType = dataReader.GetFieldType(i).ToString();
                    AppendOneField(ref attrLine, fieldType, dataReader[i], totalCount, i);
                }

                return attrLine;
            }
            catch
            {
                return "";
            }
        }

        private static void AppendOneField(ref string attrLine, string fieldType, object fieldVal, int totalCount, int curIndex)
        {
            try
            {
                string valStr = ConvertHelper.ToSafeString(fieldVal);
                // Only string values are quoted, and values are joined by commas with none after
                // the last. For example, fields 1, "ab" and 2.5 become 1,"ab",2.5.
                if (fieldType == "System.String")
                {
                    // Quotes inside the value are doubled, so ab"c becomes "ab""c".
                    valStr = "\"" + valStr.Replace("\"", "\"\"") + "\"";
                }

                // The comma goes after every value except the last, so N fields give N-1 commas.
                if (curIndex < totalCount - 1)
                {
                    attrLine += valStr + ",";
                }
                else
                {
                    attrLine += valStr;
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds every line in memory before anything is written, one per row in row order. Rows
        /// that fail to convert hold an empty string, so positions still match the rows.
        /// </summary>
        protected List<string> PrepareAttrLines(List<FieldSchema> fieldSchemas, List<IDbRowRead> rows)
        {
            List<string> attrLines = new List<string>();

            foreach (IDbRowRead dataRow in rows)
            {
                string attrLine = ConvertOneDataRow(fieldSchemas, dataRow);
                attrLines.Add(attrLine);
            }

            return attrLines;
        }

        //把属性行写入 mid 文件
        protected void WriteAttrTable(List<string> attrLines, ILongTaskListener listener)
        {
            // A report goes out after every 5000th line. For example, 12000 lines report at 5000
            // and 10000 and send nothing after the last line.
            int progressStep = 5000;
            int totalCount = attrLines.Count;

            for (int i = 0; i < attrLines.Count; i++)
            {
                // A failed write skips that one line and the loop goes on with the rest.
                try
                {
                    string attrLine = attrLines[i];
                    // Writes nothing when no .mid writer is attached.
                    WriteMidString(attrLine);
                }
                catch { }

                //更新进度
                if ((i + 1) % progressStep == 0 && listener != null)
                {
                    // The message shows the one-based count i + 1, while the event arguments carry
                    // the zero-based index i.
                    string msg = "write data total:" + totalCount.ToString() + "  current: " + (i + 1).ToString();
                    listener.OnProgress(null,
                        new LongTaskEventArgs(msg, totalCount, i, ""));
                }
            }
        }
    }
}
