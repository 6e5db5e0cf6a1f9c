/*
 * Provides spherical azimuthal projections around a fixed centre. OrientXY maps latitude/longitude
 * to planar x and y, and OrientBL maps x and y back. Each public method passes a delegate holding
 * its radial law, either the distance p from the origin for an angular distance Z or its inverse.
 * CalcXY and CalcBL do the shared azimuth and spherical trigonometry. x runs along azimuth zero
 * (toward the pole) and y along azimuth 90 degrees. The p, Z and A fields are scratch values
 * overwritten by every call, and results leave only through the out parameters.
 */
using System;
namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 再计算每个点时都先求出p和A，然后再计算x和y
    /// 球面方位投影均以投影坐标系原点为观测视点，球心O与观测视点的连线为视觉中心轴，视觉中心轴指向投影中心，
    /// 视点可以是地表任意一点。投影平面与视觉中心轴垂直，因此在投影平面上的投影中心也就是投影平面与视中心轴
    /// 的交点。绘图时，一般将投影中心设在投影坐标系原点上
    /// </summary>
    internal class OrientXY
    {

        private SphereBL sphereBL;
        private SphereZA sphereZA;
        private double p, Z, A;
        private double radius;
        private double central_latitude, central_longitude;
        public OrientXY(double central_latitude, double central_longitude, double radius)
        {
            this.central_latitude = central_latitude;
            this.central_longitude = central_longitude;
            this.sphereBL.central_latitude = central_latitude;
            this.sphereBL.central_longitude = central_longitude;
            this.radius = radius;
        }

        private bool CalcXY(double longitude, double latitude,
            out double x, out double y,DelegateCalcP calcP)
        {
            // Only an exact match takes this shortcut. A point that shares just one coordinate
            // with the centre goes through Sphere_za, which nudges that coordinate.
            if (this.central_latitude == latitude && this.central_longitude == longitude)
            {
                x = 0;
                y = 0;
                return true;
            }
            // Polar aspect: the zenith distance is 90 minus latitude and the azimuth follows from
            // the longitude difference to the centre; calcP gives the spacing of the projection.
            if (this.central_latitude == 90)
            {
                Z = (Sqf.Degree_to_arc(90) - Sqf.Degree_to_arc(latitude));
                // The azimuth is π minus the longitude difference, so a point on the centre
                // meridian gets A = π, which gives x = −p and y = 0.
                A = Math.PI - Sqf.Degree_to_arc(longitude - this.central_longitude);
                p = calcP(this.radius, Z);
                x = p * Math.Cos(A);
                y = p * Math.Sin(A);
                return true;
            }
            // sphereBL keeps the centre from the constructor; only the target point is overwritten
            // on each call.
            this.sphereBL.latitude = latitude;
            this.sphereBL.longitude = longitude;
            // Sphere_za returns zenith distance and azimuth in degrees; they are converted to
            // radians here, before calcP and the trigonometry.
            this.sphereZA = Sqf.Sphere_za(this.sphereBL);
            Z = Sqf.Degree_to_arc(sphereZA.z);
            A = Sqf.Degree_to_arc(sphereZA.a);

            p = calcP(this.radius,Z);
            x = p * Math.Cos(A);
            y = p * Math.Sin(A);
            return true;
        }


        private double IsoangleCalcP(double radius, double Z)
        {
            // Same law as PingsheCalcP: Z = 90° gives p = 2R·tan 45° = 2R.
            return 2 * radius * Math.Tan(Z * 0.5);
        }
        //投射到与球心相切的平面上
        public bool Isoangle_xy(double longitude, double latitude,
        out double x, out double y)
        {
            return CalcXY(longitude, latitude, out x, out y, IsoangleCalcP);
        }

        private double IsodistanceCalcP(double radius, double Z)
        {
            // p grows linearly with Z: for R = 6378137 and Z = π/2, p ≈ 10018754.
            return radius * Z;
        }
        //等距方位投影：投影后的点是反映等角线的面距相等
        //投射到与球面相切的圆柱面上，把圆柱面沿垂直边线剪开，展为平面。
        public bool Isodistance_xy(double longitude, double latitude,
        out double x, out double y)
        {
            return CalcXY(longitude, latitude, out x, out y, IsodistanceCalcP);
        }

        private double IsosquareCalcP(double radius, double Z)
        {
            // p grows with Z up to its maximum of 2R at Z = π, the point opposite the centre.
            return 2 * radius * Math.Sin(Z * 0.5);
        }
        //投射到与球面相切的圆柱面上，把圆柱面沿垂直边线剪开，展为平面。
        public bool Isosqare_xy(double longitude, double latitude, out double x, out double y)
        {
            return CalcXY(longitude, latitude, out x, out y, IsosquareCalcP);
        }

        private double RiguiCalcP(double radius, double Z)
        {
            // tan Z diverges as Z nears 90°, so points near a quarter circle from the centre map
            // to very large p.
            return radius * Math.Tan(Z);
        }

        //用于表示的规范情况下，各种投影变量如何计算 
        private bool Rigui_xy(double longitude, double latitude,
        out double x, out double y)
        {
            return CalcXY(longitude, latitude, out x, out y, RiguiCalcP);
        }

        private double ZhengsheCalcP(double radius, double Z)
        {
            // sin Z peaks at Z = 90°, so p never exceeds R, and points beyond a quarter circle
            // fold back inside.
            return radius * Math.Sin(Z);
        }
        //投射到与地球相切的平面上
        public bool Zhengshe_xy(double longitude, double latitude,
        out double x, out double y)
        {
            return CalcXY(longitude, latitude, out x, out y, ZhengsheCalcP);
        }

        private double PingsheCalcP(double radius, double Z)
        {
            return 2 * radius * Math.Tan(Z * 0.5);
        }
        //投射到与地球相切的平面上
        public bool Pingshe_xy(double longitude, double latitude,
        out double x, out double y)
        {
            return CalcXY(longitude, latitude, out x, out y, PingsheCalcP);
        }
    }//class OrientXY



    /// <summary>
    /// 投影计算
    /// 由三角学知识可知: 
    //右图中，已知：φ0、λ0、x、y，
    //求 φ、λ ；
    //小于90°；p为X-Y坐标系中的P到InterSect的距离，
    //且有p**2=x**2+y**2 ；
    //而p和Z之间的关系则为：
    //球面方位投影有如下三种投影形式，每一种方式都有独特的投影方法，因此每一种方式的约束方程也不一样。
    //一 、等距方位投影
    /// </summary>
    internal class OrientBL
    {
        private double p, Z, A, sinB, tgL;
        private double B0, L0;
        private double radius;
        private double central_latitude, central_longitude;
        public OrientBL(double central_latitude, double central_longitude, double radius)
        {
            this.central_latitude = central_latitude;
            this.central_longitude = central_longitude;
            this.radius = radius;
            // The centre is kept in radians for the trigonometry and in degrees for the origin
            // shortcut in CalcBL.
            B0 = Sqf.Degree_to_arc(central_latitude);
            L0 = Sqf.Degree_to_arc(central_longitude);
        }

        private bool CalcBL(double x, double y,
            out double B, out double L, DelegateCalcZ calcZ)
        {
            if (0 == x && 0 == y)
            {
                B = this.central_latitude;
                L = this.central_longitude;
                return true;
            }
            // Radial distance from the origin; calcZ turns it into the angular distance Z from the
            // centre.
            p = Math.Sqrt(x * x + y * y);

            // The arcsine forms keep their own ranges, since Asin(p/r) needs p ≤ r and
            // 2·Asin(p/2r) needs p ≤ 2r.
            // When x is 0 and y is not, y/x is ±infinity and Atan returns ±π/2. The x < 0 step
            // extends the result to the left half-plane.
            A = Math.Atan(y / x);

            if (x < 0)
            {
                A = Math.PI + A;
            }

            Z = calcZ(radius, p);


            double sinB0 = Math.Sin(B0);
            double cosB0 = Math.Cos(B0);
            double cosZ = Math.Cos(Z);
            double sinZ = Math.Sin(Z);
            double cosA = Math.Cos(A);
            double sinA = Math.Sin(A);


            // Spherical law of cosines for the latitude. With centre (0,0), Z = π/2 and A = 0 it
            // gives sinB = 1, so B = 90. With A = π/2 it gives sinB = 0, and Atan2(1, 0) = π/2
            // then makes L = 90.
            this.sinB = sinB0 * cosZ + cosB0 * sinZ * cosA;
            this.tgL = (sinZ * sinA) / (cosB0 * cosZ - sinB0 * sinZ * cosA);

            B = Sqf.Arc_to_degree(Math.Asin(sinB));
            // Atan2 keeps the quadrant, so points more than 90 degrees of longitude from the
            // centre keep their side.
            L = Sqf.Arc_to_degree(L0 + Math.Atan2(sinZ * sinA, cosB0 * cosZ - sinB0 * sinZ * cosA));
            return true;
        }

        private double IsoangleCalcZ(double radius, double p)
        {
            // Inverse of 2R·tan(Z/2): p = 2R gives Z = 2·atan 1 = π/2.
            return 2 * Math.Atan(p * 0.5 / radius);
        }
        //投射到与球心相切的平面上
        public bool Isoangle_bl(double x, double y,
        out double B, out double L)
        {
            return CalcBL(x, y, out B, out L, IsoangleCalcZ);
        }

        private double IsodistanceCalcZ(double radius, double p)
        {
            // Inverse of the linear law: Z is p/R radians.
            return p / radius;
        }
        //投射到与球面相切的圆柱面上，把圆柱面沿垂直边线剪开，展为平面。
        public bool Isodistance_bl(double x, double y,
        out double B, out double L)
        {
            return CalcBL(x, y, out B, out L, IsodistanceCalcZ);
        }

        private double IsosqareCalcZ(double radius, double p)
        {
            // The clamp maps any p beyond 2R to Z = π, the point opposite the centre.
            return 2 * Math.Asin(Math.Min(p * 0.5 / radius, 1.0));
        }

        //等距方位投影：投影后的点是反映等角线的面距相等
        //投射到与球面相切的圆柱面上，把圆柱面沿垂直边线剪开，展为平面。
        public bool Isosqare_bl(double x, double y, out double B, out double L)
        {
            return CalcBL(x, y, out B, out L, IsosqareCalcZ);
        }


        private double RiguiCalcZ(double radius, double p)
        {

            // Inverse of R·tan Z; Z stays below π/2 for every finite p.
            return Math.Atan(p / radius);
        }

        //用于表示的规范情况下，各种投影变量如何计算 
        public  bool Rigui_bl(double x, double y,out double B, out double L)
        {
            return CalcBL(x, y, out B, out L, RiguiCalcZ);
        }

        //投射到与球面相切的圆柱面上，把圆柱面沿垂直边线剪开，展为平面。
        private double ZhengsheCalcZ(double radius, double p)
        {
            // The clamp maps any p beyond R to Z = π/2, the rim of the hemisphere around the
            // centre.
            return Math.Asin(Math.Min(p / radius, 1.0));
        }

        //正射方位投影：把地球想象为透明球体，以无穷远处哦一点对球体进行正投影，
        //将球面上物体的影像投到与球面相切的平面上。
        public bool Zhengshe_bl(double x, double y, out double B, out double L)
        {
            return CalcBL(x, y, out B, out L, ZhengsheCalcZ);
        }

        private double PingsheCalcZ(double radius, double p)
        {
            return 2.0 * Math.Atan(p * 0.5 / radius);
        }
        //投射到与地球相切的平面上
        private bool Pingshe_bl(double x, double y, out double B, out double L)
        {
            return CalcBL(x, y, out B, out L, PingsheCalcZ);
        }


    }
}
