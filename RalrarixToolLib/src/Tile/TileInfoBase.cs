using Ralrarix.Kernel;

namespace Ralrarix.ToolLib.Tile
{
    /// <summary>
    /// 瓦片索引信息：文件名、范围、三角形数量。
    /// Bounds is serialized as six floats: minX, minY, minZ, maxX, maxY, maxZ.
    /// The members are settable and there is a parameterless constructor, so Json.NET can read
    /// a written index or config back.
    /// </summary>
    public class TileInfoBase
    {
        public string FileName;
        public float[] Bounds;
        public int TriCount;

        public TileInfoBase()
        {
        }

        public TileInfoBase(string fileName, Box bounds, int triCount)
        {
            FileName = fileName;
            // Converting doubles to float loses precision at large coordinate values.
            Bounds = ToBoundsFloat(bounds);
            TriCount = triCount;
        }

        public static float[] ToBoundsFloat(Box bounds)
        {
            return new float[]
            {
                (float)bounds.Min.X, (float)bounds.Min.Y, (float)bounds.Min.Z,
                (float)bounds.Max.X, (float)bounds.Max.Y, (float)bounds.Max.Z
            };
        }
    }
}
