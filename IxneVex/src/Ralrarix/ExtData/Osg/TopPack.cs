/*
 * Packs several textured meshes into one mesh whose texture is a grid atlas. PackMeshes sizes the
 * grid from the mesh count. Each PackOneMesh call pastes one texture, scaled to a square cell,
 * into the next free cell, and appends that mesh's vertices, index-shifted triangles and
 * cell-mapped texture coordinates to shared lists. CreateMesh turns those lists and the
 * JPEG-encoded atlas into an OsgMesh. The atlas is disposed after that, so CreateMesh must run
 * before Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel;
using FreeImageAPI;
using System.Drawing.Imaging;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Texture;

namespace Ralrarix.ExtData.Osg
{
    class TopPack
    {
        private readonly int _xCount;
        private readonly int _yCount;
        private readonly int _subSize;
        private readonly int _maxCount;
        /// <summary>
        /// Points at the next free cell, which advances left to right and then down a row.
        /// </summary>
        private int _xIndex;
        private int _yIndex;
        private int _currentCount;
        private FreeImageBitmap _bitmap;
        private List<Triangle3> _triangles = new List<Triangle3>();
        private List<Vector3> _vertexes = new List<Vector3>();
        private List<Vector2> _textureCoords = new List<Vector2>();

        public TopPack(int xCount, int yCount, int subSize)
        {
            _xCount = xCount;
            _yCount = yCount;
            _subSize = subSize;
            _maxCount = _xCount * _yCount;
            _bitmap = new FreeImageBitmap(xCount * subSize, yCount * subSize, PixelFormat.Format32bppArgb);
        }

        public void Dispose()
        {
            if (_bitmap!=null)
            {
                _bitmap.Dispose();
                _bitmap = null;
            }
        }

        public FreeImageBitmap ResultBitmap
        {
            
            get { return _bitmap; }
        }

        public void PackOneMesh(OsgMesh srcMesh)
        {
            // Once the grid is full, further meshes add neither texture nor geometry.
            if (_currentCount>=_maxCount)
            {
                return;
            }
            // A mesh whose texture cannot be opened is skipped entirely: it takes no cell and adds
            // no geometry.
            FreeImageBitmap bmp = TextureHelper.OpenImage(srcMesh.TextureData);
            if (null == bmp)
            {
                return;
            }
            // The filled copy replaces the original, which is disposed at once. A texture of any
            // size is then scaled bilinearly to exactly one cell.
            FreeImageBitmap fillBmp = OsgTextureUtil.FillBlackPixels(bmp);
            bmp.Dispose();
            bmp = fillBmp;
            if (bmp.Width!=_subSize || bmp.Height!=_subSize)
            {
                bmp.Rescale(_subSize,_subSize, FREE_IMAGE_FILTER.FILTER_BILINEAR);
            }

            _bitmap.Paste(bmp, _xIndex * _subSize, _yIndex * _subSize,255);
            bmp.Dispose();

            AppendToResult(srcMesh, _xIndex, _yIndex);
            _currentCount++;

            // With 4 columns, cells fill as (0,0) through (3,0) and then wrap to (0,1).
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

        private void AppendToResult(OsgMesh mesh, int xIndex, int yIndex)
        {
            // Triangle indices refer to the mesh's own vertex array, so they are shifted by the
            // number of vertices already stored. If the first mesh had 100 vertices, index 5 of
            // the second mesh becomes 105.
            var offset =_vertexes.Count;

            var vertexRange = mesh.Vertexes;
            for (int i = 0; i < vertexRange.Length; i++)
            {
                _vertexes.Add(vertexRange[i]);
            }
            for (int i = 0; i < mesh.Triangles.Length; i++)
            {
                Triangle3 tri = mesh.Triangles[i];
                tri.V0 += offset;
                tri.V1 += offset;
                tri.V2 += offset;
                _triangles.Add(tri);
            }

            // Each texture coordinate is remapped from the 0..1 range into its cell. With 4
            // columns and cell x 2, xBegin is 0.5 and the width is 0.25, so u 0.4 becomes 0.6. The
            // v coordinate is handled the same way using the row count.
            float xBegin = xIndex *1.0f / _xCount;
            float yBegin = yIndex * 1.0f / _yCount;
            float xWidth = 1.0f/_xCount;
            float yHeight = 1.0f / _yCount;

            for (int i = 0; i < mesh.TextureCoords.Length; i++)
            {
                Vector2 coord = mesh.TextureCoords[i];
                coord.X = xBegin + coord.X * xWidth;
                coord.Y = yBegin + coord.Y * yHeight;
                _textureCoords.Add(coord);
            }
            
        }

        private OsgMesh CreateMesh()
        {
            return new OsgMesh
            {
                TextureFileName = "",
                Triangles = _triangles.ToArray(),
                Vertexes = _vertexes.ToArray(),
                TextureCoords =  _textureCoords.ToArray(),
                TextureData = TextureHelper.ToJpegBytes(_bitmap)
            };
        }

        public static OsgMesh PackMeshes(List<OsgMesh> srcMeshes)
        {
            // Grid size depends on the count: up to 4 meshes use 2x2, up to 8 use 4x2, up to 16
            // use 4x4, up to 32 use 8x4, and more use 8x8, all with 128 pixel cells. For example,
            // 10 meshes give a 512x512 atlas, and meshes past the 64th are not placed.
            int subTextureSize = 128;
            TopPack top;

            if (srcMeshes.Count <= 4)
            {
                top = new TopPack(2, 2, subTextureSize);
            }
            else if (srcMeshes.Count <= 8)
            {
                top = new TopPack(4, 2, subTextureSize);
            }
            else if (srcMeshes.Count <= 16)
            {
                top = new TopPack(4, 4, subTextureSize);
            }
            else if (srcMeshes.Count <= 32)
            {
                top = new TopPack(8, 4, subTextureSize);
            }
            else
            {
                top = new TopPack(8, 8, subTextureSize);
            }

            for (int i = 0; i < srcMeshes.Count; i++)
            {
                top.PackOneMesh(srcMeshes[i]);
            }
        
            OsgMesh result = top.CreateMesh();
            top.Dispose();

            //计算包围球
            Box bounds = result.Bounds;
            // Centre and radius are taken from the bounds of the packed geometry. The texture name
            // is set to 0, and four zero ranges with no sub files are attached.
            result.Center = bounds.Center;
            result.Radius = bounds.Radius;
            result.TextureFileName = "0";
            result.RangeList = new float[4];
            result.RangeDataList = new List<string>().ToArray();
            return result;
        }
    }
}
