/*
 * Reads a dBase attribute file into a MemoryDataTable in one pass. The 32-byte header gives the
 * record count, header length and record length. The field descriptors that follow build the table
 * schema together with two index-parallel lists of raw type codes and widths. Each record is then
 * cut into fixed-width slices in descriptor order. ToDbType picks each column's schema type, and
 * ToValue converts each slice's text into a value of that same type, so a column's declared type
 * and its stored values stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Ralrarix.Database;

namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// dBase(.dbf)属性文件读取，每条记录一行，与shp中的图形记录顺序对应
    /// </summary>
    public static class DbfHelper
    {
        /// <summary>
        /// 读取dbf文件到内存表
        /// </summary>
        /// <param name="dbfFile">dbf文件名</param>
        /// <returns>属性表</returns>
        public static MemoryDataTable Read(string dbfFile)
        {
            using (BinaryReader reader = new BinaryReader(File.Open(dbfFile, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                // 文件头：32字节
                byte[] header = reader.ReadBytes(32);
                int recordCount = BitConverter.ToInt32(header, 4);
                // headerLength is kept so the record loop can seek straight to the first record,
                // past the descriptor terminator and anything that follows it.
                int headerLength = BitConverter.ToInt16(header, 8);
                int recordLength = BitConverter.ToInt16(header, 10);
                // 0x4D为GB2312，其余按系统默认编码
                Encoding encoding = (header[29] == 0x4D) ? Encoding.GetEncoding(936) : Encoding.Default;

                // 字段描述：每个32字节，以0x0D结束
                List<FieldSchema> fieldSchemas = new List<FieldSchema>();
                // fieldTypes and fieldLengths run parallel to fieldSchemas by index; the record
                // loop depends on all three having the same count and order.
                List<char> fieldTypes = new List<char>();
                List<int> fieldLengths = new List<int>();
                while (true)
                {
                    byte[] desc = reader.ReadBytes(32);
                    // A short read means the stream ended before the 0x0D terminator; the loop
                    // then stops with the fields read so far instead of throwing.
                    if (desc.Length < 32 || desc[0] == 0x0D)
                        break;

                    // The name occupies bytes 0 to 10, padded with zero bytes; when no zero byte
                    // appears in that range, all 11 bytes are taken.
                    int nameEnd = Array.IndexOf(desc, (byte)0, 0, 11);
                    string name = encoding.GetString(desc, 0, nameEnd < 0 ? 11 : nameEnd).Trim();
                    char type = (char)desc[11];
                    // Width and decimal count are single unsigned bytes, so a field here is at
                    // most 255 bytes wide.
                    int length = desc[16];
                    int decimalCount = desc[17];

                    fieldSchemas.Add(FieldSchema.CreateFromDbType(name, ToDbType(type, length, decimalCount), length));
                    fieldTypes.Add(type);
                    fieldLengths.Add(length);
                }

                MemoryDataTable table = new MemoryDataTable(fieldSchemas, null);

                // 记录：删除标志1字节 + 各字段定长文本
                reader.BaseStream.Seek(headerLength, SeekOrigin.Begin);
                for (int i = 0; i < recordCount; i++)
                {
                    byte[] record = reader.ReadBytes(recordLength);
                    // A truncated last record ends the loop, so the table can hold fewer rows than
                    // recordCount.
                    if (record.Length < recordLength)
                        break;

                    DataRowEdit row = table.NewRow();
                    // Byte 0 of every record is the deletion flag, so field data starts at offset
                    // 1.
                    int pos = 1;
                    for (int j = 0; j < fieldSchemas.Count; j++)
                    {
                        // Only an uppercase 'I' code is read as a binary integer; every other code
                        // is decoded as text.
                        if (fieldTypes[j] == 'I')
                        {
                            // FoxPro整数：4字节二进制
                            row.SetAtIndex(j, BitConverter.ToInt32(record, pos));
                        }
                        else
                        {
                            // Padding spaces and zero bytes are stripped from both ends, so an
                            // all-blank field becomes "" and then null for non-string types.
                            string text = encoding.GetString(record, pos, fieldLengths[j]).Trim(' ', '\0');
                            row.SetAtIndex(j, ToValue(fieldTypes[j], fieldSchemas[j].DbType, text));
                        }
                        // Advancing by the declared width keeps every later field aligned,
                        // whatever this field's type.
                        pos += fieldLengths[j];
                    }
                    table.Rows.Add(row);
                }

                return table;
            }
        }

        /// <summary>
        /// Chooses the schema type for a descriptor. 'N' with decimals is float; without decimals
        /// it is int below width 10 and bigint from 10 up. For example N(9,0) gives int, N(12,0)
        /// gives bigint and N(8,2) gives float. Unknown codes, 'C' included, become varchar of the
        /// field width.
        /// </summary>
        private static string ToDbType(char type, int length, int decimalCount)
        {
            switch (char.ToUpper(type))
            {
                case 'N':
                    if (decimalCount > 0)
                        return "float";
                    return length < 10 ? "int" : "bigint";
                case 'F':
                    return "float";
                case 'I':
                    return "int";
                case 'L':
                    return "bit";
                case 'D':
                    return "date";
                default:
                    return "varchar(" + length + ")";
            }
        }

        /// <summary>
        /// 'L' and 'D' are converted here; every other code goes through ParseValueByDbType with
        /// the type ToDbType chose. A date text of exactly 8 characters is split 4/2/2 into year,
        /// month and day, and any other length gives null. Non-digit parts make int.Parse throw,
        /// and out-of-range parts make the DateTime constructor throw.
        /// </summary>
        private static object ToValue(char type, string dbType, string text)
        {
            switch (char.ToUpper(type))
            {
                case 'L':
                    // T/Y为真，F/N为假，?为空
                    if (text == "" || text == "?")
                        return null;
                    // Any first character other than T, t, Y or y gives false.
                    return "TtYy".IndexOf(text[0]) >= 0;
                case 'D':
                    // yyyyMMdd
                    if (text.Length != 8)
                        return null;
                    return new DateTime(int.Parse(text.Substring(0, 4)), int.Parse(text.Substring(4, 2)), int.Parse(text.Substring(6, 2)));
                default:
                    return DbTypeConvert.ParseValueByDbType(dbType, text);
            }
        }
    }
}
