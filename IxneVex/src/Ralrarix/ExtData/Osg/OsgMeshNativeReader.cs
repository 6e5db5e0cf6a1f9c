/*
 * Builds a TileMeshGroup from an OSG tile through the native OsgRead.dll rather than parsing the
 * stream in managed code. ReadFile opens a native tile handle and collects the sub names. For each
 * mesh it asks for the counts, sizes managed arrays, pins them and lets the native side fill them
 * in one call. ToBitmapBytes turns raw texture pixels into bitmap bytes, CreateOneMesh assembles
 * and checks the TileMesh, and AssignRangeDataList pairs sub names with meshes by index. Every
 * call in between uses the native handle, which ReadFile releases only at its end.
 */
using Ralrarix.ExtData.Osg;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Texture;
using FreeImageAPI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// Osg模型数据读取器，通过OsgRead.dll来读取
    /// </summary>
    internal class OsgMeshNativeReader
    {
        #region 方法

        public unsafe IxneVex.Tile.TileMeshGroup ReadFile(string fileName)
        {
            // A null handle means the native side could not open the file, so the method returns
            // before any call that needs the handle.
            var pTile   = OsgReadApi.Tile_Open(fileName);
            if (pTile == (void*)0)
            {
                return null;
            }

            // Sub names are read before the meshes, one per index from 0 to count-1, and become
            // range data only after all meshes are built.
            var c = OsgReadApi.Sub_GetCount(pTile);
            var subNames = new List<string>();
            for (uint n = 0; n < c; n++)
            {
                subNames.Add(OsgStringHelper.ReadString(OsgReadApi.Sub_ReadName, n, pTile));
            }

            var meshGroup = new IxneVex.Tile.TileMeshGroup();
            meshGroup.Name = Path.GetFileName(fileName);

            var meshCount = OsgReadApi.Mesh_GetCount(pTile);
            for (uint n = 0; n < meshCount; n++)
            {
                var vertexCount   = OsgReadApi.Mesh_GetVertexCount(pTile, n);
                var normalCount   = OsgReadApi.Mesh_GetNormalCount(pTile, n);
                var uvCount       = OsgReadApi.Mesh_GetUvCount(pTile, n);
                var indexCount    = OsgReadApi.Mesh_GetIndexCount(pTile, n);
                var textureSize   = OsgReadApi.Mesh_GetTextureSize(pTile, n);

                // Buffer sizes follow the element layout: three floats per vertex and normal, two
                // per UV, one int per index and one byte per texture byte. For example, 4 vertices
                // give a 12-float vertex buffer.
                var vertexBuffer  = new float[vertexCount * 3];
                var normalBuffer  = new float[normalCount * 3];
                var uvBuffer      = new float[uvCount * 2];
                var indexBuffer   = new Int32[indexCount];
                var textureBuffer = new byte[textureSize];

                // All five arrays are pinned with fixed so the garbage collector cannot move them
                // while Mesh_ReadAllVertex writes through the raw pointers; the pointers are valid
                // only inside these blocks.
                fixed (float* pVertexBuffer = vertexBuffer)
                {
                    fixed (float* pNormalBuffer = normalBuffer)
                    {
                        fixed (float* pUvBuffer = uvBuffer)
                        {
                            fixed (Int32* pIndexBuffer = indexBuffer)
                            {
                                fixed (byte* pTextureBuffer = textureBuffer)
                                {
                                    OsgReadApi.Mesh_ReadAllVertex(pTile, n, pVertexBuffer, pNormalBuffer, pUvBuffer, pIndexBuffer, pTextureBuffer);
                                }
                            }
                        }
                    }
                }

                var textureName = OsgStringHelper.ReadString(OsgReadApi.Mesh_ReadTextureName, n, pTile);

                var textureWidth  = OsgReadApi.Mesh_GetTextureWidth(pTile, n);
                var textureHeight = OsgReadApi.Mesh_GetTextureHeight(pTile, n);
                byte[] textureBytes;
                // An empty texture buffer is passed on unchanged as the mesh texture. Otherwise
                // the raw pixels are converted, and the conversion reads width*height*3 bytes from
                // the buffer.
                if (textureBuffer.Length != 0)
                {
                    textureBytes = ToBitmapBytes(textureWidth, textureHeight, textureBuffer);
                }
                else
                {
                    textureBytes = textureBuffer;
                }

                var tileMesh = CreateOneMesh(vertexBuffer, normalBuffer, uvBuffer, indexBuffer, textureName, textureBytes);
                // CreateOneMesh returns null for a mesh without positions, so such meshes are left
                // out of the group.
                if (tileMesh != null)
                {
                    meshGroup.Meshes.Add(tileMesh);
                }
            }

            // This runs after all meshes are added, so pairing uses positions in the final Meshes
            // list.
            AssignRangeDataList(meshGroup, subNames);

            // The handle is destroyed only here, after the last native call that uses it.
            OsgReadApi.Tile_Destroy(pTile);

            return meshGroup;
        }

        /// <summary>
        /// Mesh n gets a one-element RangeDataList that holds sub name n. When the counts differ,
        /// the extra meshes or names are left untouched.
        /// </summary>
        private void AssignRangeDataList(IxneVex.Tile.TileMeshGroup meshGroup, List<string> subNames)
        {
            var maxCount = Math.Min(meshGroup.Meshes.Count, subNames.Count);
            for (var n = 0; n < maxCount; n++)
            {
                var subName  = subNames[n];
                var subMesh  = meshGroup.Meshes[n];
                var rangeLst = new List<string>();
                rangeLst.Add(subName);
                subMesh.RangeDataList = rangeLst.ToArray();
            }
        }

        /// <summary>
        /// Writes the native pixel buffer into a 24-bit GDI+ bitmap, then hands the bitmap to
        /// FreeImage and TextureHelper.ToBmpBytes for the returned bytes. The source is read as
        /// tightly packed 3-byte pixels, width*3 bytes per row. The target rows advance by the
        /// bitmap's Stride, which can include padding.
        /// </summary>
        private unsafe byte[] ToBitmapBytes(int width, int height, byte[] textureBytes)
        {
            var bmp   = new Bitmap(width, height);
            var bData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            var p = (byte*)bData.Scan0;

            var nOff = bData.Stride;
            var tIdx = 0;
            var sIdx = 0;
            for (var y = 0; y < height; y++)
            {
                // Source row y is written to bitmap row height-y-1, which flips the image
                // vertically; with height 4, source row 0 lands in row 3.
                tIdx = (height - y - 1) * nOff;
                for (var x = 0; x < width; x++)
                {
                    // The first and third byte of each pixel are swapped, so source bytes (a,b,c)
                    // are stored as (c,b,a) in the bitmap's memory.
                    p[tIdx]   = textureBytes[sIdx + 2];
                    p[tIdx+1] = textureBytes[sIdx+1];
                    p[tIdx+2] = textureBytes[sIdx];

                    tIdx += 3;
                    sIdx += 3;
                }
            }

            bmp.UnlockBits(bData);//解锁内存区域

            // UnlockBits must come before the FreeImageBitmap is built from bmp. bmp is disposed
            // right after that, and bm is disposed once the bytes are produced.
            var bm = new FreeImageBitmap(bmp);
            bmp.Dispose();

            var bytes = TextureHelper.ToBmpBytes(bm);

            bm.Dispose();
            return bytes;
        }

        private IxneVex.Tile.TileMesh CreateOneMesh(float[] positions, float[] normals, float[] uvs, int[] indices, string textureName, byte[] textureBytes)
        {
            var tileMesh = new IxneVex.Tile.TileMesh();

            var tempTris = new List<Triangle3>();
            // The index buffer is read as a flat triangle list. It yields indices.Length/3
            // triangles and ignores a trailing one or two indices; for example, 7 indices give 2
            // triangles.
            var l = indices.Length / 3;
            var j = 0;
            while (l > 0)
            {
                var tri = new Triangle3();
                tri.V0 = indices[j];
                // The second and third indices are swapped, so native triangle (a,b,c) becomes
                // (a,c,b), which reverses its winding order.
                tri.V1 = indices[j + 2];
                tri.V2 = indices[j + 1];

                tempTris.Add(tri);

                l--;
                j = j + 3;
            }
            tileMesh.Triangles = tempTris.ToArray();

            if (positions != null && uvs != null)
            {
                // Only vertices that have both a position and a UV are kept; for example, 15
                // position floats (5 vertices) with 8 UV floats (4 UVs) give 4 vertices.
                var len = Math.Min(positions.Length / 3, uvs.Length / 2);

                var temps = new List<Vector3>();
                var tempUvs = new List<Vector2>();
                var k = 0;
                var h = 0;
                for (var stepCount = 0; stepCount < len; stepCount++)
                {                    
                    temps.Add(new Vector3(positions[k], positions[k + 1], positions[k + 2]));
                    tempUvs.Add(new Vector2(uvs[h], uvs[h + 1]));

                    k = k + 3;
                    h = h + 2;

                }
                tileMesh.Positions = temps.ToArray();
                tileMesh.Uvs = tempUvs.ToArray();
                
            }
            else
            {
                tileMesh.Positions = new List<Vector3>().ToArray();
                tileMesh.Uvs = new List<Vector2>().ToArray();
            }

            tileMesh.TextureData = textureBytes;
            tileMesh.TextureFileName = textureName;

            // VerifyMeshData runs before the empty-position check, so the check sees the mesh as
            // that method leaves it.
            OsgMeshAdjust.VerifyMeshData(tileMesh);

            //竟然存在一些无效的网格数据，会导致osgB2S的CheckAndProcessOSGVertex函数执行报错
            if (tileMesh.Positions.Length == 0)
            {
                return null;
            }

            return tileMesh;
        }

        #endregion
    }
}
