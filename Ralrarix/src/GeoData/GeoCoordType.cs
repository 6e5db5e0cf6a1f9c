/*
 * Integer codes for the global coordinate system: none, earth or meter.
 */
namespace Ralrarix.GeoData
{
    public class GeoCoordType
    {
        //全局坐标系类型
        public const int None = -1;
        public const int Earth = 0;
        public const int Meter = 1;


    }
}
