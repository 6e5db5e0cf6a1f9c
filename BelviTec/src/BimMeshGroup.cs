/*
 * The mesh group attached to a BimSceneNode, reported to the mesh library as a BIM node group.
 */
using Ralrarix.ToolLib.Meshes;
using System.Collections.Generic;

namespace BelviTec
{
    class BimMeshGroup : MeshGroup<BimMesh>
    {
        public BimMeshGroup()
        { }

        /// <summary>
        /// Keeps the given list itself as its mesh list, so later changes to that list show up in
        /// the group.
        /// </summary>
        public BimMeshGroup(string name, List<BimMesh> meshes)
        {
            Name = name;
            _meshes = meshes;
        }

        public override MeshGroupType GetGroupType()
        {
            return MeshGroupType.BimNode;
        }
    }
}
