/*
 * Event arguments that carry an array of features through the typed event-argument base.
 */
using Ralrarix.GeoData;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Topology
{
    public class FeatureCollectionEvent : TypedEventArgs<Feature[]>
    {
        public FeatureCollectionEvent(Feature[] features)
            : base( features)
        {
        }
    }
}
