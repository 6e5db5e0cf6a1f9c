/*
 * Converts one geometry into an ESRI JSON feature for the base writer, projecting coordinates
 * through proj first. A point fills x and y, a polyline becomes one path and a polygon one ring.
 * Any other geometry type yields a feature whose coordinates are left unset.
 */
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Database;
using Ralrarix.GeoData;
using System.Windows;

namespace Ralrarix.ToolLib
{
    class EsriGeoJsonWriter:GeoJsonWriterBase
    {
        protected override GeoJsonFeatureBase ConvertOneFeature(Geometry geometry, DataRowEdit dataRow, IProjectionHelper proj = null)
        {
            var feature = new EsriJsonFeature();

            float[][] partialPoints = null;  //当为线和区时，这个数据会被使用，否则只填充点用X，Y

            switch (geometry.GeoType)
            {
                case GeoType.Point:
                    {
                        var p = ProjectPoint(geometry.Position, proj);
                        feature.geometry.x = (float)p.X;
                        feature.geometry.y = (float)p.Y;
                        break;
                    }
                case GeoType.Polyline:
                    // All points of the geometry form the single element of paths; multiple parts
                    // are not split out here.
                    partialPoints = ConvertPoints(ProjectPoints(geometry.Points, proj));
                    feature.geometry.paths = new List<float[][]> { partialPoints }.ToArray();
                    break;
                case GeoType.Polygon:
                    partialPoints = ConvertPoints(ProjectPoints(geometry.Points, proj));
                    // The polygon's point list is likewise wrapped as the only ring.
                    feature.geometry.rings = new List<float[][]> { partialPoints }.ToArray();
                    break;
                default:
                    //不支持转换的类型
                    break;
            }
            
            return feature;
        }
    }
}
