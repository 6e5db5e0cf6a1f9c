/*
 * Groups the TileMesh items of one tile and reports itself as the TileNode group type.
 * AdjustMeshOrder reorders the shared _meshes list so that meshes with child ranges come first,
 * and GetSplitableMeshes returns that same subset as a new list.
 */
using System.Collections.Generic;

using Ralrarix.ToolLib.Meshes;

namespace IxneVex.Tile
{
    /// <summary>
    /// mesh的集合，一般一个osgb文件视为该结构
    /// </summary>
    public class TileMeshGroup : MeshGroup<TileMesh>
    {
        public override MeshGroupType GetGroupType()
        {
            return MeshGroupType.TileNode;
        }

        /// <summary>
        /// Stable partition: meshes with a non-empty RangeDataList go first and the rest follow,
        /// each keeping its relative order, so [leaf A, node B, leaf C] becomes [B, A, C].
        /// </summary>
        public void AdjustMeshOrder()
        {
            List<TileMesh> rangeTileMeshs = new List<TileMesh>();
            List<TileMesh> meshs = new List<TileMesh>();
            foreach (TileMesh mesh in _meshes)
            {
                if (mesh.RangeDataList != null && mesh.RangeDataList.Length > 0)
                {
                    rangeTileMeshs.Add(mesh);
                }
                else
                {
                    meshs.Add(mesh);
                }
            }
            _meshes = rangeTileMeshs;
            _meshes.AddRange(meshs);
        }

        /// <summary>
        /// 获取可以进行分割操作的mesh
        /// </summary>
        /// <returns></returns>
        public List<TileMesh> GetSplitableMeshes()
        {
            List<TileMesh> splits = new List<TileMesh>();
            foreach (TileMesh mesh in _meshes)
            {
                if (mesh.RangeDataList != null && mesh.RangeDataList.Length > 0)
                {
                    splits.Add(mesh);
                }
            }
            return splits;
        }
    }
}
