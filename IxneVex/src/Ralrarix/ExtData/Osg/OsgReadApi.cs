/*
 * Declares the native entry points of OsgRead.dll used to read OSG tiles, all with the cdecl
 * calling convention. A tile handle from Tile_Open or Tile_OpenBytes is passed to every other call
 * and must be released with Tile_Destroy. Meshes and sub entries are addressed by index, from 0 to
 * the matching count minus one.
 */
using System.Runtime.InteropServices;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// Osg读取功能封装到OsgRead.dll中
    /// </summary>
    internal class OsgReadApi
    {
        #region 定义

        private const string RootPath = "";

        /// <summary>
        /// The path is marshalled as a single-byte ANSI string, and OsgMeshNativeReader treats a
        /// null return as a failure to open.
        /// </summary>
        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* Tile_Open([MarshalAs(UnmanagedType.LPStr)]string strPath);

        /// <summary>
        /// Opens a tile from length bytes starting at buffer, which must stay pinned for the
        /// duration of the call.
        /// </summary>
        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* Tile_OpenBytes(byte* buffer, ulong length);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void Tile_Destroy(void* pTile);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Sub_GetCount(void* pTile);

        /// <summary>
        /// Copies the name of sub entry index into a caller-supplied buffer of bufferLen bytes.
        /// </summary>
        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Sub_ReadName(void* pTile, uint index, byte* pResultBuffer, int bufferLen);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_GetCount(void* pTile);

        /// <summary>
        /// OsgMeshNativeReader sizes the buffers for Mesh_ReadAllVertex from this count and the
        /// other per-mesh count getters, so they must agree with what that call writes.
        /// </summary>
        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_GetVertexCount(void* pTile, uint index);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_GetNormalCount(void* pTile, uint index);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_GetUvCount(void* pTile, uint index);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_GetIndexCount(void* pTile, uint index);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_GetTextureSize(void* pTile, uint index);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_GetTextureWidth(void* pTile, uint index);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_GetTextureHeight(void* pTile, uint index);

        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Mesh_ReadTextureName(void* pTile, uint index, byte* pResultBuffer, int bufferLen);

        /// <summary>
        /// Fills all five buffers for mesh index in one call. It receives no lengths, so each
        /// pointer must address memory at least as large as the matching count getter implies.
        /// </summary>
        [DllImport("OsgRead.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void Mesh_ReadAllVertex(void* pTile,
                                                            uint index,
                                                            float* pVertexBuffer,
                                                            float* pNormalBuffer,
                                                            float* pUvBuffer,
                                                            int* pIndiceBuffer,
                                                            byte* pTextureBuffer);

        #endregion
    }
}
