/*
 * Contract for an operation applied to a given mesh, with no return value.
 */
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Mesh
{
    public interface IMeshTransform
    {
        void Transform(MeshDataCommon srcMesh);
    }
}
