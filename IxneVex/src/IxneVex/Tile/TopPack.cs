/*
 * Builds one combined mesh from several tile meshes by placing each mesh's texture in one cell of
 * a grid atlas and remapping its UVs into that cell. PackMeshes picks a grid size from the mesh
 * count and calls PackOneMesh for each mesh; that method fills cells row by row and appends
 * geometry through AppendToResult. CreateMesh then turns the gathered lists and the atlas into a
 * TileMesh. The instance owns the atlas bitmap, which CreateMesh must read before Dispose nulls
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Texture;
using Ralrarix.ToolLib.Tile;
using FreeImageAPI;

namespace IxneVex.Tile
{
    /// <summary>
    /// 将对应贴图的若干小图合并为大贴图
    /// </summary>
    class TopPack
    {
        /// <summary>
        /// 输出贴图的小图个数
        /// </summary>
        readonly int _xCount;
        readonly int _yCount;
        /// <summary>
        /// 每个小图的像素大小
        /// </summary>
        readonly int _subSize;

        /// <summary>
        /// Grid capacity; meshes offered after this many have been packed are ignored.
        /// </summary>
        readonly int _maxCount;
        /// <summary>
        /// Column and row of the next free cell, advanced row-major after each packed mesh.
        /// </summary>
        int _xIndex;
        int _yIndex;
        int _currentCount;
        FreeImageBitmap _bitmap;

        List<Triangle3> _triangles = new List<Triangle3>();
        List<Vector3> _vertexes = new List<Vector3>();
        List<Vector3> _normals = new List<Vector3>();
        List<Vector2> _textureCoords = new List<Vector2>();

        public TopPack(int xCount, int yCount, int subSize)
        {
            _xCount = xCount;
            _yCount = yCount;
            _subSize = subSize;
            _maxCount = _xCount * _yCount;

            _bitmap = new FreeImageBitmap(xCount * subSize, yCount * subSize, PixelFormat.Format32bppArgb);
        }
        /// <summary>
        /// A second call does nothing, since _bitmap is nulled.
        /// </summary>
        public void Dispose()
        {
            if (_bitmap != null)
            {
                _bitmap.Dispose();
                _bitmap = null;
            }
        }
        public FreeImageBitmap ResultBitmap
        {
            get { return _bitmap; }
        }
        /// <summary>
        /// 每个Mesh的贴图必须贴在一个小图上，必须具有相同大小
        /// </summary>
        public void PackOneMesh(TileMesh srcMesh, bool fillBlackPixel)
        {
            if (_currentCount >= _maxCount)
            {
                return;
            }
            FreeImageBitmap bitmap = TextureHelper.OpenImage(srcMesh.TextureData);
            // Skipping a mesh whose image fails to open also skips its geometry, so atlas cells
            // and appended meshes stay in step.
            if (null == bitmap)
            {
                return;
            }
            // The filtered copy replaces the original, which is disposed here to free its native
            // image.
            if (fillBlackPixel)
            {
                var bitmap2 = TileTextureHelper.FillBlackPixels(bitmap);
                bitmap.Dispose();
                bitmap = bitmap2;
            }
            // Every cell holds exactly _subSize by _subSize pixels, so textures of other sizes are
            // scaled bilinearly to fit.
            if (bitmap.Width != _subSize || bitmap.Height != _subSize)
            {
                bitmap.Rescale(_subSize, _subSize, FREE_IMAGE_FILTER.FILTER_BILINEAR);
            }
            // Pixel offset of the cell; with _subSize 128, the cell at column 2, row 1 starts at
            // (256, 128).
            _bitmap.Paste(bitmap, _xIndex * _subSize, _yIndex * _subSize, 255);
            bitmap.Dispose();

            AppendToResult(srcMesh, _xIndex, _yIndex);

            _currentCount++;
            // With _xCount 4, the cells fill as (0,0) to (3,0), then (0,1) and so on.
            if (_xIndex < _xCount - 1)
            {
                _xIndex++;
            }
            else
            {
                _xIndex = 0;
                _yIndex++;
            }
        }

        void AppendToResult(TileMesh mesh, int xIndex, int yIndex)
        {
            int vertCount = _vertexes.Count;
            foreach (var vert in mesh.Positions)
            {
                _vertexes.Add(vert);
            }
            // Normals are appended when present; once any mesh has them, meshes without normals
            // are padded with zero vectors so _normals lines up with _vertexes.
            if (mesh.Normals != null && mesh.Normals.Length > 0)
            {
                while (_normals.Count < vertCount)
                {
                    _normals.Add(new Vector3());
                }
                foreach (var normal in mesh.Normals)
                {
                    _normals.Add(normal);
                }
            }
            else if (_normals.Count > 0)
            {
                while (_normals.Count < _vertexes.Count)
                {
                    _normals.Add(new Vector3());
                }
            }
            // Triangle indices are shifted by the vertex count before this mesh; if earlier meshes
            // held 10 vertices, a triangle (0,1,2) becomes (10,11,12).
            foreach (var tri in mesh.Triangles)
            {
                var atri = tri;
                atri.V0 += vertCount;
                atri.V1 += vertCount;
                atri.V2 += vertCount;
                _triangles.Add(atri);
            }

            // Maps the mesh's 0 to 1 UVs into its cell: with _xCount 4 and xIndex 1, u 0.5 becomes
            // 0.25 + 0.5 * 0.25 = 0.375.
            float xStart = (float)xIndex / _xCount;
            float zStart = (float)yIndex / _yCount;
            float uStep = 1.0f / _xCount;
            float vStep = 1.0f / _yCount;

            foreach (var coord in mesh.Uvs)
            {
                Vector2 acoord = coord;
                acoord.X = xStart + acoord.X * uStep;
                acoord.Y = zStart + acoord.Y * vStep;
                _textureCoords.Add(acoord);
            }
        }

        TileMesh CreateMesh()
        {
            var result = new TileMesh();
            result.TextureFileName = "";
            result.Triangles = _triangles.ToArray();
            result.Positions = _vertexes.ToArray();
            // Normals are left unset when no packed mesh supplied any.
            if (_normals.Count > 0)
            {
                result.Normals = _normals.ToArray();
            }
            result.Uvs = _textureCoords.ToArray();
            // Encodes the atlas as JPEG bytes, so this needs _bitmap before Dispose.
            result.TextureData = TextureHelper.ToJpegBytes(_bitmap);
            return result;
        }

        /// <summary>
        /// 将多个Mesh合并为一个Mesh，将贴在不同贴图上的多个小贴图(分辨率相同)，合并为一个大贴图
        /// </summary>
        public static TileMesh PackMeshes(List<TileMesh> srcMeshes, bool fillBlackPixel)
        {
            // An empty list yields null, and a single mesh comes back as the same instance, with
            // no repacking or texture resize.
            if (srcMeshes.Count <= 0)
            {
                return null;
            }
            if (srcMeshes.Count == 1)
            {
                return srcMeshes[0];
            }
            const int subSize = 128;
            TopPack operation;
            // Picks the first grid that fits: 5 meshes get a 4 by 2 grid of 128-pixel cells, a 512
            // by 256 atlas; above 32 the grid is 8 by 8, and PackOneMesh drops any meshes past 64.
            if (srcMeshes.Count <= 2)
            {
                operation = new TopPack(2, 1, subSize);
            }
            else if (srcMeshes.Count <= 4)
            {
                operation = new TopPack(2, 2, subSize);
            }
            else if (srcMeshes.Count <= 8)
            {
                operation = new TopPack(4, 2, subSize);
            }
            else if (srcMeshes.Count <= 16)
            {
                operation = new TopPack(4, 4, subSize);
            }
            else if (srcMeshes.Count <= 32)
            {
                operation = new TopPack(8, 4, subSize);
            }
            else
            {
                operation = new TopPack(8, 8, subSize);
            }
            for (int i = 0; i < srcMeshes.Count; i++)
            {
                operation.PackOneMesh(srcMeshes[i], fillBlackPixel);
            }

            var topMesh = operation.CreateMesh();
            operation.Dispose();

            // Center and radius come from the combined bounds, and the range fields are set to
            // four zero floats and an empty list.
            Box bounds = topMesh.Bounds;
            topMesh.Center = bounds.Center;
            topMesh.Radius = bounds.Radius;
            topMesh.TextureFileName = "0";
            topMesh.RangeList = new float[4];
            topMesh.RangeDataList = new List<String>().ToArray();
            return topMesh;
        }
    }
}
