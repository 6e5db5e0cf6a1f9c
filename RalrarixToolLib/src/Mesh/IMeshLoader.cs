/*
 * Loader contract: reads a mesh from a file and returns its materials through an out list.
 */
using System.Collections.Generic;

namespace Ralrarix.ToolLib.Mesh
{
    public interface IMeshLoader
    {
        MeshDataCommon Load(string srcFile, out List<MeshMaterialDefine> materialArray);
    }
}
