/*
 * Writes scene textures as .xz package files under a textures\lod directory. WriteTextures gets
 * three lists of texture units from BimTextureProcess and stores their colors on the scene.
 * Without block textures, every unit goes into wrap packages of up to 256 units. With block
 * textures, it writes one color package, block packages for the jpg and png units, and wrap
 * packages for the block-color units, then records the mappings on the scene. Each package begins
 * with a header from PrepareDataPack. BimMeshMerge separately joins meshes that share a node
 * number and a material, and BimTextureHelper loads and limits an image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Storage;
using FreeImageAPI;
using System.IO;
using Ralrarix.ToolLib.Texture;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;

namespace BelviTec
{
	/// <summary>
	/// One wrap package: its number becomes the file name and the LOD mapping target for every unit
	/// it holds.
	/// </summary>
	class TextureDataPackage
	{
		public readonly int No;
		public readonly List<TextureDataUnit> Units;
		public TextureDataPackage(int no, List<TextureDataUnit> units)
		{
			this.No = no;
			this.Units = units;
		}
		/// <summary>
		/// Layout after the header is one compressed config entry listing texture numbers, then one
		/// WebP entry per number in the same order; units whose WebP conversion returns null are
		/// left out of both.
		/// </summary>
		public void SaveBytes(XzDataPack dataPack)
		{
			List<byte[]> datas = new List<byte[]>();
			List<int> texNos = new List<int>();

			for (int i = 0; i < Units.Count; i++)
			{
				TextureDataUnit unit = Units[i];

				byte[] data = unit.Image.ToWebPBytes();
				if (data != null)
				{
					texNos.Add(unit.TexutreNo);
					datas.Add(data);
				}
			}

			byte[] configBytes = StorageHelper.Compress(ConfigToBytes(texNos.ToArray()));
			dataPack.AddData(configBytes, 0);
			for (int i = 0; i < datas.Count; i++)
			{
				dataPack.AddData(datas[i], 0);
			}
		}
		/// <summary>
		/// A leading int 0, then the texture number array in MeshCompressWriter's format.
		/// </summary>
		byte[] ConfigToBytes(int[] textureNos)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write(0);
			MeshCompressWriter.WriteIntArray(bw, textureNos);
			return ms.ToArray();
		}
		/// <summary>
		/// A later package overwrites the entry for a texture number already in the dictionary.
		/// </summary>
		public void GetLodMapping(Dictionary<int, int> lodMapping)
		{
			for (int i = 0; i < Units.Count; i++)
			{
				lodMapping[Units[i].TexutreNo] = No;
			}
		}
	}
	/// <summary>
	/// Joins meshes into one mesh per pair of node number and material number; one-mesh groups are
	/// passed through as the same object.
	/// </summary>
	class BimMeshMerge
	{
		public static List<BimMesh> MergeSameNoSameMaterial(List<BimMesh> meshes)
		{
			List<List<BimMesh>> sameNoMeshes = GroupByNodeNo(meshes);
			List<BimMesh> result = new List<BimMesh>();
			foreach (List<BimMesh> sameNoMesh in sameNoMeshes)
			{
				List<BimMesh> ms = MergeMeshesByMaterialOfSameNo(sameNoMesh);
				result.AddRange(ms);
			}
			return result;
		}
		static List<BimMesh> MergeMeshesByMaterialOfSameNo(List<BimMesh> sameNoMeshes)
		{
			List<List<BimMesh>> meshesGroup = GroupByMaterial(sameNoMeshes);
			List<BimMesh> result = new List<BimMesh>();
			foreach (List<BimMesh> meshes in meshesGroup)
			{
				BimMesh pm = MergeMeshesOfSameMaterial(meshes);
				if (pm != null)
				{
					result.Add(pm);
				}
			}
			return result;
		}

		static List<List<BimMesh>> GroupByNodeNo(List<BimMesh> meshes)
		{
			// Empty input returns a list holding the empty list; MergeMeshesOfSameMaterial then
			// returns null for it, so empty input yields an empty result.
			if (meshes.Count <= 0)
			{
				return new List<List<BimMesh>> { meshes };
			}

			Dictionary<int, List<BimMesh>> dict = new Dictionary<int, List<BimMesh>>();
			for (int i = 0; i < meshes.Count; i++)
			{
				BimMesh mesh = meshes[i];

				List<BimMesh> subMeshes;
				int no = mesh.No;
				if (!dict.ContainsKey(no))
				{
					subMeshes = new List<BimMesh>();
					subMeshes.Add(mesh);
					dict.Add(no, subMeshes);
				}
				else
				{
					subMeshes = dict[no];
					subMeshes.Add(mesh);
				}
			}
			return new List<List<BimMesh>>(dict.Values);
		}

		static List<List<BimMesh>> GroupByMaterial(List<BimMesh> meshes)
		{
			if (meshes.Count <= 0)
			{
				return new List<List<BimMesh>> { meshes };
			}

			Dictionary<int, List<BimMesh>> dict = new Dictionary<int, List<BimMesh>>();
			for (int i = 0; i < meshes.Count; i++)
			{
				BimMesh mesh = meshes[i];

				List<BimMesh> subMeshes;
				int no = mesh.MaterialNo;
				if (!dict.ContainsKey(no))
				{
					subMeshes = new List<BimMesh>();
					subMeshes.Add(mesh);
					dict.Add(no, subMeshes);
				}
				else
				{
					subMeshes = dict[no];
					subMeshes.Add(mesh);
				}
			}
			return new List<List<BimMesh>>(dict.Values);
		}

		/// <summary>
		/// Positions, normals and uvs are concatenated in list order. Triangles are rebuilt as
		/// consecutive vertex triples and the sources' own Triangles are not read, so each source
		/// must lay out its positions three per triangle.
		/// </summary>
		static BimMesh MergeMeshesOfSameMaterial(List<BimMesh> meshes)
		{
			if (meshes.Count <= 0)
			{
				return null;
			}
			if (meshes.Count == 1)
			{
				return meshes[0];
			}

			int meshCount = meshes.Count;

			BimMesh zeroMesh = meshes[0];
			BimMesh newMesh = new BimMesh(zeroMesh.No, zeroMesh.MaterialNo);

			List<Vector3> posList = new List<Vector3>();
			List<Vector3> norList = new List<Vector3>();
			List<Vector2> uvList = new List<Vector2>();
			int tCount, i;
			List<Triangle3> tList;
			for (i = 0; i < meshCount; i++)
			{
				BimMesh mesh = meshes[i];
				posList.AddRange(mesh.Positions);
				norList.AddRange(mesh.Normals);
				uvList.AddRange(mesh.Uvs);
			}
			newMesh.Positions = posList.ToArray();
			newMesh.Normals = norList.ToArray();
			newMesh.Uvs = uvList.ToArray();

			// Example: sources with 6 and 3 positions give 9 positions and triangles (0,1,2),
			// (3,4,5), (6,7,8); a count of 10 still gives 3 triangles.
			tCount = posList.Count / 3;
			tList = new List<Triangle3>(tCount);
			int index = 0;
			int pI = 0;
			while (index < tCount)
			{
				Triangle3 t = new Triangle3(pI, pI + 1, pI + 2);
				tList.Add(t);
				++index;
				pI += 3;
			}
			newMesh.Triangles = tList.ToArray();
			return newMesh;
		}
	}
	class BimTextureHelper
	{

		/// <summary>
		/// Any exception while opening or resizing is swallowed, and the caller gets null, as it
		/// does when OpenImage returns null.
		/// </summary>
		public static FreeImageBitmap RestrictTextureSize(byte[] imageBytes, int maxSize)
		{
			try
			{
				FreeImageBitmap image = TextureHelper.OpenImage(imageBytes);
				if (image != null)
				{
					image.VerifyMinSizeTextureInPlace(maxSize);
					return image;
				}
			}
			catch { }
			return null;
		}
	}

	class BimTextureWriter : INoProvider
	{
		BimScene _scene = null;
		int _nextNo = 0;

		public BimTextureWriter(BimScene scene)
		{
			_scene = scene;
		}

		/// <summary>
		/// Numbers start at 0 and rise by one per call; color and wrap packages take theirs here,
		/// and the writer also passes itself to ToTextureBlock.
		/// </summary>
		public int NextNo()
		{
			return _nextNo++;
		}

		/// <summary>
		/// Units are disposed only at the end, because SaveBytes and the block packing still read
		/// their images.
		/// </summary>
		public void WriteTextures(string destDir, Ralrarix.Kernel.ILongTaskListener listener)
		{
			string destTextureDir = destDir + "\\textures\\";
			string destLodTextureDir = destDir + "\\textures\\lod\\";
			StorageHelper.CreateDir(destTextureDir);
			StorageHelper.CreateDir(destLodTextureDir);

			BimTextureProcess bimTextureProcess = new BimTextureProcess(_scene);
			List<TextureDataUnit> blockColorUnits, jpgUnits, pngUnits;
			bimTextureProcess.ProcessPackages(destTextureDir, listener, out blockColorUnits, out jpgUnits, out pngUnits);

			List<TextureDataUnit> allUnits = new List<TextureDataUnit>(blockColorUnits);
			allUnits.AddRange(jpgUnits);
			allUnits.AddRange(pngUnits);

			_scene.SetTextureColor(allUnits);

			if (!_scene.TextureManager.IsUseBlockTexture)
			{
				WriteWrapPackages(this, destLodTextureDir, allUnits);
			}
			else
			{
				// The color package number is drawn before any block or wrap package; its image is
				// disposed only after its WebP bytes are written.
				int colorPackgeNo = NextNo();
				FreeImageBitmap colorImage = bimTextureProcess.CreateColorTextureAndClearDiffuse();
				XzDataPack dataPack = PrepareDataPack(TexturePackageType.Color);
				dataPack.AddData(colorImage.ToWebPBytes(), 0);
				WritePackageFile(destLodTextureDir, colorPackgeNo, dataPack.ToBytes());

				colorImage.Dispose();
				WriteTexPackages(destLodTextureDir, jpgUnits, TexturePackageType.Jpg);
				WriteTexPackages(destLodTextureDir, pngUnits, TexturePackageType.Png);
				WriteWrapPackages(this, destLodTextureDir, blockColorUnits);
			}

			TextureDataUnit.DisposeUnits(allUnits);
		}

		void WritePackageFile(string lodDestTextureDir, int packageNo, byte[] packageData)
		{
			// Example: package 7 becomes pack7.xz in the lod directory, passing true to
			// WriteFileData.
			StorageHelper.WriteFileData(lodDestTextureDir + "pack" + packageNo.ToString() + ".xz", packageData, true);
		}
		/// <summary>
		/// The header entry is two ints: 0, then the package type, so a reader can tell color, jpg,
		/// png and wrap packages apart.
		/// </summary>
		XzDataPack PrepareDataPack(TexturePackageType packageType)
		{
			XzDataPack dataPack = new XzDataPack();
			//首先增加包类型标识
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);
				bw.Write(0);

				bw.Write((int)packageType);
				dataPack.AddData(ms.ToArray(), 0);
			}
			return dataPack;
		}
		/// <summary>
		/// Writes one file per package and gathers one texture-to-package dictionary for all of
		/// them, which is handed to the scene after the loop.
		/// </summary>
		void WriteWrapPackages(INoProvider noProvider, string lodDestTextureDir, List<TextureDataUnit> wrapUnits)
		{
			Dictionary<int, int> subAssetMapping = new Dictionary<int, int>();
			List<TextureDataPackage> wrapPackages = ToWrapPackages(noProvider, wrapUnits);
			for (int i = 0; i < wrapPackages.Count; i++)
			{
				TextureDataPackage package = wrapPackages[i];
				XzDataPack dataPack = PrepareDataPack(TexturePackageType.Wrap);
				package.SaveBytes(dataPack);

				WritePackageFile(lodDestTextureDir, package.No, dataPack.ToBytes());
				package.GetLodMapping(subAssetMapping);
			}

			_scene.SetLodMapping(subAssetMapping);
		}
		/// <summary>
		/// Example: 600 units become packages of 256, 256 and 88 with three consecutive numbers; an
		/// empty list gives no package.
		/// </summary>
		List<TextureDataPackage> ToWrapPackages(INoProvider noProvider, List<TextureDataUnit> wrapUnits)
		{
			List<TextureDataPackage> result = new List<TextureDataPackage>();

			List<TextureDataUnit> buffer = new List<TextureDataUnit>();
			for (int i = 0; i < wrapUnits.Count; i++)
			{
				if (buffer.Count >= BimTextureBlockConst.WrapPackageMax)
				{
					result.Add(new TextureDataPackage(noProvider.NextNo(), buffer));

					buffer = new List<TextureDataUnit>();
				}
				buffer.Add(wrapUnits[i]);
			}
			if (buffer != null && buffer.Count > 0)
			{
				result.Add(new TextureDataPackage(noProvider.NextNo(), buffer));
			}
			return result;
		}
		void WriteTexPackages(string lodDestTextureDir, List<TextureDataUnit> units, TexturePackageType packageType)
		{
			// With no units, no files are written and SetTexBlockMapping is not called.
			if (units.Count <= 0) return;
			BimTexturePack texturePack = new BimTexturePack(units);
			Dictionary<int, TextureBlockInfo> block;
			List<TextureBlock> textureBlocks = texturePack.ToTextureBlock(this, out block);
			for (int i = 0; i < textureBlocks.Count; i++)
			{
				TextureBlock block1 = textureBlocks[i];
				XzDataPack pack = PrepareDataPack(packageType);
				byte[] data = block1.ResultBitmap.ToWebPBytes();
				pack.AddData(data, 0);
				WritePackageFile(lodDestTextureDir, block1.BlockNo, pack.ToBytes());
			}

			// Blocks are disposed only after every block bitmap has been written and the mapping
			// stored.
			_scene.SetTexBlockMapping(block);
			TextureBlock.DisposeBlocks(textureBlocks);
		}
	}

	class BimTextureBlockConst
	{
		public const int ColorBlockNo = 0;
		public const int ColorBlockSize = 512;
		public const int ColorSubBlockSize = 8;

		public const int TexBlockSize = 512;
		public const int TexSubBlockSize = 32;
		public const int TexBlockRowCount = 16;

		/// <summary>
		/// Unit cap per wrap package used by ToWrapPackages.
		/// </summary>
		public const int WrapPackageMax = 256;
	}
}
