/*
 * Base for writers that store groups of meshes as .xz files. Subclasses implement
 * WriteMeshGroupArray. The other write methods wrap a single mesh, a mesh list or a single group
 * in a one-element group list and pass it to that method.
 */
using System.Collections.Generic;
using Ralrarix.Kernel;

namespace Ralrarix.ToolLib.Meshes
{
    /// <summary>
    /// 网格文件写入器
    /// </summary>
    public abstract class MeshXzFileWriter<TMesh,TGroup> 
        where TMesh : Mesh
        where TGroup:MeshGroup<TMesh>,new()
    {

        public abstract void WriteMeshGroupArray(string destDir, List<TGroup> groups);

        /// <summary>
        /// 写入网格
        /// </summary>
        public void WriteMesh(string destDir,string meshName,TMesh mesh)
        {
            TGroup group = new TGroup() { Name = meshName };
            group.AddMesh(mesh);
            WriteMeshGroupArray(destDir, new List<TGroup>() { group } );
        }

        /// <summary>
        /// 写入集合
        /// </summary>
        public void WriteMeshArray(string destDir, string meshName, List<TMesh> meshes)
        {
            TGroup group = new TGroup() { Name = meshName };
            foreach (var m in meshes)
            {
                group.AddMesh(m);
            }
            WriteMeshGroupArray(destDir, new List<TGroup>() { group });
        }

        public void WriteMeshGroup(string destDir, TGroup group)
        {
            WriteMeshGroupArray(destDir, new List<TGroup>() { group });
        }

        protected string GetXzFileName(string groupName, string destDir)
        {
            // The directory and extension of the group name are dropped, and destDir is joined by
            // plain concatenation, so it must end with a separator: "models/house.obj" with "out/"
            // gives "out/house.xz".
            string name = System.IO.Path.GetFileNameWithoutExtension(groupName);
            return destDir + name + ".xz";
        }
        
    }
}
