/*
 * Judges whether a texture looks like a window pattern and, if so, returns its colour and a light
 * type. GetWindowColor samples the image into a ColorGrid whose Values are read at indices 0 to 15
 * in both dimensions. The outer ring must be dominated by one colour that also covers at least
 * three edges. The centre cells 4 to 12 are then searched for the most frequent blue-dominant
 * colour that is not near the border colour. NonBorderGrid, CalcColorMetric, CheckErrorMatric and
 * CheckDarkColor test the same centre cells against a border colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FreeImageAPI;

namespace BelviTec
{
    /// <summary>
    /// Collects the centre 9×9 cells, indices 4 to 12 in both directions, that are not near the
    /// border colour, one list per row; rows with no such cells are left out. Total counts the kept
    /// cells, at most 81.
    /// </summary>
    class NonBorderGrid
    {
        public readonly List<List<Color>> Grid;
        public readonly int Total;
        public NonBorderGrid(Color[,] values, Color borderColor, int tolerance)
        {
            int startX = 4;
            int endX = 16 - 4;
            var grid = new List<List<Color>>();
            int total = 0;
            for (int y = startX; y <= endX; y++)
            {
                var rowList = new List<Color>();
                for (int x = startX; x <= endX; x++)
                {
                    Color color = values[x, y];
                    if (!ColorCompare.IsNearEqual(borderColor, color, tolerance))
                    {
                        rowList.Add(color);
                        total++;
                    }
                }
                if (rowList.Count > 0)
                {
                    grid.Add(rowList);
                }
            }
            Total = total;
            Grid = grid;
        }
    }

    //探测风格类型
    internal class WindowDetect
    {
        const int BorderTolerance = 32;
        /// <summary>
        /// 获得默认风格颜色，没有可用风格则返回null
        /// </summary>
        public Ralrarix.Kernel.ColorF GetWindowColor(FreeImageBitmap image, out WinLightType type)
        {
            // Any failed check or exception gives null with the type left Null. The type compares
            // how far blue exceeds the larger of red and green. Candidate (40,60,120) gives 60
            // against border (200,200,210) at 10, so Blue; candidate (20,30,50) at 20 against
            // border (10,10,80) at 70 gives Dark.
            type = WinLightType.Null;
            ColorGrid colorGrid = null;
            try
            {
                if (image == null || image.Width <= 16 || image.Height <= 16)
                {
                    return null;
                }
                if (!CheckSize(image))
                {
                    return null;
                }
                colorGrid = new ColorGrid(image, "");
                var values = colorGrid.Values;
                Color borderColor;
                if (!IsBorderSameColor(colorGrid.Values, out borderColor))
                {
                    return null;
                }

                var possibleWindowColorUnit = GetPossibleWindowColor(values, borderColor);
                if (possibleWindowColorUnit == null)
                {
                    return null;
                }
                var possibleColor = possibleWindowColorUnit.AverageColor;
                int pDeltaB = possibleColor.B - Math.Max(possibleColor.R, possibleColor.G);
                int bDeltaB = borderColor.B - Math.Max(borderColor.R, borderColor.G);
                if (pDeltaB < bDeltaB)
                {
                    type = WinLightType.Dark;
                }
                else
                {
                    type = WinLightType.Blue;
                }
                return Ralrarix.Kernel.ColorF.FromColor(possibleWindowColorUnit.AverageColor);

            }
            catch (System.Exception)
            {
                return null;
            }
        }

        //探测长宽比，如果太离谱，说明不可能是风格
        bool CheckSize(FreeImageBitmap image)
        {
            // Rejects an aspect ratio beyond 2:1: 300×100 fails and 200×100 passes.
            var width = image.Width;
            var height = image.Height;
            var big = Math.Max(width, height);
            var small = Math.Min(width, height);
            if (big > small * 2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 方格外面是否有固定颜色
        /// </summary>
        /// <param name="values"></param>
        /// <param name="borderColor">返回外围区域颜色值</param>
        /// <returns></returns>
        bool IsBorderSameColor(Color[,] values, out Color borderColor)
        {
            // Samples the four outer lines, 64 additions with each corner counted twice, and takes
            // the first unit after SortByCount as the border colour. That colour must hold more
            // than half of the total count and also pass CheckFullBorderColor.
            var mapping = new ColorMapping();
            const int borderSize = 16;
            for (var i = 0; i < borderSize; i++)
            {
                mapping.Add(values[0, i],borderSize);
                mapping.Add(values[borderSize - 1, i],borderSize);
                mapping.Add(values[i, 0],borderSize);
                mapping.Add(values[i, borderSize - 1],borderSize);
            }
            var units = ColorUnit.SortByCount(mapping.Units);
            float total = ColorUnit.TotalCount(units);
            borderColor = units[0].Color;
            return (units[0].Count / total) > 0.5 && CheckFullBorderColor(values, borderColor);
        }

        //3/4以上边界是 BorderColor
        private bool CheckFullBorderColor(System.Drawing.Color[,] values, System.Drawing.Color borderColor)
        {
            // Edges matching the border colour in 16, 13, 12 and 9 cells give three passes and
            // true.
            int left = 0;
            int top = 0;
            int right = 0;
            int bottom = 0;
            for (var i = 0; i < 16; i++)
            {
                if (ColorCompare.IsNearEqual(values[0, i], borderColor, BorderTolerance))
                {
                    top++;
                }
                if (ColorCompare.IsNearEqual(values[15, i], borderColor, BorderTolerance))
                {
                    bottom++;
                }
                if (ColorCompare.IsNearEqual(values[i, 0], borderColor, BorderTolerance))
                {
                    left++;
                }
                if (ColorCompare.IsNearEqual(values[i, 15], borderColor, BorderTolerance))
                {
                    right++;
                }
            }

            int totalPri = 0;
            const int priAverge = 12; // 16*0.75  3/4
            if (top >= priAverge)
                totalPri++;
            if (left >= priAverge)
                totalPri++;
            if (bottom >= priAverge)
                totalPri++;
            if (right >= priAverge)
                totalPri++;
            return totalPri >= 3; //  4边中有3边是被认为可以
        }

        /// <summary>
        /// 四边有足够的block表示认为可以，选择一个在 边缘颜色之外最大的颜色
        /// </summary>
        private ColorUnit GetPossibleWindowColor(System.Drawing.Color[,] values, System.Drawing.Color borderColor)
        {
            // Samples the 81 centre cells, drops colours near the border colour, keeps only those
            // whose blue is strictly above both red and green, and returns the first unit after
            // SortByCount. (90,100,140) survives and (120,120,120) does not; the method returns
            // null when either filter leaves nothing.
            const int startX = 4;
            const int endX = 16 - 4;
            var mapping = new ColorMapping();
            for (int y = startX; y <= endX; y++)
            {
                for (int x = startX; x <= endX; x++)
                {
                    mapping.Add(values[y, x],16);
                }
            }
            var units = ColorUnit.Filter(mapping.Units, new DelegateColorCondition((color) => { return !ColorCompare.IsNearEqual(borderColor, color, BorderTolerance); }));
            var totalCount = ColorUnit.TotalCount(units);
            if (units.Count <= 0)
            {
                return null;
            }
            units = ColorUnit.Filter(units, new DelegateColorCondition((color) => { return color.R < color.B && color.G < color.B; }));
            if (units.Count <= 0)
            {
                return null;
            }
            units = ColorUnit.SortByCount(units);
            return units[0];
        }

        /// <summary>
        /// Squared RGB distance: (10,20,30) against (13,24,30) gives 9 + 16 + 0 = 25.
        /// </summary>
        int CalcColorMetric(System.Drawing.Color c1, System.Drawing.Color c2)
        {
            int dr = c1.R - c2.R;
            int dg = c1.G - c2.G;
            int db = c1.B - c2.B;
            return dr * dr + dg * dg + db * db;
        }

        /// <summary>
        /// Sums the squared distance between neighbouring kept cells in each NonBorderGrid row and
        /// divides by the kept count in integer arithmetic; it passes when the result is below 256.
        /// Cells removed as border-like make their neighbours count as adjacent, and with no kept
        /// cells the sum stays 0 and the check passes.
        /// </summary>
        private bool CheckErrorMatric(System.Drawing.Color[,] values, System.Drawing.Color borderColor)
        {
            var nbg = new NonBorderGrid(values, borderColor, BorderTolerance);
            var grid = nbg.Grid;
            int matric = 0;
            for (int y = 0; y < grid.Count; y++)
            {
                var list = grid[y];
                for (int x = 0; x < list.Count - 1; x++)
                {
                    matric += CalcColorMetric(list[x], list[x + 1]);
                }
            }
            if (nbg.Total > 0)
            {
                matric /= nbg.Total;
            }
            const int factor = 16 * 16;  //16*16 per color components
            const int matricMax = factor;
            return matric < matricMax;
        }

        //风格图形里的点大部分要比边界颜色要暗
        bool CheckDarkColor(Color[,] values, Color borderColor)
        {
            // Counts centre cells for which ColorCompare.IsTotalGreater holds with the border
            // colour first, and passes when they are more than half. If every centre cell matches
            // the border, 0 divided by 0f is NaN and the check fails.
            var nbg = new NonBorderGrid(values, borderColor,16); //全对比
            var grid = nbg.Grid;
            int reverseCount = 0;
            for (var i = 0; i < grid.Count; i++)
            {
                var list = grid[i];
                for (var j = 0; j < list.Count; j++)
                {
                    var color = list[j];
                    if (ColorCompare.IsTotalGreater(borderColor, color, 16))
                    {
                        reverseCount++;
                    }
                }
            }
            return (reverseCount / (float)nbg.Total) > 0.5f;
        }
    }
}
