/*
 * Holds a feature's string attributes and a geometry; attributes starts null, geometry starts as a
 * new instance.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralrarix.ToolLib
{
    class EsriJsonFeature:GeoJsonFeatureBase
    {
        public String[] attributes;
        public EsriJsonGeometry geometry = new EsriJsonGeometry();
    }
}
