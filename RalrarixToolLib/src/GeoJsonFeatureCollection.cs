/*
 * Top-level GeoJSON FeatureCollection, with public fields that map straight to JSON members.
 */
using Newtonsoft.Json;

namespace Ralrarix.ToolLib
{
    class GeoJsonFeatureCollection
    {
        public string type = "FeatureCollection";
        public GeoJsonFeature[] features;
    }
}
