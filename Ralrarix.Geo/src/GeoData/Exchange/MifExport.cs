/*
 * Writes a geometry list and its attribute rows out through the inherited MifWriter members. Both
 * public Export overloads build the attribute lines from the field schemas and source rows first,
 * then hand everything to the private Export. The private Export runs a fixed sequence: open the
 * streams, write the table schema, write the coordinates, write the attribute table, then close
 * the streams. WriteCoords chooses the writer call for each geometry from its GeoType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralrarix.Database;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// MIF/MID导出类。
    /// </summary>
    public class MifExport : MifWriter
    {
        /// <summary>
        /// 导出函数
        /// </summary>
        /// <param name="mifFile">输出文件名</param>
        /// <param name="geoSet">几何集合。</param>
        /// <param name="fieldSchemas">字段模式集合。</param>
        /// <param name="srcRows">行数据集合。</param>
        /// <param name="listener">任务监视器。</param>
        /// <returns>成功标志。</returns>
        public bool Export(String mifFile, List<Geometry> geoSet, List<FieldSchema> fieldSchemas, List<IDbRowRead> srcRows, ILongTaskListener listener)
        {
            System.IO.StreamWriter mifOut, midOut;
            OpenStreams(mifFile, out mifOut, out midOut);
            // Attribute lines are built before writing starts.
            List<string> attrLines = PrepareAttrLines(fieldSchemas, srcRows);

            // This private overload takes fieldSchemas before geoSet, which is the reverse of the
            // public writer overload, so keep the argument order straight when calling it.
            return Export(mifOut, midOut, fieldSchemas, geoSet, attrLines, listener);
        }

        /// <summary>
        /// 输出到Writer中。
        /// </summary>
        public bool Export(StreamWriter mifOut, StreamWriter midOut, List<Geometry> geoSet, List<FieldSchema> fieldSchemas, List<IDbRowRead> srcRows, ILongTaskListener listener)
        {
            List<string> attrLines = PrepareAttrLines(fieldSchemas, srcRows);

            return Export(mifOut, midOut, fieldSchemas, geoSet, attrLines, listener);
        }


        /// <summary>
        /// Returns true whenever it runs to the end; any failure in the writing steps reaches the
        /// caller as an exception, not as false.
        /// </summary>
        private bool Export(StreamWriter mifOut, StreamWriter midOut, List<FieldSchema> fieldSchemas, List<Geometry> geoSet, List<string> attrLines, ILongTaskListener listener)
        {
            // The order is schema header, then coordinates, then attribute rows, then closing.
            OpenStreams(mifOut, midOut);

            // The calls are sequential writes, so the schema header must go before the coordinates
            // and the attribute rows, and CloseStreams must come last.
            WriterTableSchema(fieldSchemas);
            
            WriteCoords(geoSet);
            
            WriteAttrTable(attrLines, listener);

            CloseStreams();

            return true;
        }

        // 输出坐标值
        private void WriteCoords(List<Geometry> geoSet)
        {
            // 获取空间对象个数
            int nCount = geoSet.Count;
            // Null entries are skipped with nothing written in their place, so the coordinate
            // section can hold fewer objects than geoSet has entries.
            try
            {
                // 循环逐个形体输出
                for (int i = 0; i < nCount; i++)
                {
                    // 获取一个空间对象
                    Geometry geo = geoSet[i];
                    // 若非空，则开始写入
                    if (geo != null)
                    {
                        // 按不同类型分别确定写入方式
                        switch (geo.GeoType)
                        {
                            // 点
                            case GeoType.Point:
                                {
                                    // Only Position is used for a point; its Points list is not
                                    // read.
                                    WritePoint(geo.Position.X, geo.Position.Y);
                                    break;
                                }
                            // 线
                            case GeoType.Line:
                                {
                                    WritePLine(geo.Points);
                                    break;
                                }
                            // 面(多边形)
                            case GeoType.Polygon:
                                {
                                    WriteRegion(geo.Points);
                                    break;
                                }
                            // 其他情况
                            default:
                                {
                                    // Any other geometry type is written as a single point at its
                                    // Position, so each non-null entry still produces exactly one
                                    // object.
                                    WritePoint(geo.Position.X, geo.Position.Y);
                                    break;
                                }
                        }
                    }
                }
            }
            catch
            {
                // A bare throw rethrows the same exception with its original stack trace, so this
                // catch does not change what the caller sees.
                throw;
            }
        }
    }
}
