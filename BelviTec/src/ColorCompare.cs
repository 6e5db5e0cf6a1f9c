/*
 * Compares RGB channels against a shared default tolerance of 16; alpha is ignored.
 */
using System;
using System.Drawing;
using FreeImageAPI;

namespace BelviTec
{
	class ColorCompare
	{
		public const int Tolerance = 16;
		public static bool IsNearEqual(Color color1, Color color2, int tolerance = Tolerance)
		{
			return (Math.Abs(color1.R - color2.R) <= tolerance &&
				Math.Abs(color1.G - color2.G) <= tolerance &&
				Math.Abs(color1.B - color2.B) <= tolerance);
		}

		/// <summary>
		/// True only when every channel of color1 exceeds the same channel of color2 by more than
		/// the tolerance.
		/// </summary>
		public static bool IsGreater(Color color1, Color color2, int tolerance = Tolerance)
		{
			return color1.R - color2.R > tolerance &&
				color1.G - color2.G > tolerance &&
				color1.B - color2.B > tolerance;
		}

		public static bool IsTotalGreater(Color color1, Color color2, int tolerance = Tolerance)
		{
			// Compares channel sums against three times the tolerance; for example, sums of 300
			// and 250 differ by 50, which is above 48, so the result is true.
			return (color1.R + color1.G + color1.B) - (color2.R + color2.G + color2.B) > (tolerance * 3);
		}
	}

	
}
