/*
 * Reads one geometry file into an in-memory feature store and prints each part's measure and
 * buffer area. It collects those figures as DataRowEdit rows, which are written out only when
 * RALRARIX_ODBC holds a connection string. Any exception ends the run with a message on stderr and
 * exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Windows;
using Ralrarix.Database;
using Ralrarix.Database.Memory;
using Ralrarix.GeoData;
using Ralrarix.GeoData.Exchange;
using Ralrarix.Kernel;

namespace RalrarixExample
{
    /// <summary>
    /// The README's example for the library parts: imports a .shp or .mif (002) into a memory feature
    /// database (002), prints each feature's length or area on the sphere and the area of a buffer
    /// around it (001 EarthMath over 007), and with RALRARIX_ODBC set adds the figures to a table (005).
    /// </summary>
    static class Program
    {
        private const double BufferRadius = 10; //缓冲半径（米）
        private const string TableName = "ralrarix_example";

        static int Main(string[] args)
        {
            try
            {
                // With no argument the path is empty, and File.Exists rejects it, so one error
                // covers both cases.
                string file = args.Length > 0 ? args[0] : "";
                if (!File.Exists(file))
                    throw new FileNotFoundException("no such file: " + file);
                var geometries = new List<Geometry>();
                int coordType;
                // The extension test ignores case, so .MIF also picks MifImport; any other
                // extension goes to ShpImport.
                bool read = Path.GetExtension(file).ToLower() == ".mif"
                    ? new MifImport().ReadGeoData(file, geometries, out coordType)
                    : new ShpImport().ReadGeoData(file, geometries);
                // A failed read and a file without features both end the run through the catch
                // block.
                if (!read || geometries.Count == 0)
                    throw new InvalidDataException("no features read from " + file);

                // 内存要素库的一个要素只存一个部分，多部分几何按部分存入
                var db = new MemoryFeatureDatabase("example");
                db.CreateFeatureStorage("features", "", false);
                IFeatureStorage storage = db.GetFeatureStorage("features");
                // A null SubGeometries marks a single-part geometry, which is stored as its own
                // only part.
                foreach (var geometry in geometries)
                    foreach (var part in geometry.SubGeometries ?? new[] { geometry })
                        storage.Add(new Feature(part));

                var rows = new List<DataRowEdit>();
                foreach (var feature in storage.Search("", null, null))
                {
                    Point[] points = feature.Geometry.Points;
                    GeoType type = feature.Geometry.GeoType;
                    // Polygons report an area and all other types a length, so the measure column
                    // mixes the two.
                    double measure = type == GeoType.Polygon ? EarthMath.CalcArea(points) : EarthMath.CalcLength(points);
                    // A single point always takes BufferPoint, whatever its type; polygons use
                    // BufferPoly and everything else uses Buffer.
                    Point[] buffer = points.Length == 1 ? EarthMath.BufferPoint(points[0], BufferRadius)
                        : type == GeoType.Polygon ? EarthMath.BufferPoly(points, BufferRadius) : EarthMath.Buffer(points, BufferRadius);
                    Console.WriteLine("{0}\t{1}\t{2:F1}\t{3:F1}", feature.No, type, measure, EarthMath.CalcArea(buffer));
                    var row = new DataRowEdit(new List<string> { "no", "type", "measure" });
                    row["no"] = feature.No;
                    row["type"] = type.ToString();
                    row["measure"] = measure;
                    rows.Add(row);
                }
                string connectionString = Environment.GetEnvironmentVariable("RALRARIX_ODBC");
                if (!string.IsNullOrEmpty(connectionString))
                {
                    // The using block closes the connection even when table creation or insertion
                    // throws, and the catch below still handles the error.
                    using (var connection = new OdbcConnection(connectionString))
                    {
                        connection.Open();
                        var database = new DbDatabase(new OdbcDbSystem(connection));
                        database.CreateTable(TableName, "no int, type varchar(32), measure float", null);
                        database.AddRows(TableName, rows);
                        Console.WriteLine("{0}: {1} rows", TableName, DbRowHelper.GetRowCount(database.DbSystem, TableName, SqlStringHelper.WhereTrue));
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }
    }
}
