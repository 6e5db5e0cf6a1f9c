/*
 * Reads the tile projection for a source directory from its metadata.xml file: the SRS string and
 * an origin given as comma-separated coordinates. Any failure, or a missing SRS or origin, yields
 * a default TileProjection.
 */
using System;
using System.Globalization;
using System.Xml;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Tile;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 源数据元信息
    /// </summary>
    class TilesetMetaInfo
    {
        private static TileProjection ProjectionFromMetaFile(string fileName)
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver set, external resources referenced by the XML are not fetched
                // while loading.
                xmldoc.XmlResolver = null;
                xmldoc.Load(fileName);

                string srs = string.Empty;
                string origin = string.Empty;

                XmlNodeList xnodes = xmldoc.DocumentElement.SelectNodes("/ModelMetadata/SRS");
                if (xnodes.Count > 0)
                {
                    srs = xnodes[0].InnerText;
                }
                xnodes = xmldoc.DocumentElement.SelectNodes("/ModelMetadata/SRSOrigin");
                if (xnodes.Count > 0)
                {
                    origin = xnodes[0].InnerText;
                }
                if (!String.IsNullOrEmpty(srs) && !String.IsNullOrEmpty(origin))
                {
                    float dx = 0F;
                    float dy = 0F;
                    float dz = 0F;
                    string[] org = origin.Split(_seperator);
                    // With fewer than two parts the origin stays at zero. A third part is optional
                    // and defaults to 0.
                    if (org.Length >= 2)
                    {
                        // float.Parse uses the invariant culture, so dot decimals are read the same
                        // whatever the current culture is.
                        dx = float.Parse(org[0], CultureInfo.InvariantCulture);
                        dy = float.Parse(org[1], CultureInfo.InvariantCulture);
                    }
                    if (org.Length >= 3)
                    {
                        dz = float.Parse(org[2], CultureInfo.InvariantCulture);
                    }
                    // The second and third parsed values are swapped in the vector, so origin
                    // 100,200,5 becomes (100, 5, 200).
                    Vector3 srsOrigin = new Vector3(dx, dz, dy);
                    return new TileProjection(srs, srsOrigin);
                }
            }
            catch
            { }
            // Exceptions from loading or parsing, such as a missing file or a non-numeric
            // coordinate, fall through to this default.
            return new TileProjection();
        }

        public static TileProjection ProjectionFromDir(string srcDir)
        {
            srcDir = StorageHelper.ToValidDir(srcDir);
            // No separator is inserted here, so the path depends on the form in which
            // StorageHelper.ToValidDir returns the directory.
            string fileName = srcDir + "metadata.xml";
            return ProjectionFromMetaFile(fileName);
        }

        /// <summary>
        /// Only commas split the origin. Spaces after them stay in the parts, and float.Parse
        /// accepts them as leading white space.
        /// </summary>
        private static char[] _seperator = new char[] { ',' };
    }
}
