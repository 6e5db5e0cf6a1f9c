/*
 * Named layer; Importer keeps one instance per name, so all entities on a layer share the same
 * object.
 */
namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// DXF图层
    /// </summary>
    public class DxfLayer
    {
        public string Name = "";

        public DxfLayer(string name)
        {
            Name = name;
        }
    }
}
