/*
 * Presents a Feature as a topology line. The line's key is the feature's No, its end-node keys are
 * the first two entries of the feature's TopoNos, and its points come from the feature's geometry.
 * CreateFromFeature and the Feature setter keep the given feature itself, so edits made through
 * this wrapper appear in that feature. CopyFrom and CreateFromClone work on
 * Feature.CreateFromClone of the source instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData.Topology
{
    public class FeatureTopoLine : ITopoLine, ICopyableNoObject<FeatureTopoLine>
    {
        /// <summary>
        /// The default constructor starts with an empty line-string feature, and the public setter
        /// refuses null.
        /// </summary>
        private Feature _feature;

        public FeatureTopoLine()
        {
            _feature = new Feature(Geometry.CreateFromPoint3Array(GeoType.LineString, new List<Point3>().ToArray()));
        }

        #region promotion

        /// <summary>
        /// Keeps the given feature itself; the initializer replaces the empty feature the
        /// constructor made.
        /// </summary>
        public static FeatureTopoLine CreateFromFeature(Feature feature)
        {
            return new FeatureTopoLine() { _feature = feature };
        }

        public static FeatureTopoLine CreateFromPoints(Point3[] points)
        {
            return new FeatureTopoLine() { _feature = new Feature(Geometry.CreateFromPoint3Array(GeoType.LineString, points)) };
        }

        /// <summary>
        /// Gives TopoNos at least two entries before Start or End writes by index. A missing or
        /// empty list becomes {0, 0}, a one-entry list gets 0 appended, and a longer list is left
        /// as it is.
        /// </summary>
        private void CheckTopoNos()
        {
            // 后面会使用到 Line的 TopoNos, 需要进行初始化

            if (_feature.TopoNos == null || _feature.TopoNos.Count <= 0)
            {
                _feature.TopoNos = new List<int>() { 0, 0 };
            }
            else if (_feature.TopoNos.Count == 1) // shp, 当前拓扑信息只有一个
                _feature.TopoNos.Add(0);
        }
        #endregion

        public Feature Feature
        {
            get { return _feature; }
            set
            {
                if (value != null)
                    _feature = value;
            }
        }

        public GeoType GeoType
        {
            get { return GeoType.LineString; }
        }

        public int No
        {
            get
            {
                return _feature.No;
            }
            set
            {
                _feature.No = value;
            }
        }

        public int Start
        {
            get
            {
                // Reading never creates the list; an empty list reads as 0.
                if (_feature.TopoNos.Count <= 0)
                    return 0;

                return _feature.TopoNos[0];
            }
            set
            {
                // CheckTopoNos runs first so that index 0 exists. For example, a null list becomes
                // {0, 0}, and then Start = 7 gives {7, 0}.
                CheckTopoNos();
                _feature.TopoNos[0] = value;
            }
        }

        public int End
        {
            get
            {
                // With fewer than two entries, End reads as 0, the same value CheckTopoNos would
                // pad in.
                if (_feature.TopoNos.Count <= 1)
                    return 0;

                return _feature.TopoNos[1];
            }
            set
            {
                CheckTopoNos();
                _feature.TopoNos[1] = value;
            }
        }

        public Point3[] Points3
        {
            get
            {
                // Fewer than two points read as null rather than as a short array.
                return _feature.Geometry.Points3 != null && _feature.Geometry.Points3.Length > 1 ? _feature.Geometry.Points3 : null;
            }

            set
            {
                // Arrays of fewer than two points are ignored, leaving the geometry unchanged.
                if ((value != null) && (value.Length > 1))
                    _feature.Geometry.UpdateFromPoint3Array(value);
            }
        }

        public Point[] Points
        {
            get
            {
                return _feature.Geometry.Points;
            }
        }

        #region ICopyableNoObject<FeatureTopoLine> Members

        /// <summary>
        /// Replaces the wrapped feature with Feature.CreateFromClone of the source's feature rather
        /// than sharing it.
        /// </summary>
        public void CopyFrom(FeatureTopoLine src)
        {
            _feature = Feature.CreateFromClone(src._feature);
        }

        #endregion

        #region ICloneableNoObject Members

        public virtual object CreateFromClone()
        {
            FeatureTopoLine newObj = new FeatureTopoLine();

            newObj.CopyFrom(this);

            return newObj;
        }
        #endregion


        /// <summary>
        /// Returns Feature.CreateFromClone of each line's feature, in list order.
        /// </summary>
        public static List<Feature> CloneFeatures(List<FeatureTopoLine> lines)
        {
            List<Feature> features = new List<Feature>();

            foreach (FeatureTopoLine line in lines)
            {
                features.Add(Feature.CreateFromClone(line.Feature));
            }

            return features;
        }
    }
}
