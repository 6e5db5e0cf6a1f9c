/*
 * Converts between latitude/longitude and planar coordinates, either through the Gauss routines or
 * through a spherical azimuthal projection. The constructor zeroes the working structs and calls
 * InitDatum. InitDatum writes the chosen ellipsoid into the static Sqf fields that the Gauss and
 * Sqf routines read, so the datum is shared by every instance and the latest construction wins.
 * InitUTM sets the central meridian that Forward passes in and Reverse adds back.
 * InitOrientProjection must succeed before ReverseOrient, because it is what builds orientBL.
 */
using System;

namespace Ralrarix.Kernel.Mat.Projection
{
    public class EarthProjection
    {

        private PRJXY _prjXY;
        private PRJBL _prjBL;
        private GAUXY _gauXY;
        private GAUBL _gauBL;
        /// <summary>
        /// Also used as the sphere radius for the azimuthal projections and as Sqf.a for the WGS84
        /// case.
        /// </summary>
        public const double EarthRadius = 6378137.0;//@地球的半径
        private OrientXY orientXY;
        private OrientBL orientBL;

        /// <summary>
        /// 地球投影构造函数
        /// </summary>
        /// <param name="datumType">参考椭球体类型</param>
        public EarthProjection(DatumType datumType = DatumType.datumWGS84)
        {
            _prjXY = new PRJXY();
            _prjBL = new PRJBL();
            _prjXY.x = _prjXY.y = _prjXY.m = _prjXY.n = _prjXY.p = _prjXY.w = 0.0;//预测地图上的 x 坐标
            _prjBL.B = _prjBL.L = 0.0;//投影后的维度 latitude和经度 longitude

            _gauXY = new GAUXY();
            _gauBL = new GAUBL();

            _gauXY.central_longitude = 0.0;//中央经线
            _gauXY.zone_width = 3;//高斯投影分带宽,使用 3 时常用的高斯投影，使用 6 度时候常用的
            _gauXY.longitude = _gauXY.latitude = 0.0;//顶点

            _gauBL.zone_width = 3.0;
            _gauBL.y = _gauBL.x = 0.0;

            //使用什么椭球参数 默认使用 WGS84
            InitDatum(datumType);
        }



        /// <summary>
        /// 初始化参考椭球体
        /// </summary>
        /// <param name="datumType"></param>
        private bool InitDatum(DatumType datumType)
        {

            // A datum not listed here leaves Sqf.a and Sqf.b at their previous values; these start
            // equal to the WGS84 case.
            switch (datumType)
            {
                case DatumType.datumDelambre:	/* Delambre 参考椭球体 */
                    Sqf.a = 6375653.0;
                    Sqf.b = 6356564.218562874;
                    break;

                case DatumType.datumEverest:	/* Everest 参考椭球体 */
                    Sqf.a = 6377276.0;
                    Sqf.b = 6356075.019950067;
                    break;

                case DatumType.datumBessel:	/* Bessel 参考椭球体 */
                    Sqf.a = 6377397.0;
                    Sqf.b = 6356078.750414505;
                    break;

                case DatumType.datumClarke1866:	/* Clarke 1866 参考椭球体 */
                    Sqf.a = 6378206.0;
                    Sqf.b = 6356531.916310428;
                    break;

                case DatumType.datumClarke1880:	/* Clarke 1880 参考椭球体 */
                    Sqf.a = 6378249.0;
                    Sqf.b = 6356514.280669532;
                    break;

                case DatumType.datumHelmert:	/* Helmert 参考椭球体 */
                    Sqf.a = 6378200.0;
                    Sqf.b = 6356818.169627891;
                    break;

                case DatumType.datumHayford:	/* Hayford 参考椭球体 */
                    Sqf.a = 6378388.0;
                    Sqf.b = 6356911.9461279465;
                    break;

                case DatumType.datumCrezov:	/* Crezov 152 参考椭球体 */
                    Sqf.a = 6378245.0;
                    Sqf.b = 6356863.0;
                    break;

                case DatumType.datumW1975:	/* 1975年世界大地坐标系统 */
                    Sqf.a = 6378140.0;
                    Sqf.b = 6356755.288157528;
                    break;

                case DatumType.datumCN1980:	/* CN1980地球椭球体 */
                    Sqf.a = 6378137.0;
                    Sqf.b = 6356752.298215968;
                    break;

                case DatumType.datumWGS84:	/* WGS-84 参考椭球体 */
                    Sqf.a = EarthRadius;
                    Sqf.b = 6356752.3;
                    break;
                case DatumType.datumTokyo:	/* Tokyo 参考椭球体 */
                    Sqf.a = 6377397.155;
                    Sqf.b = 6356078.96325;
                    break;
                case DatumType.datumChina2000:	/* CHINA2000 参考椭球体 */
                    Sqf.a = 6378137.0;
                    Sqf.b = 6356752.314140356;
                    break;
            }

            // Everything below is derived from a and b only. For example e2 = 1 − b²/a² and ee2 =
            // (a² − b²)/b², so ee2 = e2/(1 − e2).
            Sqf.e2 = 1.0 - Sqf.b * Sqf.b / (Sqf.a * Sqf.a);//第一偏心率
            Sqf.t = Sqf.e2;
            Sqf.e = Math.Sqrt(Sqf.e2);

            Sqf.e4 = Sqf.e2 * Sqf.e2;
            Sqf.e6 = Sqf.e4 * Sqf.e2;
            Sqf.e8 = Sqf.e6 * Sqf.e2;

            Sqf.ee2 = (Sqf.a * Sqf.a - Sqf.b * Sqf.b) / Sqf.b / Sqf.b;//第二偏心率
            Sqf.ee = Math.Sqrt(Sqf.ee2);

            Sqf.ee4 = Sqf.ee2 * Sqf.ee2;
            Sqf.ee6 = Sqf.ee4 * Sqf.ee2;
            Sqf.ee8 = Sqf.ee6 * Sqf.ee2;

            // These coefficients feed Sqf.Isodistance_S. They are set only here, so changing a or
            // b anywhere else leaves them stale.
            Sqf.A0 = 1 + 0.75 * Sqf.e2 + 0.703125 * Sqf.e4 + 0.68359375 * Sqf.e6 + 0.67291259765625 * Sqf.e8;
            Sqf.B0 = 0.75 * Sqf.e2 + 0.9375 * Sqf.e4 + 1.025390625 * Sqf.e6 + 1.07666015625 * Sqf.e8;
            Sqf.C0 = 0.234375 * Sqf.e4 + 0.41015625 * Sqf.e6 + 0.538330078125 * Sqf.e8;
            Sqf.D0 = 0.068359375 * Sqf.e6 + 0.15380859375 * Sqf.e8;
            Sqf.E0 = 0.01922607421875 * Sqf.e8;


            return true;
        }

