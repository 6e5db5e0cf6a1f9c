using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.ToolLib.Mesh
{
    /// <summary>
    /// The numeric values are fixed, so they must not be renumbered once stored.
    /// </summary>
    public enum ModelObjectType
    {
        None = 0,
        Terrain = 1,
        Building = 2
    }
}
