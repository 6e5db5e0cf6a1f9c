/*
 * Cuts one TileMesh into sub-meshes by building a tree of square ranges over its X-Z footprint and
 * giving each triangle to a node at the deepest level. Split stores the mesh's positions and
 * triangles in fields, then drives TileNode.Split, whose after-split callback assigns still-unused
 * triangles to max-level children by centroid. Each node's triangle indices are then extracted
 * into a new TileMesh, and every piece with texture data goes through the texture compression
 * helper. Each Split call overwrites the fields, so one instance handles one split at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Tile;

namespace IxneVex.Tile.Lod
{
    /// <summary>
    /// 将TileMesh切分为Lod块
    /// </summary>
    public class TileMeshSplit
    {
        private int _maxDownLevel;
        private Vector3[] _verts;
        private Triangle3[] _tris;
        /// <summary>
        /// Marks triangles already given to a leaf, so each triangle lands in at most one piece
        /// even when its centroid sits on a border shared by two ranges.
        /// </summary>
        private bool[] _usedTris;

        public List<TileMesh> Split(TileMesh mesh, int maxDownLevel)
        {
            _maxDownLevel = maxDownLevel;
            var rootRange = BoundsHelper.CalcSquareRange(new List<IBounds>(){mesh});
            var root = new TriSplitNode(0, rootRange, 0, 0, 0);
            // Must run before TileNode.Split, since the callbacks read _verts, _tris and
            // _usedTris.
            InitParams(mesh);

            // 先进行切分，只切分下拉信息
            var nodes = TileNode.Split<TriSplitNode>(root,
                maxDownLevel,
                delegate (TriSplitNode node) {
                    return false;
                },
                delegate (TriSplitNode node) {
                    OnAfterSplitSubs(node);
                },
                delegate (TriSplitNode node) {
                    return (node.TriNos.Count <= 0);
                });

            // 切分出对应的块儿
            var result = new List<TileMesh>();
            for (int i = 0; i < nodes.Count; ++i)
            {
                var node = nodes[i];
                var srcMesh = MeshExtract<TileMesh>.CreateSubMesh(mesh, node.TriNos);
                if (null != srcMesh)
                {
                    result.Add(srcMesh);
                }
            }
            RestrictTextureSize(result);
            return result;
        }

        void OnAfterSplitSubs(TriSplitNode node)
        {
            for (int i = 0; i < node.SubNodes.Count; ++i)
            {
                var leafNode = (TriSplitNode)node.SubNodes[i];
                LinkTrisToLeafNode(leafNode);
            }
        }

        void RestrictTextureSize(List<TileMesh> meshes)
        {
            foreach (var mesh in meshes)
            {
                if (mesh.TextureData != null)
                {
                    var newData = TileTextureHelper.CompressTexture(mesh.TextureData, false, 256);
                    if (newData != null)
                    {
                        mesh.TextureData = newData;
                    }
                }
            }
        }

        void InitParams(TileMesh mesh)
        {
            _verts = mesh.Positions;
            _tris = mesh.Triangles;
            _usedTris = new bool[_tris.Length];
        }

        void LinkTrisToLeafNode(TriSplitNode node)
        {
            // Nodes above the max level get no triangles; each call rescans every triangle, so the
            // work grows with leaves times triangles.
            if (node.Level != _maxDownLevel)
            {
                return;
            }
            for (int i = 0; i < _tris.Length; ++i)
            {
                if (_usedTris[i])
                {
                    continue;
                }
                var tri = _tris[i];
                var v0 = _verts[tri.V0];
                var v1 = _verts[tri.V1];
                var v2 = _verts[tri.V2];
                // Centroid in the X-Z plane; for X values 0, 3 and 6, cx is 3.
                float cx = (v0.X + v1.X + v2.X) / 3f;
                float cy = (v0.Z + v1.Z + v2.Z) / 3f;
                var range = node.Range;
                if (range.Contains(cx, cy))
                {
                    node.TriNos.Add(i);
                    _usedTris[i] = true;
                }
            }
        }
    }
}
