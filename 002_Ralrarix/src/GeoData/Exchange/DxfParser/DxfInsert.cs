using System.Windows;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// INSERT图元：块引用（块名、插入点），不生成几何图形
    /// </summary>
    public class DxfInsert : DxfEntity
    {
        public string BlockName = "";
        public Point Position;

        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                case 2: BlockName = value; break;
                case 10: Position.X = ToDouble(value); break;
                case 20: Position.Y = ToDouble(value); break;
                default: base.ReadGroup(code, value); break;
            }
        }

        public override Geometry GetGeometry()
        {
            return null;
        }
    }
}
