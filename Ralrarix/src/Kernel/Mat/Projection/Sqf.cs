/*
 * Holds the ellipsoid used by the projection routines in static fields, together with angle
 * conversions and latitude functions built on it. a and b start with fixed values, but e, e2, ee2
 * and the A0–E0 coefficients stay zero until EarthProjection.InitDatum fills them in. Before that
 * call, N_latitude returns a at every latitude and Isodistance_S returns 0. Most functions take
 * latitude in degrees and convert it to radians internally.
 */
using System;
namespace Ralrarix.Kernel.Mat.Projection
{
    class Sqf
    {
        //声明静态数据

        internal static double a = 6378137.0;//椭球的长半径
        internal static double b = 6356752.3;//椭球的短半径
        /// <summary>
        /// A0–E0 are the series coefficients set by InitDatum and read by Isodistance_S.
        /// </summary>
        internal static double A0;
        internal static double B0;
        internal static double C0;
        internal static double D0;
        internal static double E0;
        internal static double e;
        internal static double e2;
        internal static double e4;
        internal static double e6;
        internal static double e8;
        internal static double t;
        internal static double ee;
        internal static double ee2;
        internal static double ee4;
        internal static double ee6;
        internal static double ee8;


        internal Sqf()
        {
        }

        //度的表达格式转换成度分秒表达格式
        internal static double Degree_to_dms(double angle)
        {
            double d, m, s, A;


            // Casting to long truncates toward zero, so a negative angle keeps its sign in each
            // part.
            d = (long)angle;
            A = (angle - d) * 60;
            m = (long)A;
            s = (A - m) * 60;
            // Packs the angle as d.mmss: 30.5 gives m = 30 and s = 0, so the result is 30 + 30/100
            // = 30.3.
            return (d + m / 100) + s / 10000;
        }
        //度分秒表达格式转换成度的表达格式

        internal static double Dms_to_degree(double angle)
        {
            double s, f, m, A;

            // Reads the packed d.mmss form back: the whole part is degrees, the next two decimal
            // digits are minutes and the rest is seconds.
            s = (long)angle;
            A = (angle - s) * 100;
            f = (long)A;
            m = (A - f) * 100;
            return (s + f / 60) + m / 3600;
        }
        //度分秒表达格式转换为弧度表达格式

        internal static double Dms_to_arc(double angle)
        {
            return Dms_to_degree(angle) * Math.PI / 180;
        }

        //把度转换为弧度

        internal static double Degree_to_arc(double angle)
        {
            return angle * Math.PI / 180;
        }

        //把弧度表达格式转换为度分秒表达格式

        internal static double Arc_to_dms(double angle)
        {
            return Degree_to_dms(angle * 180 / Math.PI);
        }

        //把弧度转换为度

        internal static double Arc_to_degree(double angle)
        {
            return angle * 180 / Math.PI;
        }

        //求纬度B处的卯酉圈曲率半径

        internal static double r_latitude(double latitude)
        {
            double temp;
            temp = Degree_to_arc(latitude);
            // Returns N·cos B, where N is the value N_latitude gives; at B = 0 this is a.
            return a * Math.Cos(temp) / Math.Sqrt(1 - e2 * Math.Sin(temp) * Math.Sin(temp));
        }

        //求经度L处的子午圈曲率半径
        internal static double M_longitude(double latitude)
        {
            double temp = Degree_to_arc(latitude);
            // Computes a(1 − e2)/W³ with W² = 1 − e2·sin²B; at the equator this is a(1 − e2).
            return a * (1 - e2) / Math.Pow(1 - e2 * Math.Sin(temp) * Math.Sin(temp), 1.5);
        }

        //计算纬度B处的法线长
        internal static double N_latitude(double latitude)
        {
            double temp;
            temp = Math.Sin(Degree_to_arc(latitude));
            // At latitude 0 the result is a, and it grows toward the poles as the denominator
            // shrinks.
            return a / Math.Sqrt(1 - e2 * temp * temp);
        }

        //计算纬度B处的平面灭点距离u(B)
        internal static double U_latitude(double latitude)
        {
            double lati1, lati2, e11;
            double lati;
            e11 = Math.Sqrt(e2);
            lati1 = Degree_to_arc(latitude);
            lati2 = Math.Asin(e11 * Math.Sin(lati1)) * 180 / Math.PI;
            lati = (45.0 + latitude / 2.0) * Math.PI / 180;
            lati2 = (45.0 + lati2 / 2.0) * Math.PI / 180;
            // Divides tan(45° + B/2) by tan(45° + φ′/2) raised to the power e, where φ′ =
            // asin(e·sin B) in degrees.
            return Math.Tan(lati) / Math.Pow(Math.Tan(lati2), e11);
        }

        //计算纬度B处的等量纬度弧长S

        internal static double Isodistance_S(double latitude)
        {
            double temp;
            temp = Degree_to_arc(latitude);
            // Takes latitude in radians at this point. Latitude 0 gives 0, because A0·0 and every
            // sine term vanish.
            return a * (1 - e2) * (A0 * temp - B0 / 2 * Math.Sin(2 * temp) + C0 / 4 * Math.Sin(4 * temp) - D0 / 6 * Math.Sin(6 * temp) + E0 / 8 * Math.Sin(8 * temp));
        }

        //已知等量纬度弧长反求纬度

        internal static double Isodistance_B(double S)
        {
            double temp;
            double p;
            double n, n2, n3;
            // p equals (a − b)/(a + b), since sqrt(1 − e2) = b/a. n, n2 and n3 then hold p², p³
            // and p⁴.
            p = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));
            n = p * p;
            n2 = n * p;
            n3 = n * n;