        /// <summary>
        /// 反向投影，用于根据二维屏幕坐标 转化为地理坐标--已验证
        /// </summary>
        /// <param name="x">x坐标</param>
        /// <param name="y">y坐标</param>
        /// <param name="latitude">latitude</param>
        /// <param name="longitude">longitude</param>
        /// <returns></returns>
        public bool Reverse(double x, double y, out double latitude, out double longitude)
        {
            // Forward returns the Gauss y as x, so this swap undoes it. The division by 1000
            // matches UTM_bl, which multiplies both values by 1000 again.
            _gauBL.x = y / 1000;
            _gauBL.y = x / 1000;
            _prjBL = Gauss.UTM_bl(_gauBL);
            // UTM_bl works from a central meridian of zero, so the meridian set by InitUTM (0
            // until it is called) is added back here.
            _prjBL.L = _prjBL.L + _gauXY.central_longitude;
            if (_prjBL.B > 90)
            { _prjBL.B -= 90; }

            if (_prjBL.B < -90)
            {
                _prjBL.B += 90;
            }
            // Wraps longitude back into range: 190 becomes −180 + 10 = −170, and −190 becomes 170.
            if (_prjBL.L > 180)
            {
                _prjBL.L = -180 + (_prjBL.L - 180);
            }
            if (_prjBL.L < -180)
            {
                _prjBL.L = 180 + (_prjBL.L + 180);
            }

            latitude = _prjBL.B;
            longitude = _prjBL.L;
            return true;
        }

        /// <summary>
        /// 正向投影，用于根据坐标转化为屏幕坐标--已验证
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Forward(double latitude, double longitude, out double x, out double y)
        {
            _gauXY.latitude = latitude;
            _gauXY.longitude = longitude;

            _prjXY = Gauss.UTM_xy(_gauXY);

            // Scaled back by 1000 and swapped, so x carries the value UTM_xy offsets by 500000 and
            // y the one built from the meridian arc. At latitude 0 on the central meridian this
            // gives x = 500000 and y = 0.
            x = _prjXY.y * 1000;
            y = _prjXY.x * 1000;
            return true;
        }

        /// <summary>
        /// 初始化UTM投影坐标系
        /// </summary>
        /// <param name="centralLongitude">投影坐标系中央经线</param>
        /// <returns></returns>
        public bool InitUTM(int centralLongitude, int zoneWidth)
        {

            int central_longitude = centralLongitude;

            // Snaps any longitude to the middle of its 6-degree band, whatever zoneWidth is: 116
            // gives floor(19.33) + 1 = 20, and 20·6 − 3 = 117.
            central_longitude = SystemHelper.ToInt((((int)Math.Floor(central_longitude / 6.0) + 1) * 6 - 3));
            _gauXY.central_longitude = central_longitude;
            _gauXY.zone_width = zoneWidth;
            _gauBL.zone_width = zoneWidth;

            return true;
        }

        private bool IsOrientProj(ProjectionType projType)
        {
            // Relies on the enum's numeric order: values from ISODISTANCE_XY up to, but not
            // including, PROJECT_END count as azimuthal.
            return projType >= ProjectionType.ISODISTANCE_XY && projType < ProjectionType.PROJECT_END;
        }

        public bool InitOrientProjection(ProjectionType projType, double centralLatitude, double centralLongitude)
        {
            if (!IsOrientProj(projType))
            {
                return false;
            }
            // Both directions use a sphere of EarthRadius, not the ellipsoid chosen by InitDatum.
            orientXY = new OrientXY(centralLatitude, centralLongitude, EarthProjection.EarthRadius);
            orientBL = new OrientBL(centralLatitude, centralLongitude, EarthProjection.EarthRadius);
            return true;
        }

        public bool ReverseOrient(double x, double y,out double longitude,out double latitude)
        {
            // The coordinates are passed as (y, x), and the equidistant inverse is used whichever
            // accepted type set up orientBL.
            return orientBL.Isodistance_bl(y, x, out latitude, out longitude);
        }

    }//class EarthProjection
}
