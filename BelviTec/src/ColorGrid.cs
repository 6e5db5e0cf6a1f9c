/*
 * Reduces an image to a small color grid so that images can be compared by color. The constructor
 * copies the image, rescales it to 16x16, reads its pixels into Values and sets SuffixIndex from
 * the file extension. IsEqualTo compares two grids cell by cell within a tolerance. FromFile loads
 * grids from paths, returning null for a file that cannot be read, and the list version skips such
 * files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Texture;
using FreeImageAPI;

namespace BelviTec
{
	class ColorGrid
	{
		public readonly string Name;
		public readonly int SuffixIndex;
		public const int Size = 16;
		/// <summary>
		/// Holds Size+1 by Size+1 cells; the extra last row and column repeat the edge pixels, and
		/// IsEqualTo reads only the first Size of each.
		/// </summary>
		public readonly Color[,] Values;
		public readonly int Width;
		public readonly int Height;

		public ColorGrid(FreeImageBitmap image, string name = "")
		{
			Name = name;
			Width = image.Width;
			Height = image.Height;

			Values = new Color[Size + 1, Size + 1];
			InitGrid(image);
			if (!String.IsNullOrEmpty(Name))
			{
				// 只有文件列表生成的才会出现非空字符串
				string ext = Path.GetExtension(Name).ToLower();
				// The extension is compared in lowercase: jpg maps to 0, png to 1, bmp to 3 and
				// any other extension to 2.
				if (ext == ".jpg") SuffixIndex = 0;
				else if (ext == ".png") SuffixIndex = 1;
				else if (ext == ".bmp") SuffixIndex = 3;
				else SuffixIndex = 2;
			}
		}

		private BitmapData _srcBmpData;
		private FreeImageBitmap _srcImageForJudge;
		private Bitmap _srcBmp;

		private void InitGrid(FreeImageBitmap image)
		{
			_srcImageForJudge = new FreeImageBitmap(image);
			if (_srcImageForJudge.Width != Size || _srcImageForJudge.Height != Size)
			{
				_srcImageForJudge.Rescale(Size, Size, FREE_IMAGE_FILTER.FILTER_BICUBIC);
			}
			_srcImageForJudge.ConvertType(FREE_IMAGE_TYPE.FIT_BITMAP, true);
			_srcBmp = _srcImageForJudge.ToBitmap();
			// The lock requests 24-bit RGB, so GetPixel can step three bytes per pixel whatever
			// format the copy had.
			_srcBmpData = _srcBmp.LockBits(new Rectangle(0, 0, Size, Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			for (int y = 0; y <= Size; y++)
			{
				for (int x = 0; x <= Size; x++)
				{
					// Clamping x and y to Size-1 fills the extra row and column with copies of the
					// edge pixels; for example, Values[16,3] equals the pixel at (15,3).
					Values[x, y] = GetPixel(Math.Min(x, Size - 1), Math.Min(y, Size - 1));
				}
			}
			_srcImageForJudge.Dispose();
			_srcBmp.Dispose();
		}

		unsafe public Color GetPixel(int x, int y)
		{
			// Rows of the locked data are Stride bytes apart, and each pixel is stored as blue,
			// green, red, which is why the bytes are passed in reverse.
			byte* pSrc = (byte*)_srcBmpData.Scan0 + _srcBmpData.Stride * y + x * 3;
			return Color.FromArgb(pSrc[2], pSrc[1], pSrc[0]);
		}

		/// <summary>
		/// Returns false at the first cell outside the tolerance; both grids are 16x16 whatever the
		/// source image size.
		/// </summary>
		public bool IsEqualTo(ColorGrid otherGrid, int tolerance)
		{
			for (int j = 0; j < Size; j++)
			{
				for (int i = 0; i < Size; i++)
				{
					if (!ColorCompare.IsNearEqual(this.Values[i, j], otherGrid.Values[i, j], tolerance))
					{
						return false;
					}
				}
			}
			return true;
		}

		public static ColorGrid FromFile(string imageFile)
		{
			FreeImageBitmap image = null;
			try
			{
				image = TextureHelper.OpenImage(imageFile);
				if (image != null)
				{
					var cg = new ColorGrid(image, Path.GetFileName(imageFile));
					image.Dispose();
					return cg;
				}
			}
			catch
			{
				// 这里的异常吃掉，因为此类是一个问题文件不影响其他文件解析的
			}
			return null;

		}

		public static List<ColorGrid> FromFile(List<String> imageFiles, ILongTaskListener listener = null)
		{
			List<ColorGrid> items = new List<ColorGrid>();
			int total = imageFiles.Count;
			for (int id = 0; id < total; id++)
			{
				var cg = FromFile(imageFiles[id]);
				if (cg != null) items.Add(cg);
				if (listener != null)
				{
					// Progress is reported after every path, including paths that failed to load,
					// so the reported count always reaches total.
					listener.OnProgress(null, new LongTaskEventArgs("读取文件", total, id + 1, ""));
				}
			}
			return items;
		}
	}
}
