/*
 * Loads a DXF stream with DxfParser.Importer and returns the geometries of its entities, skipping
 * inserts and optionally keeping only the chosen layers.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ralrarix.GeoData.Exchange
{
    public class DxfImport
    {
        public List<Geometry> Import(StreamReader streamReader, List<string> layerNames)
        {
            var names = new HashSet<string>(layerNames);

            var parser = new DxfParser.Importer();
            parser.Load(streamReader);
            var result = new List<Geometry>();
            foreach (var entity in parser.FEntities.Entities)
            {
                if (entity is DxfParser.DxfInsert)
                    continue;
                // An empty layer list keeps every entity. Otherwise an entity needs a layer whose
                // name is in the set, so entities with no layer are dropped; null geometries are
                // skipped as well.
                if (names.Count <= 0 || (entity.Layer != null && names.Contains(entity.Layer.Name)))
                {
                    var geom = entity.GetGeometry();
                    if (geom != null)
                    {
                        result.Add(geom);
                    }
                }
            }
            return result;
        }

        public List<Geometry> Import(string fileName, List<string> layerNames)
        {
            // Opens the file with the system default encoding and passes the reader to the stream
            // overload.
            var reader = new StreamReader(fileName, Encoding.Default);
            return Import(reader, layerNames);
        }
    }
}
