/*
 * Wraps one tile mesh and caches its bounds, X–Z footprint, center, radius and triangle count when
 * it is built. The mesh is either loaded on demand from a file through an IMeshReader or held
 * directly. The file-backed constructor reads the mesh once to fill these values and also derives
 * the root node name, bare file name, directory and level from the path. The mesh-backed
 * constructor, reached through FromMesh and FromMeshes, leaves those path fields unset.
 * ReadSubFiles turns the mesh's RangeDataList entries into child file paths under the tile's
 * directory.
 */
using Ralrarix.Kernel.Helper;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Meshes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Ralrarix.ExtData.Osg;

namespace IxneVex.Tile
{
    public class RefTileMesh : RefMesh<TileMesh>, IBounds
    {
        // 读取这个文件或者直接关联 TileMesh
        string _fileName;
        TileMesh _refMesh;
        IMeshReader<TileMesh> _reader;

        public readonly string _RootNodeName;
        public readonly string _FileNameOnly;
        public readonly string _Directory;
        public readonly int _Level;

        public Ralrarix.Kernel.Box Bounds { get; }
        public readonly Rect Range;
        public readonly Ralrarix.Kernel.Point3 Center;
        public readonly double Radius;
        public readonly int TriCount;

        /// <summary>
        /// Bounds stays null when the file-backed constructor gets no mesh from the reader, so
        /// every other cached value keeps its default and the tile reports not ready.
        /// </summary>
        public bool IsReady { get { return Bounds != null; } }

        public RefTileMesh(string fileName, IMeshReader<TileMesh> reader)
        {
            _fileName = fileName;
            _reader = reader;

            var mesh = ReadMesh();

            if (mesh != null)
            {
                Bounds = mesh.Bounds;
                // Range projects the box onto the X–Z plane: Min (10, 0, 20) and Max (30, 5, 50)
                // give a Rect at (10, 20) sized 20 by 30.
                Range = new Rect(Bounds.Min.X, Bounds.Min.Z, Bounds.Max.X - Bounds.Min.X, Bounds.Max.Z - Bounds.Min.Z);
                Center = mesh.Center;
                Radius = mesh.Radius;
                TriCount = mesh.Triangles.Length;

                string rootNodeName = StringHelper.ExtractFinalDirectoryNamePart(StringHelper.ExtractDirectoryOnly(_fileName));
                _RootNodeName = rootNodeName;
                _FileNameOnly = Path.GetFileNameWithoutExtension(_fileName);
                // The trailing backslash lets ReadSubFiles append child names directly.
                _Directory = Path.GetDirectoryName(_fileName) + "\\";
                _Level = TopHelper.ExtractLevel(_FileNameOnly);
            }
        }

        RefTileMesh(TileMesh mesh)
        {
            _refMesh = mesh;

            // Here the box is computed from the vertex positions rather than taken from the mesh's
            // own Bounds.
            Bounds = MathFHelper.ToBox(MathFHelper.CalcBoundingBox(mesh.Positions));
            Range = new Rect(Bounds.Min.X, Bounds.Min.Z, Bounds.Max.X - Bounds.Min.X, Bounds.Max.Z - Bounds.Min.Z);
            Center = mesh.Center;
            Radius = mesh.Radius;
            TriCount = mesh.Triangles.Length;
        }

        /// <summary>
        /// With no attached mesh, every call goes back to the reader, so the constructor and each
        /// ReadSubFiles call read the file again.
        /// </summary>
        public override TileMesh ReadMesh()
        {
            if (_refMesh != null)
                return _refMesh;

            // 只有最顶层一个 mesh: the reader returns the first top-level mesh, or null.
            return _reader.ReadMesh(_fileName);
        }

        public List<string> ReadSubFiles()
        {
            // 读取所有文件
            // 只有一个 pagedlod 需要特殊处理，不需要考虑批量，直接读取引用
            List<string> subFiles = new List<string>();

            var mesh = ReadMesh();
            if (mesh != null)
            {
                if (mesh.RangeDataList != null && mesh.RangeDataList.Length > 0)
                {
                    for (int i = 0; i < mesh.RangeDataList.Length; i++)
                    {
                        // Child paths are resolved against this tile's directory; _Directory is
                        // null for a mesh-backed RefTileMesh.
                        string subFileName = this._Directory + mesh.RangeDataList[i];
                        subFiles.Add(subFileName);
                    }
                }
            }
            return subFiles;
        }

        public static RefTileMesh FromMesh(TileMesh mesh)
        {
            return new RefTileMesh(mesh);
        }

        public static List<RefTileMesh> FromMeshes(List<TileMesh> meshes)
        {
            List<RefTileMesh> infos = new List<RefTileMesh>();

            for (int i = 0; i < meshes.Count; i++)
            {
                infos.Add(new RefTileMesh(meshes[i]));
            }

            return infos;
        }
    }
}
