/*
 * Turns scene materials into texture output along two paths. Materials that have a texture file
 * and a diffuse color get an 8-pixel cell of that color in one shared 512 by 512 image. Each
 * texture listed for packing is shrunk, written out as WebP bytes and wrapped in a
 * TextureDataUnit, which is then sorted into a wrap, PNG or JPEG list. Both paths write back into
 * the BimMaterial objects they read: they set ColorBlockInfo, clear Diffuse, or mark the material
 * as PNG, JPEG or plain color. The constructor runs InitColorConsts, which the color path needs
 * first.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using FreeImageAPI;

namespace BelviTec
{
	class BimTextureProcess
	{
		BimScene _scene;
		/// <summary>
		/// Step used by ReduceColorPrecision: each channel is rounded down to a multiple of 16.
		/// </summary>
		const int min = 16;

		public BimTextureProcess(BimScene scene)
		{
			_scene = scene;
			InitColorConsts();
		}
		
		#region ColorTexture

		int _subBlockSize;
		int _subBlockCount;
		float _subScale;

		void InitColorConsts()
		{
			// With 8-pixel cells the 512-pixel image holds 64 cells per row and 4096 cells in all,
			// and one cell spans 1/64 of the texture in UV terms.
			_subBlockSize = 8;
			_subBlockCount = 512 / _subBlockSize;
			_subScale = 1.0f / _subBlockCount;
		}

		public FreeImageBitmap CreateColorTextureAndClearDiffuse()
		{
			var materials = _scene.EnumMaterials();
			var finalBmp = new FreeImageBitmap(512, 512, PixelFormat.Format24bppRgb);
			
			// Maps each distinct color name to its cell number, so materials with the same color
			// share one cell, and cells are numbered in the order colors are first seen.
			var colorCells = new Dictionary<string, int>();
			for (int i = 0; i < materials.Count; i++)
			{
				var mat = materials[i];
				if (string.IsNullOrEmpty(mat.TextureFile) || mat.Diffuse == null)
					continue;
				string key = BimMaterial.ToColorName(mat.Diffuse, 1);
				int cellNo;
				if (!colorCells.ContainsKey(key))
				{
					cellNo = colorCells.Count;
					colorCells.Add(key, cellNo);
					FillOneColorCell(finalBmp, cellNo, mat.Diffuse);
				}
				else
					cellNo = colorCells[key];
				int xOrg, yOrg;
				CellNoToXYOrg(cellNo, out xOrg, out yOrg);
				
				int xCell = xOrg / _subBlockSize;
				int yCell = yOrg / _subBlockSize;
				// The UV origin is the cell's column and row times 1/64. For cell 65 the pixel
				// origin is (8, 496), which gives column 1, row 62 and an origin of (1/64, 62/64).
				mat.ColorBlockInfo = new TextureBlockInfo(mat.No, 0, xCell * _subScale, yCell * _subScale, _subScale, _subScale, false);
				// Clearing Diffuse makes a later call skip this material through the null check
				// above.
				mat.Diffuse = null;
			}
			return finalBmp;
		}

		void CellNoToXYOrg(int cellNo, out int xOrg, out int yOrg)
		{
			// Cells fill left to right, and rows are counted up from the last pixel row: cell 0
			// starts at (0, 504) and cell 64 at (0, 496).
			xOrg = cellNo % _subBlockCount * _subBlockSize;
			yOrg = (_subBlockCount - 1 - (cellNo / _subBlockCount)) * _subBlockSize;
		}

		void FillOneColorCell(FreeImageBitmap bitmap, int cellNo, float[] rgbFloats)
		{
			int xOrg, yOrg;
			CellNoToXYOrg(cellNo, out xOrg, out yOrg);

			// Components are expected in 0 to 1; each is scaled to 0 to 255 and truncated, so 0.5
			// becomes 127.
			var color = Color.FromArgb(255, (int) (rgbFloats[0] * 255), (int) (rgbFloats[1] * 255),
				(int) (rgbFloats[2] * 255));
			for (int x = 0; x < _subBlockSize; x++)
			{
				for (int y = 0; y < _subBlockSize; y++)
				{
					bitmap.SetPixel(xOrg + x, yOrg + y, color);
				}
			}
		}

		#endregion

		public void ProcessPackages(string destTextureDir, ILongTaskListener listener,
			out List<TextureDataUnit> wrapUnits, out List<TextureDataUnit> jpgUnits, out List<TextureDataUnit> pngUnits)
		{
			wrapUnits = new List<TextureDataUnit>();
			jpgUnits = new List<TextureDataUnit>();
			pngUnits = new List<TextureDataUnit>();
			
			BimTextureManager manager = _scene.TextureManager;
			var toPackTextureNos = manager.EnumTextureNosToPack();
			var textureDatas = this.ProcessAndWriteOnePackage(toPackTextureNos, destTextureDir, listener);
			foreach (var texture in textureDatas)
			{
				// Wrap textures go to their own list whatever their format; the rest are split on
				// IsPng.
				if (manager.IsWrapTexture(texture.TexutreNo))
				{
					wrapUnits.Add(texture);
					continue;
				}
				if (texture.IsPng)
					pngUnits.Add(texture);
				else
					jpgUnits.Add(texture);
			}
		}
		
		List<TextureDataUnit> ProcessAndWriteOnePackage(List<int> srcTextureNos, string destTextureDir, ILongTaskListener listener)
		{
			var unitDatas = new List<TextureDataUnit>();
			int count = srcTextureNos.Count;

			for (int i = 0; i < srcTextureNos.Count; i++)
			{
				if(listener != null)
					listener.OnProgress(null, new LongTaskEventArgs("转换纹理", count, i + 1, ""));
						
				int textureNo = srcTextureNos[i];
				BimMaterial mat = _scene.GetMaterial(textureNo);
				string srcTextureFile = mat.TextureFile;
				var matLowFileName = srcTextureFile.ToLower();
                // At this point PNG or GIF is judged by file name only; once a bitmap has been
                // decoded, the flag is narrowed below.
                bool isPng = matLowFileName.IndexOf(".png") >= 0 || 
				             matLowFileName.IndexOf(".gif") >= 0;
				var finalImageBytes = StorageHelper.ReadFileData(srcTextureFile);
				bool hasTexture = false;
				int maxSize = 256;
				// A null result leaves hasTexture false, so the material is turned into a plain
				// color material.
				var rescaledBmp = BimTextureHelper.RestrictTextureSize(finalImageBytes, maxSize);
				if (rescaledBmp != null)
				{
                    if(isPng)
                        isPng = Ralrarix.ToolLib.Texture.PngHelper.IsTruePng(rescaledBmp);

					//save webp
					string webpPath = destTextureDir + mat.No + ".xz";//webp
					var webpBytes = Ralrarix.ToolLib.Texture.TextureHelper.ToWebPBytes(rescaledBmp);
					StorageHelper.WriteFileData(webpPath, webpBytes, true);
					
					//png or jpg
					//FreeImageBitmap 必须是其中一个格式：Format8bppIndexedg,Format24bppRgb,Format32bppRgb,Format32bppArgb,Format64bppArgb
					Ralrarix.ToolLib.Texture.TextureHelper.VerifyMinSizeTextureInPlace(rescaledBmp, 32);
					FreeImageBitmap partBmp = new FreeImageBitmap(rescaledBmp,
						new System.Drawing.Size(rescaledBmp.Width, rescaledBmp.Height));
                    if (partBmp != null)
					{
						hasTexture = true;
						ColorF imageColor = null;
						// Only non-PNG images get an average color; PNG units carry a null
						// ImageColor.
						if(!isPng)
						{
							// Shrinking to one pixel with a bicubic filter reduces the image to a
							// single color, read back from pixel (0, 0).
							rescaledBmp.Rescale(new Size(1, 1), FREE_IMAGE_FILTER.FILTER_BICUBIC);
							var color = rescaledBmp.GetPixel(0, 0);
							color = ReduceColorPrecision(color);
							// FromIntRgba, not FromColor: Mono resolves FromColor across assemblies through its
							// System.Windows.Media.Color overload and fails to load PresentationCore.
							imageColor = ColorF.FromIntRgba(color.R, color.G, color.B, color.A);
						}
                    	unitDatas.Add(new TextureDataUnit(textureNo, partBmp, imageColor, isPng));
					}
					if (rescaledBmp != null)
						rescaledBmp.Dispose();

					if(isPng)
						mat.SetAsPng();
					else
						mat.SetAsJpeg();
				}
				if(!hasTexture)
					mat.SetAsColorMaterial();
			}
			return unitDatas;
		}

		System.Drawing.Color ReduceColorPrecision(System.Drawing.Color srcColor)
		{
			// Integer division drops the low four bits: a channel of 200 gives 200 / 16 = 12, then
			// 12 * 16 = 192; alpha is kept as it is.
			int r = (srcColor.R / min) * min;
			int g = (srcColor.G / min) * min;
			int b = (srcColor.B / min) * min;
			return System.Drawing.Color.FromArgb(srcColor.A, r, g, b);
		}
	}
}
