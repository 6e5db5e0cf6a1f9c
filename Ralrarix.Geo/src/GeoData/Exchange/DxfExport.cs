/*
 * Declares an empty class with only a default constructor.
 */
using System.Windows;

namespace Ralrarix.GeoData.Exchange
{
    public class DxfExport
    {
        public DxfExport()
        {
        }
    }
}