            // The first estimate divides the arc by a times a series in e2. One pass of sine
            // corrections follows, with no iteration, and the result is in degrees.
            temp = S / (a * (1 - 0.25 * e2 - 0.046875 * e4 - 0.01953125 * e6));
            temp = temp + (1.5 * p - 27.0 / 32 * n2) * Math.Sin(2 * temp) + (21.0 / 16 * n - 55.0 / 32 * n3) * Math.Sin(4 * temp)
            + (151.0 / 96 * n2) * Math.Sin(6 * temp) + (1097.0 / 512 * n3) * Math.Sin(8 * temp);

            temp = Arc_to_degree(temp);

            return temp;
        }

        //计算纬度B处的等角纬度Q
        /**
         *  @param lati       纬度
         *  @return          等角纬度
         */
        internal static double Isoangle_Q(double latitude)
        {

            double lati;
            //e 为椭球体的第一偏心率

            lati = Degree_to_arc(latitude);
            // Uses the first eccentricity e, so it depends on InitDatum having run. Latitude 0
            // gives ln(1·1) = 0.
            return Math.Log(Math.Tan(Math.PI / 4 + lati / 2) * Math.Pow((1 - e * Math.Sin(lati)) / (1 + e * Math.Sin(lati)), e / 2));
        }

        //已知等角度纬度Q反求纬度B
        /**
         *  @param  Q 等角纬度
         *  @return  纬度
         */
        internal static double Isoangle_B(double Q)
        {
            double angle;
            // 2·atan(exp Q) − π/2 inverts the spherical part, and the sine series then corrects
            // it. The series uses fixed coefficients that do not follow the datum. Q = 0 gives 0.
            angle = 2 * Math.Atan(Math.Exp(Q)) - Math.PI / 2;
            return Arc_to_degree(angle + 0.0033560695588 * Math.Sin(2 * angle) + 6.5700353e-6 * Math.Sin(4 * angle) + 1.76221e-7 * Math.Sin(6 * angle) + 6.08e-11 * Math.Sin(8 * angle));
        }

        //计算纬度B处纬度圈上的地球表面积F(B)

        internal static double Isosqare_F(double latitude)//正常椭球
         {


            //e 为椭球体的第一偏心率
            double temp;

            temp = Degree_to_arc(latitude);
            double temp1;
            temp1 = e * Math.Sin(temp);

            double temp2 = temp1 * temp1;
            // At latitude 0 both terms are 0 (sin 0 and log 1), so F = 0; the final factor scales
            // the result by 1e-6.
            return a * a * (1 - e2) * (0.5 * Math.Sin(temp) / (1 - temp2) + 0.25 / e * Math.Log((1 + temp1) / (1 - temp1))) * (0.000001);
        }

        //已知纬度圈上的地球面积反求纬度B

        internal static double Isosqare_B(double F)
        {
            double temp;

            // Uses a fixed divisor and fixed series coefficients rather than values from
            // InitDatum; F = 0 gives 0.
            temp = Math.Asin(F / 40591120.14123);

            return Arc_to_degree(temp + 0.0022388876665 * Math.Sin(2 * temp) + 2.8823802e-6 * Math.Sin(4 * temp) + 5.07852e-9 * Math.Sin(6 * temp) + 1.198e-11 * Math.Sin(8 * temp));
        }


        internal static SphereZA Sphere_za(SphereBL g)
        {
            SphereZA re = new SphereZA();
            // When the longitude matches the centre, A1 would be exactly 0, and when both
            // coordinates match, A2 would be too. A 3e-7 degree nudge avoids those zeros. For them
            // none of the quadrant branches below runs, and re is returned without z or a being
            // set.
            if (g.latitude == g.central_latitude)
            {
                g.latitude += 3e-7;
            }
            if (g.longitude == g.central_longitude)
            { g.longitude += 3e-7; }

            double central_lat = Degree_to_arc(g.central_latitude);
            double central_lon = Degree_to_arc(g.central_longitude);
            double latitude = Degree_to_arc(g.latitude);
            double longitude = Degree_to_arc(g.longitude);

            double cosB = Math.Cos(latitude);
            double cosB0 = Math.Cos(central_lat);
            double sinB = Math.Sin(latitude);
            double sinB0 = Math.Sin(central_lat);
            double cdl = Math.Cos(longitude - central_lon);
            double sdl = Math.Sin(longitude - central_lon);
            // Spherical law of cosines for the angular distance, which is returned as z =
            // acos(cosZ) in degrees.
            double cosZ = sinB * sinB0 + cosB * cosB0 * cdl;

            // A1 and A2 are the east and north parts of the direction from the centre, and A1/A2
            // is the tangent of the azimuth.
            double A1 = cosB * sdl;
            double A2 = sinB * cosB0 - cosB * sinB0 * cdl;
            double sinA = A1 / A2;
            // The branches add 0, π or 2π by the signs of A1 and A2, so the azimuth lands in 0–360
            // degrees. For example A1 > 0 and A2 < 0 give π plus a negative atan, which lies
            // between 90 and 180.
            if ((A1 > 0) && (A2 > 0)) { re.z = Arc_to_degree(Math.Acos(cosZ)); re.a = Arc_to_degree((Math.Atan(sinA))); }

            else if ((A1 > 0) && (A2 < 0)) { re.z = Arc_to_degree(Math.Acos(cosZ)); re.a = Arc_to_degree((Math.PI + Math.Atan(sinA))); }

            else if ((A1 < 0) && (A2 < 0)) { re.z = Arc_to_degree(Math.Acos(cosZ)); re.a = Arc_to_degree((Math.PI + Math.Atan(sinA))); }

            else if ((A1 < 0) && (A2 > 0)) { re.z = Arc_to_degree(Math.Acos(cosZ)); re.a = Arc_to_degree((2 * Math.PI + Math.Atan(sinA))); }

            return re;
        }

    }

}
