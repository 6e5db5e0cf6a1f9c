/*
 * Groups colours into units of near-equal colour and supplies sorting, filtering and averaging
 * over those units. ColorMapping.Add compares each new colour with a unit's first Color within a
 * tolerance and either bumps that unit's Count and folds the colour into its running AverageColor,
 * or starts a new unit. The static ColorUnit helpers then work on such unit lists; the two sort
 * helpers reorder the passed list in place and return the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Ralrarix.ToolLib.Mat;
using FreeImageAPI;

namespace BelviTec
{
    class ColorUnit
    {
        /// <summary>
        /// Number of colours merged into this unit; starts at 1 for the colour that created it.
        /// </summary>
        public int Count;
        /// <summary>
        /// The first colour of the unit; matching in ColorMapping.Add is always done against this,
        /// never against the average.
        /// </summary>
        public Color Color;
        public Color AverageColor;

        public ColorUnit(Color color)
        {
            this.Color = color;
            this.AverageColor = color;
            this.Count = 1;
        }

        static public int TotalCount(List<ColorUnit> units)
        {
            int result = 0;
            foreach (ColorUnit u in units)
            {
                result += u.Count;
            }
            return result;
        }


        static public List<ColorUnit> SortByCount(List<ColorUnit> units)
        {
            units.Sort((ColorUnit a, ColorUnit b) =>
            {
                // Negated comparison gives descending order, so the most frequent unit comes
                // first.
                return -a.Count.CompareTo(b.Count);
            });
            return units;
        }

        static public List<ColorUnit> SortByDarkness(List<ColorUnit> units)
        {
            units.Sort((ColorUnit a, ColorUnit b) =>
            {
                // Darkness is the plain R+G+B sum, so the darkest unit comes first; alpha is
                // ignored.
                int v1 = a.Color.R + a.Color.G + a.Color.B;
                int v2 = b.Color.R + b.Color.G + b.Color.B;
                return v1.CompareTo(v2);
            });
            return units;
        }


        static public List<ColorUnit> Filter(List<ColorUnit> srcUnits, DelegateColorCondition includeCondition)
        {
            List<ColorUnit> result = new List<ColorUnit>();
            foreach (ColorUnit u in srcUnits)
            {
                if (includeCondition(u.Color))
                {
                    result.Add(u);
                }
            }
            return result;
        }

        static public ColorUnit CalcAverageColor(List<ColorUnit> srcUnits)
        {
            if (srcUnits.Count == 0)
                    return null;
            
            int sumR = 0, sumG = 0, sumB = 0;
            foreach (ColorUnit u in srcUnits)
            {
                // Averages AverageColor, not Color, and the result is a new unit whose
                // AverageColor starts as the averaged colour.
                Color tmpColor = u.AverageColor;
                sumR += tmpColor.R;
                sumG += tmpColor.G;
                sumB += tmpColor.B;
            }

            int count = srcUnits.Count;
            // Integer division truncates, e.g. red channels 10 and 11 average to 10.
            return new ColorUnit(Color.FromArgb(sumR / count, sumG / count, sumB / count));
        }



    }

    class ColorMapping
    {
        public List<ColorUnit> Units = new List<ColorUnit>();

        public void Add(Color color, int tolerance = 16)
        {
            // The first unit within tolerance takes the colour, even if a later unit would be
            // closer.
            foreach (ColorUnit u in Units)
            {
                if (ColorCompare.IsNearEqual(color, u.Color, tolerance))
                {
                    u.Count++;
                    // The first match into a fresh unit halves towards its first colour,
                    // which the constructor sets as AverageColor.
                    Color c0 = u.AverageColor;
                    // A running halving, not a true mean, so later colours weigh more: averages of
                    // 100 then adding 120 gives 110, then adding 140 gives 125, where the true
                    // mean is 120.
                    u.AverageColor = Color.FromArgb((c0.R + color.R) / 2, (c0.G + color.G) / 2, (c0.B + color.B) / 2);

                    return;
                }
            }
            Units.Add(new ColorUnit(color));
        }
    }


}
