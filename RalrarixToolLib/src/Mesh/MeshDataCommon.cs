using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using System.Windows.Media.Media3D;


namespace Ralrarix.ToolLib.Mesh
{
}
