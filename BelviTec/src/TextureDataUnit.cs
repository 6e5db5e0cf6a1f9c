/*
 * Holds one material's packed bitmap and optional average color, with helpers that list texture
 * numbers in order and release a list's bitmaps.
 */
using System.Collections.Generic;
using Ralrarix.Kernel;
using FreeImageAPI;

namespace BelviTec
{
	/// <summary>
	/// 对应于BimMaterial，聚集了实际需要放到图集的位图，以及对应的颜色信息(如果仅仅需要颜色，而不需要位图)
	/// </summary>
	class TextureDataUnit
	{
		public readonly int TexutreNo;
		public readonly FreeImageBitmap Image;
		public readonly ColorF ImageColor;
		public readonly bool IsPng;

		public TextureDataUnit(int textureNo, FreeImageBitmap image, ColorF imageColor, bool isPng)
		{
			TexutreNo = textureNo;
			Image = image;
			ImageColor = imageColor;
			IsPng = isPng;
		}

		public static List<int> ToNos(List<TextureDataUnit> units)
		{
			var nos = new List<int>();
			for (int i = 0; i < units.Count; i++)
			{
				nos.Add(units[i].TexutreNo);
			}
			return nos;
		}
		
		public static void DisposeUnits(List<TextureDataUnit> units)
		{
			foreach (var unit in units)
			{
				// Each Image must be non-null; the list is emptied afterwards so the disposed
				// units are not reached through it again.
				unit.Image.Dispose();
			}
			units.Clear();
		}
	}
}
