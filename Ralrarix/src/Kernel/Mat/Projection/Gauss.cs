/*
 * Implements Gauss-Krüger series. UTM_xy maps latitude/longitude to planar values, and Gauss_bl
 * and UTM_bl map planar values back to a latitude and a longitude measured from the central
 * meridian. All three read the ellipsoid from the static Sqf fields, so InitDatum must have run
 * first. Planar values cross the boundary divided by 1000. UTM_xy and UTM_bl apply the 0.9996
 * factor and the 500000 offset, while Gauss_bl applies only the offset.
 */
using System;

namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 高斯投影
    /// </summary>
    class Gauss
    {
        //反向投影--高斯-克吕格投影反算公式
        internal Gauss()
        {
        }

        /// <summary>
        /// Inverse series around the footpoint latitude. Bf comes from the meridian arc x, then
        /// even powers of X correct the latitude and odd powers give the longitude.
        /// </summary>
        internal static PRJBL Gauss_bl(GAUBL P)
        {
            PRJBL PRJ;
            PRJ = new PRJBL();

            double X, L0;

            double xx = P.x * 1000;
            X = P.y * 1000 - 500000;
            // With the longitude origin at zero, PRJ.L is the offset from the central meridian;
            // callers add the meridian themselves.
            L0 = 0;
            L0 = Sqf.Degree_to_arc(L0);
            // Isodistance_B returns degrees, which N_latitude also expects. Bf is turned into
            // radians only after Nf is found.
            double    Bf = Sqf.Isodistance_B(xx);
            double Nf = Sqf.N_latitude(Bf);//计算卯酉圈曲率半径

            double Nf2 = Nf * Nf;
            double Nf3 = Nf * Nf2;
            double Nf4 = Nf2 * Nf2;
            double Nf5 = Nf2 * Nf3;
            double Nf6 = Nf2 * Nf4;
            Bf = Sqf.Degree_to_arc(Bf);
            double cosBf = Math.Cos(Bf);
            double tgBf = Math.Tan(Bf);
            double tg2Bf = tgBf * tgBf;
            double tg4Bf = tg2Bf * tg2Bf;
            double nf2 = Sqf.e2 / (1 - Sqf.e2) * cosBf * cosBf;//计算ηf的平方
            double nf4 = nf2 * nf2;

            double a1 = 0.5 / Nf2 * tgBf * (-1 - nf2);
            double a2 = 1.0 / 24 / Nf4 * tgBf * (5 + 3 * tg2Bf + 6 * nf2 - 6 * tg2Bf * nf2 - 3 * nf4 - 9 * tg2Bf * nf4);
            double a3 = 1.0 / 720 / Nf6 * tgBf * (-61 - 90 * tg2Bf - 45 * tg4Bf - 107 * nf2 + 162 * tg2Bf * nf2 + 45 * tg4Bf * nf2);
            double a0 = 1.0 / (Nf * cosBf);
            double a5 = -1.0 / 6 / Nf3 / cosBf * (1 + 2 * tg2Bf + nf2);
            double a6 = 1.0 / 120 / Nf5 / cosBf * (5 + 28 * tg2Bf + 24 * tg4Bf + 6 * nf2 + 8 * tg2Bf * nf2);
            double x2 = X * X;
            double x3 = x2 * X;
            double x4 = X * x3;
            double x5 = x2 * x3;
            double x6 = x3 * x3;
            // On the central meridian X = 0, so B1 = 0, the longitude offset is 0 and the latitude
            // equals the footpoint latitude.
            double B1 = a0 * X + a5 * x3 + a6 * x5;
            PRJ.B = Sqf.Arc_to_degree(Bf + a1 * x2 + a2 * x4 + a3 * x6);
            PRJ.L = Sqf.Arc_to_degree(B1 + L0);
            return PRJ;
        }


        /// <summary>
        /// Takes latitude and longitude in degrees. When longitude equals central_longitude, h = 0,
        /// so the result is the scaled meridian arc in x and exactly 500 (500000/1000) in y.
        /// </summary>
        internal static PRJXY UTM_xy(GAUXY P)
        {
            double l0, Bf, L, L0, C0, C1;
            PRJXY result;
            result = new PRJXY();

            C0 = 0;
            C1 = 0;
            Bf = 0;
            L = 0;

            double N = Sqf.N_latitude(P.latitude);//计算法线长度
            // Meridian arc from the equator. It is 0 at latitude 0, and 0 at every latitude if
            // InitDatum has not set the series coefficients.
            double M = Sqf.Isodistance_S(P.latitude);//计算等量纬度弧长

            l0 = (P.central_longitude + P.zone_width / 2.0) / P.zone_width;

            L = Sqf.Degree_to_arc(P.longitude);
            Bf = Sqf.Degree_to_arc(P.latitude);
            L0 = Sqf.Degree_to_arc(P.central_longitude);
            C0 = (L - L0);
            C1 = C0 * C0 * C0;

            double cosBf = Math.Cos(Bf);
            double sinBf = Math.Sin(Bf);
            double tgBf = Math.Tan(Bf);
            double tg2Bf = tgBf * tgBf;
            double tg4Bf = tg2Bf * tg2Bf;
            double tg6Bf = tg4Bf * tg2Bf;
            double n2 = Sqf.e2 * cosBf * cosBf;
            double n4 = n2 * n2;

            double A2 = 0.5 * N * tgBf;
            double A4 = 1.0 / 24 * N * tgBf * (5 - tg2Bf + 9 * n2 + 4 * n4);
            double A6 = 1.0 / 720 * N * tgBf * (61 - 58 * tg2Bf + tg4Bf + 270 * n2 - 330 * tg2Bf * n2);
            double A8 = N;
            double B1 = 1.0 / 6 * N * (1 - tg2Bf + n2);
            double B3 = 1.0 / 120 * N * (5 - 18 * tg2Bf + tg4Bf + 14 * n2 - 58 * tg2Bf * n2);
            double B5 = 1.0 / 5040 * N * (61 - 479 * tg2Bf + 179 * tg4Bf - tg6Bf);

            // h is the longitude difference scaled by cos B. X1 collects the even powers and Y1
            // the odd ones.
            double h = cosBf * C0;
            double h2 = h * h;
            double h3 = h2 * h;
            double h4 = h3 * h;
            double h5 = h2 * h3;
            double h6 = h3 * h3;
            double h7 = h6 * h;
            double X1 = M + A2 * h2 + A4 * h4 + A6 * h6;
            double Y1 = A8 * h + B1 * h3 + B3 * h5 + B5 * h7;
            double Y = Y1 * 0.9996 + 500000.0;
            double X = X1 * 0.9996;
            // Divided by 1000 on the way out; Forward multiplies it back.
            result.x = X / 1000;
            result.y = Y / 1000;
            return result;
        }

        internal static PRJBL UTM_bl(GAUBL P)
        {
            PRJBL PRJ;
            PRJ = new PRJBL();
            double X, L0;

            // Undoes UTM_xy: multiply by 1000, remove the 500000 offset and divide by 0.9996. For
            // example P = (0, 500) gives xx = 0 and X = 0, so Bf = 0 and the result is latitude 0,
            // longitude 0.
            double xx = P.x * 1000  / 0.9996;
            X = (P.y * 1000 - 500000) / 0.9996;
            L0 = 0;
            L0 = Sqf.Degree_to_arc(L0);
            // The same footpoint series as Gauss_bl; the two methods differ only in the scaling
            // above.
            double Bf = Sqf.Isodistance_B(xx);
            double Nf = Sqf.N_latitude(Bf);//计算卯酉圈曲率半径

            double Nf2 = Nf * Nf;
            double Nf3 = Nf * Nf2;
            double Nf4 = Nf2 * Nf2;
            double Nf5 = Nf2 * Nf3;
            double Nf6 = Nf2 * Nf4;
            Bf = Sqf.Degree_to_arc(Bf);
            double cosBf = Math.Cos(Bf);
            double tgBf = Math.Tan(Bf);
            double tg2Bf = tgBf * tgBf;
            double tg4Bf = tg2Bf * tg2Bf;
            double nf2 = Sqf.e2 / (1 - Sqf.e2) * cosBf * cosBf;//计算ηf的平方
            double nf4 = nf2 * nf2;

            double a1 = 0.5 / Nf2 * tgBf * (-1 - nf2);
            double a2 = 1.0 / 24 / Nf4 * tgBf * (5 + 3 * tg2Bf + 6 * nf2 - 6 * tg2Bf * nf2 - 3 * nf4 - 9 * tg2Bf * nf4);
            double a3 = 1.0 / 720 / Nf6 * tgBf * (-61 - 90 * tg2Bf - 45 * tg4Bf - 107 * nf2 + 162 * tg2Bf * nf2 + 45 * tg4Bf * nf2);
            double a0 = 1.0 / (Nf * cosBf);
            double a5 = -1.0 / 6 / Nf3 / cosBf * (1 + 2 * tg2Bf + nf2);
            double a6 = 1.0 / 120 / Nf5 / cosBf * (5 + 28 * tg2Bf + 24 * tg4Bf + 6 * nf2 + 8 * tg2Bf * nf2);
            double x2 = X * X;
            double x3 = x2 * X;
            double x4 = X * x3;
            double x5 = x2 * x3;
            double x6 = x3 * x3;
            double B1 = a0 * X + a5 * x3 + a6 * x5;
            PRJ.B = Sqf.Arc_to_degree(Bf + a1 * x2 + a2 * x4 + a3 * x6);
            PRJ.L = Sqf.Arc_to_degree(B1 + L0);
            return PRJ;
        }



    }//class Gauss
}
