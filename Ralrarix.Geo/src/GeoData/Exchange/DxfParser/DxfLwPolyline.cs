/*
 * Handles a lightweight polyline, whose vertices arrive inside the entity as repeated 10/20/42
 * groups. This class builds the inherited vertex and bulge lists; closing (code 70) and geometry
 * come from DxfPolyline.
 */
using System.Windows;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// LWPOLYLINE图元：顶点（10/20）和凸度（42）在图元内部
    /// </summary>
    public class DxfLwPolyline : DxfPolyline
    {
        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                // Each 10 starts a new vertex with Y 0 and bulge 0, so Vertexes and Bulges always
                // stay the same length. The following 20 and 42 patch that last entry, and any 20
                // or 42 that arrives before a 10 is dropped.
                case 10:
                    Vertexes.Add(new Point(ToDouble(value), 0));
                    Bulges.Add(0);
                    break;
                case 20:
                    if (Vertexes.Count > 0)
                        Vertexes[Vertexes.Count - 1] = new Point(Vertexes[Vertexes.Count - 1].X, ToDouble(value));
                    break;
                case 42:
                    if (Bulges.Count > 0)
                        Bulges[Bulges.Count - 1] = ToDouble(value);
                    break;
                default:
                    base.ReadGroup(code, value);
                    break;
            }
        }
    }
}
