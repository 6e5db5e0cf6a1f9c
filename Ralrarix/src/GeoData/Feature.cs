/*
 * Feature pairs a geometry with a name, id, template string and an editable attribute row. Its
 * number is copied from the geometry when it is built, and its topology numbers are read and
 * written straight through to that geometry.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Ralrarix.Database;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData
{
    public class Feature : ImmutableNoObject, INameObject
    {
        public readonly Geometry Geometry;
        public string Name { get; set; }
        public string Id { get; set; }
        public List<int> TopoNos { get { return Geometry.TopoNos; } set { Geometry.TopoNos = value; } }

        public string Template = "";
        public DataRowEdit Attrs;

        public Feature(Geometry geometry)
        {
            Geometry = geometry;

            if (geometry != null)
            {
                No = geometry.No;
            }
        }

        public static Feature CreateFromClone(Feature srcFeature)
        {
            var feature = new Feature(Geometry.CreateFromClone(srcFeature.Geometry));
            feature.No = srcFeature.No;
            feature.Name = srcFeature.Name;
            feature.Id = srcFeature.Id;
            feature.Template = srcFeature.Template;
            // Setting TopoNos writes a fresh copy of the list onto the cloned geometry, so the
            // clone and the source never share one list; a null source Attrs leaves the clone's
            // Attrs null.
            feature.TopoNos = new List<int>(srcFeature.TopoNos);
            if (srcFeature.Attrs != null)
            {
                feature.Attrs = DataRowEdit.CreateFromDataRow(srcFeature.Attrs, false);
            }
            return feature;
        }
    }
}
