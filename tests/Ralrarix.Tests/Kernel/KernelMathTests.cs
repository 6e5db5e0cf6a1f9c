/*
 * Checks plane intersection and line clipping, sphere distance, area and buffers, 3-D boxes, UTM
 * and azimuthal projections, sphere and quad-tree indexes, tile handles, and polygon clipping
 * against fixed numbers. Each test sets up coordinates whose expected result can be worked by
 * hand. Projections must first be set up with an Init call before Forward or Reverse.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Ext.MathLib.Interface;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Mat.Index;
using Ralrarix.Kernel.Mat.Projection;
using Xunit;

namespace Ralrarix.Tests.Kernel
{
    /// <summary>
    /// 001 Kernel and 007: plane and 3-D geometry, sphere measures, projections, spatial indexes, polygon clipping.
    /// </summary>
    public class KernelMathTests
    {
        [Fact]
        public void PlaneGeometry()
        {
            Point hit;
            // The horizontal segment from 0 to 2 and the vertical one at x=1 cross at (1,0). A
            // vertical at x=3 lies past the end, so the next call returns false.
            Assert.True(MathTool.IntersectSegment(0, 0, 2, 0, 1, -1, 1, 1, out hit));
            Assert.Equal(new Point(1, 0), hit);
            Assert.False(MathTool.IntersectSegment(0, 0, 2, 0, 3, -1, 3, 1, out hit));
            // The first segment is cut to x from 0 to 2 at y=1. The second runs along x=3, wholly
            // outside the rect, so only one part is left.
            List<Point[]> parts = MathTool.ClipLineByRect(new[] { new Point(-1, 1), new Point(3, 1), new Point(3, 3) }, new Rect(0, 0, 2, 2));
            Assert.Single(parts);
            Assert.Equal(new[] { new Point(0, 1), new Point(2, 1) }, parts[0]);
            // Takes the min and max over the points, giving a rect at (0,0) with width 3 and
            // height 4.
            Assert.Equal(new Rect(0, 0, 3, 4), MathTool.CalcRange(new[] { new Point(3, 0), new Point(0, 4) }));
        }

        [Fact]
        public void SphereMeasures()
        {
            // The test pins one degree of longitude along latitude 39 at about 86511 metres.
            Assert.Equal(86511, EarthMath.Distance(116, 39, 117, 39), 0);
            Assert.Equal(EarthMath.LatitudePerMeter(), EarthMath.LongitudePerMeter(90));
            var square = new[] { new Point(0, 0), new Point(0.01, 0), new Point(0.01, 0.01), new Point(0, 0.01) };
            // At the equator a 0.01-degree side is about 1113 m, so the square's area is close to
            // 1113 × 1113, which is about 1.239e6 m².
            Assert.InRange(EarthMath.CalcArea(square), 1.2385e6, 1.2395e6);
            Point[] buffer = EarthMath.BufferPoint(new Point(116, 39), 100);
            Assert.True(buffer.Length > 4);
            // The ring's points must lie about 100 m from the centre, within 1 m either way.
            Assert.InRange(EarthMath.DistancePP(new Point(116, 39), buffer[0]), 99, 101);
        }

        [Fact]
        public void BoxesIn3D()
        {
            // The union spans 0 to 3 on every axis, so its largest side is 3, it has 8 corners and
            // it holds the cube from 1 to 2.
            Box box = Box.Union(Box.CreateFromDouble(0, 0, 0, 1, 1, 1), Box.CreateFromDouble(2, 2, 2, 3, 3, 3));
            Assert.Equal(3, box.MaxSize);
            Assert.Equal(8, box.ToBoundingPoints().Length);
            Assert.True(box.Contains(Box.CreateFromDouble(1, 1, 1, 2, 2, 2)));
            Assert.Equal(5, Math3.CalcLength(new[] { new Point3(0, 0, 0), new Point3(3, 4, 0) }), 9);
        }

        [Fact]
        public void UtmForwardAndReverse()
        {
            var proj = new EarthProjection();
            // Sets central meridian 117 and zone width 6. This must come before Forward or
            // Reverse.
            Assert.True(proj.InitUTM(117, 6));
            double x, y, lat, lng;
            Assert.True(proj.Forward(30, 117.5, out x, out y));
            // A point half a degree east of the central meridian lands about 48 km east of the
            // 500000 false easting.
            Assert.Equal(548224.15, x, 1);
            Assert.Equal(3318890.55, y, 1);
            Assert.True(proj.Reverse(x, y, out lat, out lng));
            Assert.Equal(30, lat, 6);
            Assert.Equal(117.5, lng, 6);
        }

        [Fact]
        public void UtmWestOfGreenwich()
        {
            var proj = new EarthProjection();
            Assert.True(proj.InitUTM(-75, 6));
            double x, y;
            Assert.True(proj.Forward(40, -75, out x, out y));
            // On the central meridian the easting is exactly the false easting, and this test also
            // covers a negative longitude.
            Assert.Equal(500000, x, 1);
        }

        [Fact]
        public void AzimuthalReverseFarPoint()
        {
            var proj = new EarthProjection();
            Assert.True(proj.InitOrientProjection(ProjectionType.ISODISTANCE_XY, 0, 0));
            double lng, lat;
            // The distance R·2π/3 is one third of a great circle, 120 degrees of arc, along the x
            // axis from (0,0). That gives longitude 120 on the equator. The out arguments come
            // back as lng then lat.
            Assert.True(proj.ReverseOrient(EarthProjection.EarthRadius * Math.PI * 2 / 3, 0, out lng, out lat));
            Assert.Equal(0, lat, 6);
            Assert.Equal(120, lng, 6);
        }

        [Fact]
        public void ClipSegmentEnteringAtCorner()
        {
            // The segment enters through the corner (0,0) and stops inside at (1,1), so a single
            // part is kept.
            List<Point[]> parts = MathTool.ClipLineByRect(new[] { new Point(-1, -1), new Point(1, 1) }, new Rect(0, 0, 2, 2));
            Assert.Single(parts);
            Assert.Equal(new[] { new Point(0, 0), new Point(1, 1) }, parts[0]);
        }

        [Fact]
        public void SphereSearchWiderThanGroups()
        {
            var spheres = new SphereIndex<string>(1);
            spheres.AddToIndex("a", new Point3(0, 0, 0), 1);
            List<string> near;
            // The centre sits 2.5 from "a". That is within its radius 1 plus the search radius 2,
            // though the search reaches further than the index's size argument of 1.
            Assert.True(spheres.Search(new Point3(2.5, 0, 0), 2, out near));
            Assert.Equal(new List<string> { "a" }, near);
        }

        private class Item : IQuadTreeIndexable
        {
            public Rect Bounds { get; set; }
        }

        [Fact]
        public void SpatialIndexesAndTileKeys()
        {
            // Items are unit squares along the diagonal. The query square from 2.5 to 3.5 overlaps
            // only the ones at i=2 and i=3.
            var index = new QuadTreeIndex<Item>(new Point(0, 0), new Point(20, 20), 2);
            for (int i = 0; i < 10; i++)
            {
                index.Add(new Item { Bounds = new Rect(i, i, 1, 1) });
            }
            List<Item> found = index.Select(new Rect(2.5, 2.5, 1, 1));
            Assert.Equal(2, found.Count);

            var spheres = new SphereIndex<string>(1);
            spheres.AddToIndex("a", new Point3(0, 0, 0), 0.5);
            spheres.AddToIndex("b", new Point3(10, 0, 0), 0.5);
            List<string> near;
            Assert.True(spheres.Search(new Point3(0.2, 0, 0), 0.1, out near));
            Assert.Equal(new List<string> { "a" }, near);

            // The handle packs level, x index and y index, and each getter must return its own
            // part.
            Int64Handle handle = QuadTreeHandle.FormHandle(3, 5, 2);
            Assert.Equal(3, QuadTreeHandle.GetLevel(handle));
            Assert.Equal(5, QuadTreeHandle.GetXIndex(handle));
            Assert.Equal(2, QuadTreeHandle.GetYIndex(handle));
        }

        [Fact]
        public void PolygonClipAndBuffer()
        {
            var a = new[] { new Point(0, 0), new Point(2, 0), new Point(2, 2), new Point(0, 2) };
            var b = new[] { new Point(1, 1), new Point(3, 1), new Point(3, 3), new Point(1, 3) };
            List<Point[]> inter;
            // Two 2×2 squares offset by one give a single 1×1 overlap at (1,1).
            ClipperLibUtil.ClipPolygon(a, b, out inter);
            Assert.Single(inter);
            Assert.Equal(new Rect(1, 1, 1, 1), MathTool.CalcRange(inter[0]));
            Point[] around = EarthMath.Buffer(new[] { new Point(116, 39), new Point(116.01, 39) }, 50);
            Rect range = MathTool.CalcRange(around);
            // The 50 m buffer must stretch past both ends of the segment in longitude.
            Assert.True(range.Left < 116 && range.Right > 116.01);
        }
    }
}
