/*
 * A standalone topology line holding a key, start and end node keys, and an array of 3D points.
 * The points constructor and CopyFrom store a copy made by MemoryHelper.CloneArray, while the
 * Points3 setter stores the array it is given.
 */
using System.Windows;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData.Topology
{
    public class TopoLine : ImmutableNoObject, ITopoLine, ICopyableNoObject<TopoLine>
    {
        public int Start { get; set; }

        public int End { get; set; }

        private Point3[] _points;

        public Point3[] Points3
        {
            get
            {
                return _points;
            }

            set
            {
                _points = value;
            }
        }

        public Point[] Points
        {
            // Builds a new 2D array from the 3D points on every read.
            get { return Point3.ToPointArray(_points).ToArray(); }
        }

        public TopoLine()
        {
        }

        public TopoLine(Point3[] points)
        {
            this.Points3 = MemoryHelper.CloneArray<Point3>(points);
        }

        #region ITopoLine Members

        public GeoType GeoType
        {
            get { return GeoType.LineString; }
        }
        #endregion

        #region ICopyableNoObject<TopoLine> Members

        public void CopyFrom(TopoLine src)
        {
            // The key is copied as well, so a clone keeps its source's No.
            this.No = src.No;
            this.Start = src.Start;
            this.End = src.End;
            this.Points3 = MemoryHelper.CloneArray<Point3>(src.Points3);
        }

        #endregion

        #region ICloneableNoObject Members

        public virtual object CreateFromClone()
        {
            TopoLine newObj = new TopoLine();

            newObj.CopyFrom(this);

            return newObj;
        }
        #endregion
    }
}
