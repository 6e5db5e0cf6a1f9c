/*
 * Packs small images row by row onto a grid of square cells in one square 32-bit bitmap, and
 * records where each one landed as a TextureBlockInfo in 0-to-1 units. Before pasting, each image
 * is rescaled in place to one cell high and a whole number of cells wide. Dispose releases the
 * block's bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using FreeImageAPI;

namespace BelviTec
{
	class TextureBlockInfo
	{
		internal readonly int TextureNo;
		public readonly int BlockNo;
		/// <summary>
		/// Origin and size of the image inside its block, as fractions of the block side.
		/// </summary>
		public readonly float XOrg, YOrg, XScale, YScale;
		public readonly bool IsVert;

		public TextureBlockInfo(int textureNo, int blockNo, float xOrg, float yOrg, float xScale, float yScale, bool isVert)
		{
			TextureNo = textureNo;
			BlockNo = blockNo;
			XOrg = xOrg;
			YOrg = yOrg;
			XScale = xScale;
			YScale = yScale;
			IsVert = isVert;
		}
	}
	
	class TextureBlock
	{
		public readonly int BlockNo;
		FreeImageBitmap _resultBmp;

		private readonly int _size;
		private readonly int _subSize;
		int _subCount;
		float _subScale;
		int _xIndex = 0;
		int _yIndex = 0;
		int _count;
		
		public TextureBlock(int blockNo, int size, int subSize)
		{
			BlockNo = blockNo;
			_size = size;
			_subSize = subSize;
			// For example, size 512 with subSize 32 gives 16 cells per row, each 0.0625 of the
			// side.
			_subCount = _size / _subSize;
			_subScale = 1f / _subCount;
			_count = 0;

			_resultBmp = new FreeImageBitmap(size, size, PixelFormat.Format32bppArgb);
		}
		
		public int Count
		{
			get { return _count; }
		}

		public FreeImageBitmap ResultBitmap
		{
			get { return _resultBmp; }
		}
		
		public void Dispose()
		{
			if (_resultBmp != null)
			{
				_resultBmp.Dispose();
				_resultBmp = null;
			}
		}

		public static void DisposeBlocks(List<TextureBlock> blocks)
		{
			foreach (TextureBlock block in blocks)
			{
				block.Dispose();
			}
			blocks.Clear();
		}
		
		public static int CalcWidthStride(int pixelWidth, int maxStride, int subBlockSize)
		{
			// Width in cells, clamped to between 1 and maxStride: 100 pixels with 32-pixel cells
			// gives 3, and 20 pixels gives 1.
			return Math.Min(maxStride, Math.Max(1, pixelWidth / subBlockSize));
		}

		public int CurrentRow
		{
			get { return _yIndex; }
		}

		public int LeftWidthStride
		{
			// Cells still free in the current row.
			get { return _subCount - _xIndex; }
		}
		
		public void NewRow()
		{
			_yIndex++;
			_xIndex = 0;
		}

		/// <summary>
		/// Pastes without checking that the stride fits the row or that rows remain, so those
		/// checks must happen before the call. With 32-pixel cells in a 512 block, a 100 by 40
		/// image becomes 96 by 32, and its X size is 3 * 0.0625 = 0.1875.
		/// </summary>
		public TextureBlockInfo PackOne(int textureNo, FreeImageBitmap image, bool isVert)
		{
			int pixelWidthStride = AdjustBitmapToIntBlockSize(image);
				
			_resultBmp.Paste(image, _xIndex * _subSize, _yIndex * _subSize, 255);
			var blockInfo = new TextureBlockInfo(textureNo, BlockNo,
				_xIndex * _subScale, _yIndex * _subScale, pixelWidthStride * _subScale, _subScale, isVert);
			_xIndex += pixelWidthStride;
			// Filling a row exactly moves on to the next row.
			if (_xIndex >= _subCount)
			{
				_xIndex = 0;
				_yIndex++;
			}
			_count++;
			return blockInfo;
		}

		int AdjustBitmapToIntBlockSize(FreeImageBitmap image)
		{
			int widthStride = CalcWidthStride(image.Width, _subCount, _subSize);
			int destBmpWidth = widthStride * _subSize;
			int destBmpHeight = _subSize;
            if (image.Width != destBmpWidth || image.Height != destBmpHeight)
				image.Rescale(destBmpWidth, destBmpHeight, FREE_IMAGE_FILTER.FILTER_BILINEAR);
			return widthStride;
		}

	}
}
