/*
 * Handles a block reference: it is kept in the entity list with its layer, but it reads no groups
 * of its own and never yields geometry.
 */
namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// INSERT图元：块引用，不生成几何图形
    /// </summary>
    public class DxfInsert : DxfEntity
    {
        public override Geometry GetGeometry()
        {
            return null;
        }
    }
}
