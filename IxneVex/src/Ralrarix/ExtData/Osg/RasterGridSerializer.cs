/*
 * Writes a SqaureRasterGrid to bytes and reads it back, with file wrappers for both directions.
 * The layout starts with an Int32 header written as 0, then the world rectangle's X, Y, Width and
 * Height as doubles, then the UInt32 GridSize. After that come (GridSize + 1) squared height
 * values, followed by the same number of pixel values, with i varying fastest in each block.
 * GridToBytes and BytesToGrid must keep this order in step.
 */
using System.IO;
using Ralrarix.Kernel.Storage;
using System.Windows;

namespace Ralrarix.ExtData.Osg
{
    class RasterGridSerializer
    {
        public static byte[] GridToBytes(SqaureRasterGrid grid)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(0);
            writer.Write(grid.WorldRange.X);
            writer.Write(grid.WorldRange.Y);
            writer.Write(grid.WorldRange.Width);
            writer.Write(grid.WorldRange.Height);
            uint s = grid.GridSize;
            writer.Write(s);
            // Samples span GridSize + 1 per side, so a GridSize of 2 writes 9 heights and 9
            // pixels.
            s++;
            for(uint j=0;j<s;j++)
            {
                for(uint i=0;i<s;i++)
                {
                    writer.Write(grid.HeightGrid[i, j]);
                }
            }
            for (uint j = 0; j < s; j++)
            {
                for (uint i = 0; i < s; i++)
                {
                    writer.Write(grid.PixelGrid[i, j]);
                }
            }
            return ms.ToArray();
        }

        public static SqaureRasterGrid BytesToGrid(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(data));
                int hd = reader.ReadInt32();
                var x = reader.ReadDouble();
                var y = reader.ReadDouble();
                var w = reader.ReadDouble();
                var h = reader.ReadDouble();
                uint s = reader.ReadUInt32();
                ulong side = (ulong)s + 1;
                ulong remaining = (ulong)(reader.BaseStream.Length - reader.BaseStream.Position);
                // Each cell needs 8 bytes, a Single height plus a UInt32 pixel, so a size the
                // remaining data cannot hold returns null before the grid is allocated. For
                // example, GridSize 2 needs 9 cells, and 72 remaining bytes pass. The side >
                // remaining test runs first, so side * side is only computed for sides no larger
                // than the data length.
                if (side > remaining || side * side > remaining / 8)
                {
                    return null;
                }
                var grid = new SqaureRasterGrid(new Rect(x, y, w, h), s);
                s++;
                var heightGrid = grid.HeightGrid;
                for (uint j = 0; j < s; j++)
                {
                    for (uint i = 0; i < s; i++)
                    {
                        heightGrid[i, j] = reader.ReadSingle();
                    }
                }
                var pixelGrid = grid.PixelGrid;
                for (uint j = 0; j < s; j++)
                {
                    for (uint i = 0; i < s; i++)
                    {
                        pixelGrid[i, j] = reader.ReadUInt32();
                    }
                }
                return grid;
            }             
            catch 
            {
                return null;
            }
        }
        public static void ToFile(string fileName, SqaureRasterGrid grid)
        {
            StorageHelper.WriteFileData(fileName, GridToBytes(grid), true);
        }

        public static SqaureRasterGrid FromFile(string fileName)
        {
            return BytesToGrid(StorageHelper.ReadFileData(fileName));
        }

        public static void WriteImageToFile(string imageFileName, SqaureRasterGrid grid)
        {
            var bmp = IxneVex.Tile.TileTextureHelper.ImageFromDataArray(grid.PixelGrid, true);
            bmp.Save(imageFileName);
            bmp.Dispose();
        }
    }
}
