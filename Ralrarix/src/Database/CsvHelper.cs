/*
 * Reads comma-separated text into a MemoryDataTable whose columns are all created as text fields,
 * and writes a table back out as comma-separated bytes. Input can arrive as raw bytes, a stream or
 * a file name, and every path ends in ReadTable(StreamReader). ReadTable first takes column names,
 * or generated names, from the first line, then hands the reader to ReadIntoTable to fill the
 * rows. Each line goes through SplitOneLine, which uses a plain comma split unless the line
 * contains a double quote, and VerifyValue strips quotes and trailing whitespace from each cell
 * before it is stored. TableToStream goes the other way: a header line from the field names, then
 * one line per row, with any value that contains a comma wrapped in quotes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.Database
{
    public class CsvHelper
    {
        /// <summary>
        /// Used only by the plain String.Split path in SplitOneLine, which keeps empty fields;
        /// QuoteChar and SepChar drive the character-by-character path and the quoting on output.
        /// </summary>
        static char[] Seperator = new char[] { ',' };
        static char QuoteChar = '\"';
        static char SepChar = ',';

        /// <summary>
        /// The bytes are converted with EncodingHelper.Gb2Unicode and then read as UTF-16
        /// (Encoding.Unicode), the reverse of the UnicodeString2GbBytes step in TableToStream. Null
        /// data gives null rather than an empty table.
        /// </summary>
        public static MemoryDataTable BytesToTable(byte[] data, bool isFirstLineFieldName = false,
            bool autoRemoveBracetInFieldName = true, bool autoSkipPrefixEmptyNoRows = false)
        {
            if (data != null)
            {
                byte[] unicodeBytes = EncodingHelper.Gb2Unicode(data);

                Stream stream = StorageHelper.ByteToStream(unicodeBytes);
                return ReadTable(new StreamReader(stream, Encoding.Unicode),
                    true, autoRemoveBracetInFieldName, autoSkipPrefixEmptyNoRows);
            }
            return null;
        }

        /// <summary>
        /// Decodes with Encoding.Default. When there is no header row, ReadTable rewinds the stream
        /// to position 0, so the stream must support seeking in that case.
        /// </summary>
        public static MemoryDataTable StreamToTable(Stream stream,
            bool isFirstLineFieldName = false, bool autoRemoveBracetInFieldName = true, bool autoSkipPrefixEmptyNoRows = false)
        {
            return ReadTable(new StreamReader(stream, Encoding.Default),
                isFirstLineFieldName, autoRemoveBracetInFieldName, autoSkipPrefixEmptyNoRows);
        }

        /// <summary>
        /// Returns null when the first line is missing or empty, because no field schemas can be
        /// built from it; otherwise the table gets one text column per cell of the first line.
        /// </summary>
        public static MemoryDataTable ReadTable(StreamReader reader,
            bool isFirstLineFieldName = false, bool autoRemoveBracetInFieldName = true, bool autoSkipPrefixEmptyNoRows = false)
        {
            // Reading the schema consumes the first line, so ReadIntoTable is told there is no
            // header; without a header that line is data, so reading starts again from the top.
            List<FieldSchema> fieldSchemas = ReadFieldSchemas(reader, isFirstLineFieldName, autoRemoveBracetInFieldName);
            if (fieldSchemas.Count <= 0)
            {
                return null;
            }

            MemoryDataTable dataTable = new MemoryDataTable(fieldSchemas, null);
            if (!isFirstLineFieldName)
            {
                reader.BaseStream.Position = 0;
                // A new StreamReader is needed after moving the base stream, because the old
                // reader has already buffered text beyond the first line and would go on from that
                // buffer instead of from the start.
                reader = new StreamReader(reader.BaseStream, reader.CurrentEncoding);
            }

            // Any header line was already consumed by ReadFieldSchemas, so false is passed for
            // isFirstLineFieldName.
            ReadIntoTable(reader, dataTable, false, autoSkipPrefixEmptyNoRows);
            return dataTable;
        }

        /// <summary>
        /// Appends one row per line read. Returns false for a null reader or table, and also when
        /// anything throws while reading; rows added before the failure stay in the table.
        /// </summary>
        public static bool ReadIntoTable(StreamReader reader, MemoryDataTable resultTable,
            bool isFirstLineFieldName = false, bool autoSkipPrefixEmptyNoRows = false)
        {
            if (reader == null || resultTable == null)
            {
                return false;
            }
            try
            {
                string line;
                int lineNo = 0;
                // With autoSkipPrefixEmptyNoRows set, rows are dropped until the first row whose
                // first cell converts (ToSafeString, then ToInt) to a value greater than zero.
                // From that row on, every row is kept whatever its first cell holds. Example: if
                // the third line is the first whose first cell converts to 3, lines one and two
                // are dropped and lines three onward are kept.
                bool findValidLineFlag = !autoSkipPrefixEmptyNoRows;

                while ((line = reader.ReadLine()) != null)
                {
                    lineNo++;

                    if (isFirstLineFieldName && lineNo == 1)
                    {
                        //如果首行首列是字段名称，则跳过
                        continue;
                    }

                    // An empty line splits to null, so AssignOneRow sets nothing, and the row is
                    // still added with all cells unset once the flag is on.
                    string[] split = SplitOneLine(line);
                    DataRowEdit dataRow = resultTable.NewRow();

                    AssignOneRow(dataRow, split);

                    if (!findValidLineFlag)
                    {
                        // Checks the value already stored in the row, so quotes and trailing
                        // whitespace have been removed by that point.
                        int nval = dataRow.GetAtIndex(0).ToSafeString().ToInt();
                        if (nval > 0)
                        {
                            findValidLineFlag = true;
                        }
                    }

                    if (findValidLineFlag)
                    {
                        resultTable.Rows.Add(dataRow);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every column is typed as text with size 0, whatever its values look like. The list is
        /// empty when the reader is null or the first line is empty or missing.
        /// </summary>
        public static List<FieldSchema> ReadFieldSchemas(StreamReader stream,
            bool isFirstLineFieldName = false, bool autoRemoveBracetInFieldName = true)
        {
            List<string> fieldNames = ReadFieldNames(stream, isFirstLineFieldName, autoRemoveBracetInFieldName);

            List<FieldSchema> result = new List<FieldSchema>();
            foreach (var fieldName in fieldNames)
            {
                result.Add(FieldSchema.CreateFromDbType(fieldName, "text", 0));
            }
            return result;
        }

        /// <summary>
        /// Consumes one line whenever the reader is non-null. Without a header, the names are a
        /// fixed prefix plus the zero-based column index, so a first line of three cells gives
        /// names ending in 0, 1 and 2. Exceptions are swallowed and the names gathered so far are
        /// returned.
        /// </summary>
        private static List<string> ReadFieldNames(StreamReader reader,
            bool isFirstLineFieldName = false, bool autoRemoveBracetInFieldName = true)
        {
            List<string> fieldNames = new List<string>();
            try
            {
                if (reader != null)
                {
                    string line = reader.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        string[] split = SplitOneLine(line);
                        for (int i = 0; i < split.Length; i++)
                        {
                            string fieldName;
                            if (isFirstLineFieldName)
                            {
                                fieldName = split[i];
                                VerifyValue(ref fieldName);
                                if (autoRemoveBracetInFieldName)
                                {
                                    // For example, "Depth(m)" becomes "Depth".
                                    fieldName = RemovePartsAfterBracket(fieldName);
                                }
                            }
                            else
                            {
                                fieldName = "字段" + i.ToString();
                            }
                            fieldNames.Add(fieldName);
                        }
                    }
                }
            }
            catch
            {
            }
            return fieldNames;
        }

        /// <summary>
        /// Opens the file, reads it through StreamToTable (Encoding.Default) and closes it. A file
        /// that cannot be opened, or any exception while reading, gives null.
        /// </summary>
        public static MemoryDataTable ReadTable(string fileName,
            bool isFirstLineFieldName = false, bool autoRemoveBracetInFieldName = true, bool autoSkipPrefixEmptyNoRows = false)
        {
            try
            {
                FileStream stream = StorageHelper.OpenFileStreamToRead(fileName);
                if (stream == null)
                {
                    return null;
                }

                MemoryDataTable dataTable = StreamToTable(stream, isFirstLineFieldName, autoRemoveBracetInFieldName,autoSkipPrefixEmptyNoRows);
                stream.Close();

                return dataTable;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Consumes the first line, so a caller that then reads the table must rewind or reopen the
        /// source. Returns false for a null reader or when any cell fails IsInvalidFieldName.
        /// Returns true when every cell passes, and also when the first line is empty or missing.
        /// </summary>
        public static bool CheckIfFirstLineFieldNames(StreamReader reader)
        {
            if (reader == null)
            {
                return false;
            }

            if (reader != null)
            {
                string line = reader.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    string[] split = SplitOneLine(line);
                    foreach (var item in split)
                    {
                        string field = item;
                        VerifyValue(ref field);
                        if (IsInvalidFieldName(field))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Examples: "Name_1" is valid; "1abc" fails on its leading digit; "-5" uses only allowed
        /// characters but parses as a double, so it is also invalid. Both TryParse calls use the
        /// current culture because no provider is passed.
        /// </summary>
        private static bool IsInvalidFieldName(string name)
        {
            #region 检查域名称是否是非法名称

            if (string.IsNullOrEmpty(name))
                return true;//去掉空格之后，类型是空就不对

            if (name.Length > 32)
                return true;//长度大于32（最大为字段的内部名称的32）

            if (char.IsDigit(name[0]))
                return true;//首字母数字

            string txt = "-_?";//字段名称中允许出现的特殊字符
            foreach (char t in name)
            {
                if (!char.IsLetterOrDigit(t) && txt.IndexOf(t) < 0)
                    return true;
            }

            double doubleResult;
            DateTime dateResult;

            if (double.TryParse(name, out doubleResult))
                return true;

            if (DateTime.TryParse(name, out dateResult))
                return true;

            return false;

            #endregion 检查域名称是否是非法名称
        }

        /// <summary>
        /// Returns null for an empty line, which callers treat as a row with no cells.
        /// </summary>
        private static string[] SplitOneLine(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            // The fast path keeps empty fields: "a,,b" gives the three cells "a", "" and "b".
            if (line.IndexOf('\"') < 0)
            {
                return line.Split(Seperator);
            }

            // Quote-aware path. Trace of "x,y",,z: the opening quote starts a quoted cell, x , y
            // are collected, and the closing quote emits "x,y". The next two commas find an empty
            // element and emit nothing, and z is emitted at the end. The result is ["x,y", "z"].
            // Unquoted empty fields are not emitted on this path, while a quoted empty field "" is
            // emitted as an empty cell.
            List<string> result = new List<string>();

            string element = "";
            bool inQuote = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (!inQuote)
                {
                    if (c == QuoteChar)
                    {
                        inQuote = true;
                    }
                    else if (c == SepChar)
                    {
                        if (!string.IsNullOrEmpty(element))
                        {
                            result.Add(element);
                            element = "";
                        }
                    }
                    else
                    {
                        element += c.ToString();
                    }
                }
                else
                {
                    // A closing quote ends the cell at once; any characters before the next comma
                    // start a new cell.
                    if (c == QuoteChar)
                    {
                        inQuote = false;
                        result.Add(element);
                        element = "";
                    }
                    else
                    {
                        element += c.ToString();
                    }
                }
            }
            // Flushes the last unquoted cell; a trailing comma adds nothing more.
            if (!string.IsNullOrEmpty(element))
            {
                result.Add(element);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Cell i goes to column i. Values left empty after VerifyValue are skipped, so those
        /// columns stay unset. If setting a cell throws, the rest of the line is skipped silently
        /// and the partly filled row is kept.
        /// </summary>
        private static void AssignOneRow(DataRowEdit dataRow, string[] split)
        {
            if (split == null)
            {
                return;
            }
            try
            {
                string val;
                for (int i = 0; i < split.Length; i++)
                {
                    val = split[i];
                    VerifyValue(ref val);

                    if (!string.IsNullOrEmpty(val))
                    {
                        dataRow.SetAtIndex(i, val);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes every double quote anywhere in the value, not only the enclosing ones, and trims
        /// only trailing whitespace; leading spaces stay. A null value stays null.
        /// </summary>
        private static void VerifyValue(ref string val)
        {
            if (val == null)
            {
                return;
            }
            val = val.Replace("\"", "");
            val = val.TrimEnd();
        }

        private static string RemovePartsAfterBracket(string val)
        {
            //这里避免是chinese括号和ascii括号
            int index = val.IndexOf('（');
            // The test is index > 0, not >= 0, so a name that starts with a bracket is left whole
            // and never becomes empty.
            if (index > 0)
            {
                val = val.Substring(0, index);
            }

            index = val.IndexOf('(');
            if (index > 0)
            {
                val = val.Substring(0, index);
            }
            return val;
        }


        /// <summary>
        /// Writes a header line of field names, then one line per row with exactly as many values
        /// as there are fields, each passed through ToSafeString. Lines end with AppendLine's
        /// Environment.NewLine. The returned MemoryStream starts at position 0.
        /// </summary>
        public static Stream TableToStream(MemoryDataTable srcTable)
        {
            StringBuilder builder = new StringBuilder();

            // write fields
            var fieldNames = FieldSchema.ToFieldNames(srcTable.FieldSchemas);

            builder.AppendLine(ToCsvLine(fieldNames));

            //  rows
            int fieldCount = fieldNames.Count;
            foreach (DataRowEdit row in srcTable.Rows)
            {
                List<string> vals = new List<string>();
                for (int i = 0; i < fieldCount; i++)
                {
                    vals.Add(row.GetAtIndex(i).ToSafeString());
                }

                builder.AppendLine(ToCsvLine(vals));
            }

            // UnicodeString2GbBytes is the counterpart of the Gb2Unicode step in BytesToTable, so
            // the output can be read back through that method.
            byte[] bytes = EncodingHelper.UnicodeString2GbBytes(builder.ToString());
            return new MemoryStream(bytes);
        }

        /// <summary>
        /// Example: ["a", "b,c", ""] gives a,"b,c", followed by nothing, since only the final
        /// separator is removed. An empty list gives an empty string.
        /// </summary>
        private static string ToCsvLine(List<string> vals)
        {
            //Table to CSV
            StringBuilder builder = new StringBuilder();

            foreach (var val in vals)
            {
                builder.Append(ToValidCsvPart(val) + ",");
            }

            string csv = builder.ToString();

            //remove last ","
            if (csv.Length > 0)
            {
                csv = csv.Substring(0, csv.Length - 1);
            }

            return csv;
        }

        private static string ToValidCsvPart(string val)
        {
            // Only values that contain a comma are quoted, so the reader's quote-aware path keeps
            // such a value as one cell.
            if (val.IndexOf(SepChar) >= 0)
            {
                return "\"" + val + "\"";
            }
            return val;
        }
    }
}
