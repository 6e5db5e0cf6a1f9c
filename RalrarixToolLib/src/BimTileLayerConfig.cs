/*
 * An empty internal class with no fields, methods or behavior.
 */
namespace Ralrarix.ToolLib
{
    class BimTileLayerConfig
    {
    }
}
