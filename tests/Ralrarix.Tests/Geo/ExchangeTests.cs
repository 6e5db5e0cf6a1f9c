/*
 * Checks the geodata exchange formats by writing files and reading them back. MIF/MID goes through
 * MifExport and MifImport. Shapefiles go through ShpExport and ShpImport, with a hand-built dBase
 * attribute file. DXF goes through DxfInfo and DxfImport. Small helpers build point arrays, dBase
 * files and DXF group text, and the shapefile test also writes binary files byte by byte to reach
 * record types the exporter does not produce. Two tests switch the thread culture to German, whose
 * decimal separator is a comma, and restore it in finally blocks so later tests see the old
 * culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using Ralrarix.Database;
using Ralrarix.GeoData;
using Ralrarix.GeoData.Exchange;
using Xunit;

namespace Ralrarix.Tests.Geo
{
    /// <summary>
    /// 002 jobs 4, 5 and 6: MIF/MID export and import, shapefile import/export, DXF.
    /// </summary>
    public class ExchangeTests
    {
        /// <summary>
        /// Turns a flat list x0, y0, x1, y1, ... into points; integer division drops an odd
        /// trailing value, so five values give two points.
        /// </summary>
        private static Point[] Pts(params double[] xy)
        {
            var pts = new Point[xy.Length / 2];
            for (int i = 0; i < pts.Length; i++)
                pts[i] = new Point(xy[2 * i], xy[2 * i + 1]);
            return pts;
        }

        [Fact]
        public void MifExportThenImportKeepsGeometryAndAttributes()
        {
            string mif = Path.Combine(GeoTestDirs.New("mif"), "roads.mif");
            // One geometry of each kind, paired by index with the three attribute rows built
            // below.
            var geos = new List<Geometry> {
                Geometry.CreateFromPoint(new Point(1.5, 2.5)),
                Geometry.CreateFromPointArray(GeoType.Line, Pts(0, 0, 10, 0, 10, 5)),
                Geometry.CreateFromPointArray(GeoType.Polygon, Pts(0, 0, 4, 0, 4, 3, 0, 3, 0, 0)) };
            var schemas = new List<FieldSchema> {
                FieldSchema.CreateFromDbType("ID", "integer"),
                FieldSchema.CreateFromDbType("NAME", "char(20)") };
            var rows = new List<IDbRowRead>();
            string[] names = { "well", "road", "lake" };
            for (int i = 0; i < 3; i++)
            {
                var row = DataRowEdit.CreateFromFieldSchemas(schemas);
                row["ID"] = i + 1;
                row["NAME"] = names[i];
                rows.Add(row);
            }

            // Success also leaves a .mid file beside the .mif, and ReadAttrData below reads the
            // rows back from the pair.
            Assert.True(new MifExport().Export(mif, geos, schemas, rows, null));
            Assert.True(File.Exists(Path.ChangeExtension(mif, ".mid")));

            var import = new MifImport();
            var read = new List<Geometry>();
            int coordType;
            Assert.True(import.ReadGeoData(mif, read, out coordType));
            Assert.Equal(new[] { GeoType.Point, GeoType.Line, GeoType.Polygon }, read.Select(g => g.GeoType).ToArray());
            Assert.Equal(new Point(1.5, 2.5), read[0].Position);
            Assert.Equal(Pts(0, 0, 10, 0, 10, 5), read[1].Points);
            // The ring (0,0)-(4,0)-(4,3)-(0,3) comes back with bounds at the origin, 4 wide and 3
            // high.
            Assert.Equal(new Rect(0, 0, 4, 3), read[2].Bounds);

            MemoryDataTable attrs = new MifImport().ReadAttrData(mif);
            // Field names are compared after uppercasing, so the import may change their case.
            Assert.Equal(new[] { "ID", "NAME" }, attrs.EnumFieldNames().Select(n => n.ToUpper()).ToArray());
            Assert.Equal(3, attrs.Rows.Count);
            Assert.Equal("road", attrs.Rows[1].GetValueAsString("NAME"));
            Assert.Equal("3", attrs.Rows[2].GetValueAsString("ID"));

            // five objects, one of them a two-section PLINE: one event per geometry
            string multi = Path.Combine(Path.GetDirectoryName(mif), "multi.mif");
            // The data section holds a Point, a Line, a two-point Pline, a Pline Multiple with two
            // sections of two points each, and a final Point. That makes five geometries, and the
            // callback must fire once for each of them, not once per section.
            File.WriteAllText(multi, "Version 300\nCoordSys Earth Projection 1, 104\nColumns 1\n  ID Integer\nData\n" +
                "Point 1 2\nLine 0 0 1 1\nPline 2\n0 0\n1 0\nPline Multiple 2\n2\n0 0\n1 1\n2\n2 2\n3 3\nPoint 5 5\n");
            int events = 0;
            var counted = new MifImport();
            counted.OnAfterImportOneGeometry = () => events++;
            read.Clear();
            Assert.True(counted.ReadGeoData(multi, read, out coordType));
            Assert.Equal(5, read.Count);
            Assert.Equal(5, events);
        }

        [Fact]
        public void MifExportThenImportKeepsDecimalsUnderCommaCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // Under German formatting a decimal is written with a comma, so this checks that
            // coordinates such as 1.5 and 4.5 survive the round trip unchanged.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string mif = Path.Combine(GeoTestDirs.New("mif"), "wells.mif");
                var geos = new List<Geometry> {
                    Geometry.CreateFromPoint(new Point(1.5, 2.5)),
                    Geometry.CreateFromPointArray(GeoType.Polygon, Pts(0, 0, 4.5, 0, 4.5, 3.5, 0, 0)) };
                var schemas = new List<FieldSchema> { FieldSchema.CreateFromDbType("ID", "integer") };
                var rows = new List<IDbRowRead>();
                for (int i = 0; i < 2; i++)
                {
                    var row = DataRowEdit.CreateFromFieldSchemas(schemas);
                    row["ID"] = i + 1;
                    rows.Add(row);
                }
                Assert.True(new MifExport().Export(mif, geos, schemas, rows, null));

                var read = new List<Geometry>();
                int coordType;
                Assert.True(new MifImport().ReadGeoData(mif, read, out coordType));
                Assert.Equal(new Point(1.5, 2.5), read[0].Position);
                Assert.Equal(Pts(0, 0, 4.5, 0, 4.5, 3.5, 0, 0), read[1].Points);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void MifImportKeepsLowerCaseObjectAfterStyledLine()
        {
            string mif = Path.Combine(GeoTestDirs.New("mif"), "roads.mif");
            // A Line is followed directly by an object keyword in lowercase, and with
            // IsPreserveDisplay set the importer must still read it as a second object with its
            // own points.
            File.WriteAllText(mif, "Version 300\nCoordSys Earth Projection 1, 104\nColumns 1\n  ID Integer\nData\n" +
                "Line 0 0 1 1\nline 2 2 3 3\n");
            var read = new List<Geometry>();
            int coordType;
            Assert.True(new MifImport { IsPreserveDisplay = true }.ReadGeoData(mif, read, out coordType));
            Assert.Equal(2, read.Count);
            Assert.Equal(Pts(2, 2, 3, 3), read[1].Points);
        }

        /// <summary>
        /// A dBase III file with a character field NAME(10) and a numeric field LEN(6,0).
        /// </summary>
        private static void WriteDbf(string file, string[] names, int[] lens)
        {
            // headerLen 97 is a 32-byte file header, two 32-byte field descriptors and one
            // terminator byte; recordLen 17 is one deletion-flag byte, 10 bytes of NAME and 6 of
            // LEN.
            using (var w = new BinaryWriter(File.Create(file)))
            {
                short headerLen = 32 + 2 * 32 + 1;
                short recordLen = 1 + 10 + 6;
                w.Write((byte)3); w.Write((byte)124); w.Write((byte)1); w.Write((byte)1);
                // The record count is a 4-byte int followed by the two 2-byte lengths, all written
                // little-endian by BinaryWriter.
                w.Write(names.Length); w.Write(headerLen); w.Write(recordLen);
                w.Write(new byte[20]);
                // Each descriptor is 32 bytes: an 11-byte zero-padded name, the type letter, 4
                // reserved bytes, the length, 0 decimals and 14 more bytes.
                foreach (var f in new[] { new { N = "NAME", T = 'C', L = 10 }, new { N = "LEN", T = 'N', L = 6 } })
                {
                    var name = new byte[11];
                    Encoding.ASCII.GetBytes(f.N).CopyTo(name, 0);
                    w.Write(name); w.Write((byte)f.T); w.Write(new byte[4]);
                    w.Write((byte)f.L); w.Write((byte)0); w.Write(new byte[14]);
                }
                // This byte closes the field descriptors and is the last byte counted in
                // headerLen.
                w.Write((byte)0x0D);
                for (int i = 0; i < names.Length; i++)
                {
                    // A space flags the record as not deleted; NAME is padded on the right and LEN
                    // right-aligned, so 16 becomes four spaces and then 16.
                    w.Write((byte)' ');
                    w.Write(Encoding.ASCII.GetBytes(names[i].PadRight(10)));
                    w.Write(Encoding.ASCII.GetBytes(lens[i].ToString().PadLeft(6)));
                }
                // Marks the end of the data after the last record.
                w.Write((byte)0x1A);
            }
        }

        [Fact]
        public void ShapefileExportThenImportWithDbfAttributes()
        {
            string dir = GeoTestDirs.New("shp");
            string shp = Path.Combine(dir, "roads.shp");
            var lines = new List<Geometry> {
                Geometry.CreateFromPointArray(GeoType.Line, Pts(0, 0, 10, 0)),
                Geometry.CreateFromPointArray(GeoType.Line, Pts(5, 5, 5, 15, 8, 20)) };
            Assert.True(new ShpExport().Export(lines, shp));
            Assert.True(File.Exists(shp));
            // The index file is written with an uppercase SHX extension next to the data file.
            Assert.True(File.Exists(Path.Combine(dir, "roads.SHX")));
            // The attribute file is written after the export under the shapefile's base name, and
            // the import then reports HasAttr.
            WriteDbf(Path.Combine(dir, "roads.dbf"), new[] { "main", "side" }, new[] { 10, 16 });

            var import = new ShpImport();
            DataImportInfo info;
            Assert.True(import.GetImportInfo(shp, out info));
            Assert.Equal(GeoType.Line, info.GeoType);
            Assert.True(info.HasAttr);
            // The bounds join both lines: x from 0 to 10 and y from 0 to 20.
            Assert.Equal(new Rect(0, 0, 10, 20), info.Bounds);
            Assert.Equal(2, info.GeometryTotal);

            var read = new List<Geometry>();
            Assert.True(import.ReadGeoData(shp, read));
            Assert.Equal(2, read.Count);
            Assert.Equal(Pts(0, 0, 10, 0), read[0].Points);
            Assert.Equal(Pts(5, 5, 5, 15, 8, 20), read[1].Points);

            MemoryDataTable attrs = import.ReadAttrData(shp);
            Assert.Equal(2, attrs.Rows.Count);
            Assert.Equal("side", attrs.Rows[1]["NAME"]);
            // LEN comes back as the int 16, not as the padded text stored in the file.
            Assert.Equal(16, attrs.Rows[1]["LEN"]);

            string pts = Path.Combine(dir, "wells.shp");
            Assert.True(new ShpExport().Export(new List<Geometry> { Geometry.CreateFromPoint(new Point(3, 4)) }, pts));
            var readPts = new List<Geometry>();
            Assert.True(new ShpImport().ReadGeoData(pts, readPts));
            Assert.Equal(new Point(3, 4), readPts.Single().Position);
            // No wells.dbf exists, so the point shapefile has no attributes and the result is null
            // rather than an empty table.
            Assert.Null(new ShpImport().ReadAttrData(pts));

            // PointZ (type 11): two records of X Y Z M, file code and lengths big-endian
            string pz = Path.Combine(dir, "wellsz.shp");
            using (var w = new BinaryWriter(File.Create(pz)))
            {
                // The header is the big-endian file code, 20 unused bytes, the big-endian length,
                // then little-endian 1000, shape type 11 and 64 zero bytes of bounds, 100 bytes in
                // all.
                w.Write(IPAddress.HostToNetworkOrder(9994)); w.Write(new byte[20]);
                // The length counts 16-bit words: 50 for the 100-byte header plus, per record, 4
                // for the 8-byte record header and 18 for the 36 content bytes (type plus four
                // doubles). That gives 50 + 2 × 22 = 94.
                w.Write(IPAddress.HostToNetworkOrder(50 + 2 * 22)); w.Write(1000); w.Write(11); w.Write(new byte[64]);
                for (int i = 1; i <= 2; i++)
                {
                    w.Write(IPAddress.HostToNetworkOrder(i)); w.Write(IPAddress.HostToNetworkOrder(18)); w.Write(11);
                    // X is i and Y is 2i, so the points read back are (1,2) and (2,4); Z 7 and M 0
                    // are not compared.
                    w.Write(i * 1.0); w.Write(i * 2.0); w.Write(7.0); w.Write(0.0);
                }
            }
            var readZ = new List<Geometry>();
            Assert.True(new ShpImport().ReadGeoData(pz, readZ));
            Assert.Equal(new[] { new Point(1, 2), new Point(2, 4) }, readZ.Select(g => g.Position).ToArray());

            // Polyline (type 3) whose first record is a null shape (content: the type only)
            string pn = Path.Combine(dir, "withnull.shp");
            using (var w = new BinaryWriter(File.Create(pn)))
            {
                w.Write(IPAddress.HostToNetworkOrder(9994)); w.Write(new byte[20]);
                // Length 50 + 6 + 44: the null record takes 4 words of header and 2 of content
                // (the type int only), and the polyline takes 4 of header and 40 of content.
                w.Write(IPAddress.HostToNetworkOrder(50 + 6 + 44)); w.Write(1000); w.Write(3); w.Write(new byte[64]);
                w.Write(IPAddress.HostToNetworkOrder(1)); w.Write(IPAddress.HostToNetworkOrder(2)); w.Write(0);
                w.Write(IPAddress.HostToNetworkOrder(2)); w.Write(IPAddress.HostToNetworkOrder(40)); w.Write(3);
                // The 80 content bytes (40 words) are the type, 32 bytes of zero bounds, 1 part, 2
                // points, part start 0, then the points (1,2) and (3,4).
                w.Write(new byte[32]); w.Write(1); w.Write(2); w.Write(0);
                w.Write(1.0); w.Write(2.0); w.Write(3.0); w.Write(4.0);
            }
            var readNull = new List<Geometry>();
            Assert.True(new ShpImport().ReadGeoData(pn, readNull));
            // The null shape yields no geometry, so only the polyline is returned.
            Assert.Equal(Pts(1, 2, 3, 4), readNull.Single().Points);

            // A bare file name writes the index beside the data file
            string cwd = Directory.GetCurrentDirectory();
            // The working directory is switched so that the bare name resolves into dir, and it is
            // restored even when the export throws.
            Directory.SetCurrentDirectory(dir);
            try { Assert.True(new ShpExport().Export(lines, "bare.shp")); }
            finally { Directory.SetCurrentDirectory(cwd); }
            Assert.True(File.Exists(Path.Combine(dir, "bare.SHX")));
        }

        /// <summary>
        /// Writes alternating group codes and values, each on its own line; the arguments must come
        /// in pairs or the last index runs past the array.
        /// </summary>
        private static string Dxf(params object[] groups)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < groups.Length; i += 2)
                sb.Append(groups[i]).Append('\n').Append(groups[i + 1]).Append('\n');
            return sb.ToString();
        }

        [Fact]
        public void DxfBasicInfoAndEntityImport()
        {
            string file = Path.Combine(GeoTestDirs.New("dxf"), "plan.dxf");
            File.WriteAllText(file, Dxf(
                0, "SECTION", 2, "HEADER",
                9, "$EXTMIN", 10, "0.0", 20, "-5.0", 30, "0.0",
                9, "$EXTMAX", 10, "100.0", 20, "50.0", 30, "0.0",
                0, "ENDSEC",
                0, "SECTION", 2, "TABLES",
                0, "TABLE", 2, "LTYPE", 70, "1", 0, "LTYPE", 2, "CONTINUOUS", 70, "0", 0, "ENDTAB",
                0, "TABLE", 2, "LAYER", 70, "2",
                0, "LAYER", 2, "roads", 70, "0", 62, "1",
                0, "LAYER", 2, "notes", 70, "0", 62, "2",
                0, "ENDTAB",
                0, "ENDSEC",
                0, "SECTION", 2, "ENTITIES",
                0, "LINE", 8, "roads", 10, "0", 20, "0", 30, "0", 11, "10", 21, "0", 31, "0",
                0, "LWPOLYLINE", 8, "roads", 90, "3", 70, "0", 10, "0", 20, "0", 10, "10", 20, "0", 42, "1", 10, "10", 20, "10",
                0, "POLYLINE", 8, "roads", 66, "1", 10, "0", 20, "0", 70, "1",
                0, "VERTEX", 8, "roads", 10, "20", 20, "20",
                0, "VERTEX", 8, "roads", 10, "30", 20, "20",
                0, "VERTEX", 8, "roads", 10, "30", 20, "30",
                0, "SEQEND", 8, "roads",
                0, "CIRCLE", 8, "notes", 10, "50", 20, "20", 40, "5",
                0, "ARC", 8, "notes", 10, "0", 20, "0", 40, "2", 50, "0", 51, "90",
                0, "TEXT", 8, "notes", 10, "7", 20, "8", 40, "2.5", 1, "Main St",
                0, "INSERT", 8, "roads", 2, "TREE", 10, "1", 20, "1",
                0, "ENDSEC",
                0, "EOF"));

            List<string> layers;
            Rect extents;
            int lineCount;
            Assert.True(new DxfInfo(file).GetBasicInfo(out layers, out extents, out lineCount));
            Assert.Equal(new[] { "roads", "notes" }, layers.ToArray());
            // EXTMIN (0,-5) and EXTMAX (100,50) give a rect starting at (0,-5) that is 100 wide
            // and 55 high.
            Assert.Equal(new Rect(0, -5, 100, 55), extents);
            Assert.True(lineCount > 0);

            List<Geometry> all = new DxfImport().Import(file, new List<string>());
            // Seven entities are listed but only six geometries result, because the INSERT of
            // block TREE yields none; an empty layer list imports every layer.
            Assert.Equal(6, all.Count);

            List<Geometry> roads = new DxfImport().Import(file, new List<string> { "roads" });
            // LINE, LWPOLYLINE and POLYLINE on roads come back in file order, and the INSERT on
            // roads is again left out.
            Assert.Equal(3, roads.Count);
            Assert.Equal(Pts(0, 0, 10, 0), roads[0].Points);

            // a bulge of 1 is a half circle from (10,0) to (10,10) bulging to the right
            Point[] bulged = roads[1].Points;
            Assert.Equal(new Point(0, 0), bulged[0]);
            Assert.Equal(new Point(10, 10), bulged[bulged.Length - 1]);
            Assert.InRange(bulged.Max(p => p.X), 14.9, 15.01);

            // the closed POLYLINE takes its points from VERTEX and returns to the first one
            Assert.Equal(Pts(20, 20, 30, 20, 30, 30, 20, 20), roads[2].Points);

            List<Geometry> notes = new DxfImport().Import(file, new List<string> { "notes" });
            Assert.Equal(GeoType.Ellipse, notes[0].GeoType);
            // The circle centred at (50,20) with radius 5 becomes an ellipse whose bounds are 10
            // by 10 from (45,15).
            Assert.Equal(new Rect(45, 15, 10, 10), notes[0].Bounds);
            Point[] arc = notes[1].Points;
            // The arc of radius 2 from 0 to 90 degrees starts at (2,0) and ends at (0,2); both are
            // checked to six decimal places.
            Assert.Equal(2, arc[0].X, 6);
            Assert.Equal(2, arc[arc.Length - 1].Y, 6);
            Assert.Equal(GeoType.Text, notes[2].GeoType);
            Assert.Equal("Main St", notes[2].Text);
            Assert.Equal(new Point(7, 8), notes[2].Position);
        }

        [Fact]
        public void DxfEmptyDrawingAndArcOverHalfCircle()
        {
            // an empty drawing has its minimum extents above its maximum ones
            string file = Path.Combine(GeoTestDirs.New("dxf"), "arc.dxf");
            File.WriteAllText(file, Dxf(
                0, "SECTION", 2, "HEADER",
                9, "$EXTMIN", 10, "1e+20", 20, "1e+20", 30, "1e+20",
                9, "$EXTMAX", 10, "-1e+20", 20, "-1e+20", 30, "-1e+20",
                0, "ENDSEC",
                0, "SECTION", 2, "ENTITIES",
                0, "LWPOLYLINE", 8, "0", 90, "2", 70, "0", 10, "10", 20, "0", 42, "2", 10, "10", 20, "10",
                0, "ENDSEC",
                0, "EOF"));

            List<string> layers;
            Rect extents;
            int lineCount;
            Assert.True(new DxfInfo(file).GetBasicInfo(out layers, out extents, out lineCount));
            // EXTMIN at 1e+20 and EXTMAX at -1e+20 give an empty Rect rather than one with
            // negative size.
            Assert.True(extents.IsEmpty);

            // a bulge of 2 bulges to the same side as a bulge of 1, over more than a half circle
            Point[] arc = new DxfImport().Import(file, new List<string>()).Single().Points;
            Assert.Equal(new Point(10, 0), arc[0]);
            Assert.Equal(new Point(10, 10), arc[arc.Length - 1]);
            // Half the chord is 5 and the bulge 2, so the farthest point lies 2 × 5 = 10 right of
            // the chord at x 10, that is at x 20.
            Assert.InRange(arc.Max(p => p.X), 19.9, 20.01);
        }
    }
}
