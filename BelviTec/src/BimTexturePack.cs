/*
 * Packs texture images into TextureBlock atlases and records where each texture number was placed.
 * Units are read in batches of 16 and turned into PackData, with tall images turned to lie wide.
 * ToTextureBlock places the first pending item that fits the current row's remaining width. When
 * nothing fits, it fetches one more batch or opens a new row, and it closes a block once its rows
 * or width run out. The pack keeps a read cursor into its unit list, so ToTextureBlock consumes
 * the units once.
 */
using System.Collections.Generic;
using FreeImageAPI;
using System.Drawing;

namespace BelviTec
{
    class PackData
    {
        public readonly int TextureNo;
        public readonly bool IsVert;
        public readonly int WidthStride;
        public readonly FreeImageBitmap Image;

        /// <summary>
        /// Rotates the unit's own Image object when it is taller than wide, and IsVert records the
        /// turn; WidthStride is computed after the rotation. A unit with no image leaves every
        /// field at its default and is dropped by FectchPackDatas.
        /// </summary>
        public PackData(TextureDataUnit unit)
        {
            TextureNo = unit.TexutreNo;
            Image = unit.Image;
            if (Image != null)
            {
                IsVert = Image.Width < Image.Height;
                if (IsVert)
                {
                    Image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                WidthStride = TextureBlock.CalcWidthStride(Image.Width, 16, 32);
            }
        }
    }

    class BimTexturePack
    {
        List<TextureDataUnit> _units;
        int _currentIndex;
        const int BatchSize = 16;

        public BimTexturePack(List<TextureDataUnit> units)
        {
            _units = units;
            _currentIndex = 0;
        }

        TextureBlock NewBlock(INoProvider noProvider)
        {
            return new TextureBlock(noProvider.NextNo(), 512, 32);
        }

        /// <summary>
        /// Takes up to 16 units from the cursor and advances it; 37 units come out as batches of
        /// 16, 16 and 5, then as empty lists.
        /// </summary>
        List<TextureDataUnit> ReadNextBatchUnits()
        {
            List<TextureDataUnit> list = new List<TextureDataUnit>();
            int left = System.Math.Min(BatchSize, _units.Count - _currentIndex);
            int count = 0;
            while (count < left)
            {
                list.Add(_units[_currentIndex]);
                count++;
                _currentIndex++;
            }

            return list;
        }

        /// <summary>
        /// Returns true only when the batch added at least one image, so an empty batch, or one
        /// whose images are all null, reports no further data.
        /// </summary>
        bool FectchPackDatas(List<PackData> packDatas)
        {
            var tunits = ReadNextBatchUnits();

            bool hasData = false;
            foreach (var unit in tunits)
            {
                var packData = new PackData(unit);
                if (packData.Image != null)
                {
                    hasData = true;
                    packDatas.Add(packData);
                }
            }
            return hasData;
        }

        public List<TextureBlock> ToTextureBlock(INoProvider noProvider,out Dictionary<int, TextureBlockInfo> texBlockMapping)
        {
            var result = new List<TextureBlock>();
            texBlockMapping = new Dictionary<int, TextureBlockInfo>();

            var unpackedTextureDatas = new List<PackData>();
            bool hasMoreData = FectchPackDatas(unpackedTextureDatas);
            TextureBlock currentBlock = null;
            int cleanNewRowCount = 0;
            while (unpackedTextureDatas.Count > 0)
            {
                if (currentBlock == null)
                {
                    currentBlock = NewBlock(noProvider);
                }
                var leftWidthStride = currentBlock.LeftWidthStride;

                // The block is closed once its row count reaches 16 or no width stride is left.
                if (currentBlock.CurrentRow < BatchSize && leftWidthStride > 0)
                {
                    bool b = TryPackOne(currentBlock, unpackedTextureDatas, texBlockMapping);
                    if (!b)
                    {
                        // When nothing fits, one more batch is fetched to offer new candidates; if
                        // the previous failure already fetched, or no data is left, the row is
                        // finished with NewRow instead.
                        if (hasMoreData && cleanNewRowCount <= 0)
                        {
                            hasMoreData = FectchPackDatas(unpackedTextureDatas);
                            cleanNewRowCount++;
                        }
                        else
                        {
                            currentBlock.NewRow();
                            cleanNewRowCount = 0;
                        }
                    }
                    else
                    {
                        // Refilling after the list empties keeps the loop running over later
                        // batches.
                        if (unpackedTextureDatas.Count <= 0)
                        {
                            hasMoreData = FectchPackDatas(unpackedTextureDatas);
                        }
                    }
                }
                else
                {
                    result.Add(currentBlock);
                    currentBlock = null;
                }
            }

            if (currentBlock != null)
            {
                result.Add(currentBlock);
            }

            return result;
        }

        /// <summary>
        /// Scans pending items in order, places the first whose stride fits and that PackOne
        /// accepts, and removes it from the list; items PackOne rejects stay pending.
        /// </summary>
        bool TryPackOne(TextureBlock currentBlock, List<PackData> packDatas, Dictionary<int, TextureBlockInfo> texBlockMapping)
        {
            var width = currentBlock.LeftWidthStride;
            for (var i = 0; i < packDatas.Count; i++)
            {
                var pd = packDatas[i];
                if (pd.WidthStride <= width)
                {
                    var texInfo = currentBlock.PackOne(pd.TextureNo, pd.Image, pd.IsVert);
                    if (texInfo != null)
                    {
                        texBlockMapping.Add(pd.TextureNo, texInfo);
                        packDatas.RemoveAt(i);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
