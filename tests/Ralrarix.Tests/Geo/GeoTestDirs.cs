using System;
using System.IO;

namespace Ralrarix.Tests.Geo
{
    /// <summary>
    /// A fresh folder under the temp folder for one test's files.
    /// </summary>
    internal static class GeoTestDirs
    {
        public static string New(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrarix-geo-" + name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
