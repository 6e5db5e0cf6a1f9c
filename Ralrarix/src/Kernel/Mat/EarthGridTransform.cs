using System.Windows;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 全球经纬度格网：格网原点在 (-180, -90)，每单位 360 / 2^28 度；
    /// level 级的块 (x, z) 边长 2^level * 256 单位(第 0 级一块 256 单位)
    /// </summary>
    public static class EarthGridTransform
    {
        private const int BlockSize = 256;
        private const double DegreePerUnit = 360.0 / (1 << 28);

        /// <summary>
        /// 格网坐标转经纬度，返回 (经度, 纬度)
        /// </summary>
        public static Point GridToEarth(double gridX, double gridY)
        {
            return new Point(-180.0 + gridX * DegreePerUnit, -90.0 + gridY * DegreePerUnit);
        }

        /// <summary>
        /// 块的经纬度范围：Left/Right 为经度，Top/Bottom 为最小/最大纬度
        /// </summary>
        public static Rect LevelToEarthRect(int level, int xIndex, int zIndex)
        {
            double blockUnits = (double)(1L << level) * BlockSize;
            Point min = GridToEarth(xIndex * blockUnits, zIndex * blockUnits);
            double size = blockUnits * DegreePerUnit;
            return new Rect(min.X, min.Y, size, size);
        }
    }
}
