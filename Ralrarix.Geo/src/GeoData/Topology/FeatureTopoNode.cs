/*
 * Presents a Feature holding a point geometry as a topology node. The node's key is the feature's
 * No, its position is the geometry's position, and its attached line keys are the feature's
 * TopoNos list itself. CreateFromFeature and the Feature setter keep the given feature, while
 * CopyFrom and CreateFromClone take Feature.CreateFromClone of it.
 */
using System.Collections.Generic;
using System.Windows;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData.Topology
{
    public class FeatureTopoNode : ITopoNode, ICopyableNoObject<FeatureTopoNode>
    {
        public FeatureTopoNode()
        {
            _feature = new Feature(Geometry.CreateFromPoint3(new Point3()));
        }

        #region promotion

        /// <summary>
        /// Keeps the given feature itself, replacing the default point feature the constructor
        /// made.
        /// </summary>
        public static FeatureTopoNode CreateFromFeature(Feature feature)
        {
            return new FeatureTopoNode() { _feature = feature };
        }

        public static FeatureTopoNode CreateFromPoint(Point3 point)
        {
            return new FeatureTopoNode() { _feature = new Feature(Geometry.CreateFromPoint3(point)) };
        }
        #endregion

        private Feature _feature;

        public Feature Feature
        {
            get { return _feature; }
            // A null value is ignored, and the current feature stays.
            set {
                if (value != null)
                    _feature = value;
            }
        }

        public GeoType GeoType
        {
            get { return GeoType.Point; }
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

        public Point3 Position3
        {
            get
            {
                return _feature.Geometry.Position3;
            }
            set
            {
                // Writes straight into the wrapped feature's geometry.
                _feature.Geometry.UpdateFromPoint3(value);
            }
        }

        public Point Position
        {
            get
            {
                return _feature.Geometry.Position;
            }
        }

        public List<int> LineNos
        {
            get 
            { 
                // Returns the feature's own list, so adding or removing keys here changes the
                // feature.
                return _feature.TopoNos;
            }
        }

        #region ICopyableNoObject<FeatureTopoNode> Members

        public void CopyFrom(FeatureTopoNode src)
        {
            _feature = Feature.CreateFromClone(src._feature);
        }
        #endregion

        #region ICloneableNoObject Members

        public virtual object CreateFromClone()
        {
            FeatureTopoNode newObj = new FeatureTopoNode();

            newObj.CopyFrom(this);

            return newObj;
        }
        #endregion

        /// <summary>
        /// Returns Feature.CreateFromClone of each node's feature, in list order.
        /// </summary>
        public static List<Feature> CloneFeatures(List<FeatureTopoNode> nodes)
        {
            List<Feature> features = new List<Feature>();

            foreach (FeatureTopoNode node in nodes)
                features.Add(Feature.CreateFromClone(node.Feature));

            return features;
        }
    }
}
