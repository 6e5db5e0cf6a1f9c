/*
 * Serializes a list of Point3 into compact text and parses it back, trading precision for short
 * integer fields. ToString writes the point count, then a per-axis step equal to the bounding-box
 * extent divided by unitCount, then the first point in full. After that comes each later point's
 * offset from the first point, quantized to whole steps and delta-encoded against the previous
 * point. The text is "v000" followed directly by comma-terminated fields, and FromString reads
 * that layout back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 点数组压缩类
    /// </summary>
    public class PointArrayCompress
    {
        private const string VERSION = "v000";      // 版本号
        private const char SEPCHAR = ',';           // 分隔符

        /// <summary>
        /// 点数组 -> 压缩字符串
        /// </summary>
        public static string ToString(List<Point3> points, double unitCount = 10000)
        {
            // An empty list gives "".
            string str = "";
            if (points.Count <= 0)
            {
                return str;
            }

            // 每个点的X/Y/Z各放一个整数
            int count = points.Count;
            int[] xarr = new int[count];
            int[] yarr = new int[count];
            int[] zarr = new int[count];

            // Point 0 is the base with offset zero, so after the backward delta pass, point 1
            // keeps its absolute offset.
            xarr[0] = yarr[0] = zarr[0] = 0;

            // 压缩时，第一个点作为基础数据，每个点算出自己和第一个点的差
            // 量化的计算比例是最大值减最小值除以单位量化点数目
            Box box = Box.CalcRange(points.ToArray());
            // The extents come from the bounding box, but offsets are measured from the first
            // point, so they can be negative.
            double deltax = box.Max.X - box.Min.X;
            double deltay = box.Max.Y - box.Min.Y;
            double deltaz = box.Max.Z - box.Min.Z;

            // 最大范围值除以量化值为1的粒度，也就是1的地方量化到多少个单位刻度
            double scalex = deltax / unitCount;
            // With unitCount 10000, an x extent of 5000 gives a step of 0.5 per unit.
            double scaley = deltay / unitCount;
            double scalez = deltaz / unitCount;

            // 返回字符创
            StringBuilder sb = new StringBuilder();

            // 版本号
            sb.Append(VERSION);

            // 点数量
            sb.Append(count.ToString() + SEPCHAR);

            // 写粒度
            sb.Append(scalex.ToString(CultureInfo.InvariantCulture) + SEPCHAR);
            sb.Append(scaley.ToString(CultureInfo.InvariantCulture) + SEPCHAR);
            sb.Append(scalez.ToString(CultureInfo.InvariantCulture) + SEPCHAR);

            // 反转比例
            double revertX = 1.0;
            double revertY = 1.0;
            double revertZ = 1.0;
            // A zero extent means every point shares that coordinate, so its offsets are zero
            // anyway; keeping 1 avoids dividing by zero.
            if (scalex != 0)
            {
                revertX = 1.0 / scalex;
            }
            if (scaley != 0)
            {
                revertY = 1.0 / scaley;
            }
            if (scalez != 0)
            {
                revertZ = 1.0 / scalez;
            }

            // 写第一个点
            double minx = points[0].X;
            // Despite the min names, these hold the first point's coordinates, not the box
            // minimum.
            double miny = points[0].Y;
            double minz = points[0].Z;
            // Doubles are written with the invariant culture and the default round-trip-unsafe
            // format, and FromString parses with the invariant culture too.
            sb.Append(minx.ToString(CultureInfo.InvariantCulture) + SEPCHAR);
            sb.Append(miny.ToString(CultureInfo.InvariantCulture) + SEPCHAR);
            sb.Append(minz.ToString(CultureInfo.InvariantCulture) + SEPCHAR);

            // 第2~N个点根据量化除以粒度，即乘以粒度倒数，取整
            for (int i = 1; i < points.Count; i++)
            {
                double dx = points[i].X - points[0].X;
                double dy = points[i].Y - points[0].Y;
                double dz = points[i].Z - points[0].Z;

                // The cast truncates toward zero: with a step of 0.5, dx 1250 gives 2500, dx
                // 1250.3 also gives 2500, and dx -1.3 gives -2.
                int axisx = (int)(dx * revertX);
                int axisy = (int)(dy * revertY);
                int axisz = (int)(dz * revertZ);

                xarr[i] = axisx;
                yarr[i] = axisy;
                zarr[i] = axisz;
            }

            // 增量压缩计算过程
            for (int i = points.Count - 1; i >= 1; i--)
            {
                xarr[i] = xarr[i] - xarr[i - 1];
                yarr[i] = yarr[i] - yarr[i - 1];
                zarr[i] = zarr[i] - zarr[i - 1];
            }

            // 写点数据
            for (int i = 1; i < points.Count; i++)
            {
                // Only points 1 to n-1 are written, three fields each, since point 0 is already
                // stored in full.
                sb.Append(xarr[i].ToString() + SEPCHAR);
                sb.Append(yarr[i].ToString() + SEPCHAR);
                sb.Append(zarr[i].ToString() + SEPCHAR);
            }
            str = sb.ToString();
            return str;
        }

        /// <summary>
        /// 压缩字符串 -> 点数组
        /// </summary>
        public static List<Point3> FromString(string str)
        {
            // 长度不够
            if (str == null || str == "" || str.Length < VERSION.Length)
            {
                // Input shorter than the version tag gives an empty list.
                return new List<Point3>();
            }

            // 去掉开头的版本号
            str = str.Substring(VERSION.Length, str.Length - VERSION.Length);

            List<Point3> points = new List<Point3>();
            try
            {
                // 按分隔符拆分
                string[] datas = str.Split(SEPCHAR);

                // 分析出X/Y/Z数组
                if (datas != null)
                {
                    // 读点数量
                    int count = int.Parse(datas[0]);

                    // 粒度值
                    double gridX = double.Parse(datas[1], CultureInfo.InvariantCulture);
                    double gridY = double.Parse(datas[2], CultureInfo.InvariantCulture);
                    double gridZ = double.Parse(datas[3], CultureInfo.InvariantCulture);

                    // 读第一个点
                    double resultx = double.Parse(datas[4], CultureInfo.InvariantCulture);
                    double resulty = double.Parse(datas[5], CultureInfo.InvariantCulture);
                    double resultz = double.Parse(datas[6], CultureInfo.InvariantCulture);
                    points.Add(new Point3(resultx, resulty, resultz));

                    int[] xarr = new int[count];
                    int[] yarr = new int[count];
                    int[] zarr = new int[count];

                    xarr[0] = yarr[0] = zarr[0] = 0;

                    // 读压缩数据
                    for (int i = 1; i < count; i++)
                    {
                        int index = 4 + i * 3;
                        xarr[i] = int.Parse(datas[index + 0]);
                        yarr[i] = int.Parse(datas[index + 1]);
                        zarr[i] = int.Parse(datas[index + 2]);
                    }
                    // 反压缩增加的点
                    for (int i = 1; i < count; i++)
                    {
                        // Running sums turn the stored differences back into offsets from the
                        // first point.
                        xarr[i] += xarr[i - 1];
                        yarr[i] += yarr[i - 1];
                        zarr[i] += zarr[i - 1];
                    }

                    for (int i = 1; i < count; i++)
                    {
                        // 增加一个点
                        double x = resultx + xarr[i] * gridX;
                        // Each coordinate is the first point plus offset × step: an offset of 2500
                        // with a step of 0.5 adds 1250.
                        double y = resulty + yarr[i] * gridY;
                        double z = resultz + zarr[i] * gridZ;
                        points.Add(new Point3(x, y, z));
                    }
                }
            }
            catch { }
            // A parse error is swallowed, and the points added before it are returned, which may
            // be just the first point or none.
            return points;
        }
    }
}
