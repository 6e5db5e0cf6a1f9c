/*
 * Declares the cdecl entry points of FbxRead.dll, which work on opaque pointers for scenes, nodes,
 * meshes and materials. A handle from Scene_Create is loaded and then gives the root node. Node
 * pointers give children and attributes. A mesh attribute gives polygon data and material
 * pointers. String-returning functions write into a caller-provided byte buffer of given length,
 * matching DelegateReadBufferString, so FbxStringHelper can call them through method group
 * conversion.
 */
using System.Runtime.InteropServices;

namespace FbxReadNet
{
    class FbxReadApi
    {
        const string RootPath = @"";

        // 初始化

        [DllImport("FbxRead.dll", EntryPoint = "Scene_Create", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static void* Scene_Create();

        /// <summary>
        /// Called from FbxScene.Dispose with the handle Scene_Create returned.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Scene_Destroy", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static void Scene_Destroy(void* pInfo);

        /// <summary>
        /// The path is marshalled as a UTF-16 wide string because of the LPWStr attribute. FbxScene
        /// counts any result above 0 as success, and the callback may be null.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Scene_Load", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Scene_Load(void* pInfo, [MarshalAs(UnmanagedType.LPWStr)]string strPath, FbxImportCallback progressCallback);

        /// <summary>
        /// FbxMesh divides this value by 100 to get its position scale.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Scene_GetScaleFactor", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static double Scene_GetScaleFactor(void* pInfo);

        [DllImport("FbxRead.dll", EntryPoint = "Scene_GetRootNode", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static void* Scene_GetRootNode(void* pInfo);


        /// <summary>
        /// Fills the buffer with the node name; FbxStringHelper ignores the returned int and scans
        /// for a zero byte.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Node_ReadName", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Node_ReadName(void* pNode, byte* pResultBuffer, int bufferLen);

        [DllImport("FbxRead.dll", EntryPoint = "Node_GetChildCount", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Node_GetChildCount(void* pNode);

        [DllImport("FbxRead.dll", EntryPoint = "Node_GetChild", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static void* Node_GetChild(void* pNode, int index);

        /// <summary>
        /// The returned integer is read as an FbxNodeType value.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Node_GetAttributeType", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Node_GetAttributeType(void* pNode);

        /// <summary>
        /// For mesh nodes FbxMesh uses this pointer as its mesh handle.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Node_GetAttribute", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static void* Node_GetAttribute(void* pNode);


        [DllImport("FbxRead.dll", EntryPoint = "Mesh_GetPolygonCount", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Mesh_GetPolygonCount(void* pMesh);

        [DllImport("FbxRead.dll", EntryPoint = "Mesh_GetNormalCount", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Mesh_GetNormalCount(void* pMesh);

        [DllImport("FbxRead.dll", EntryPoint = "Mesh_GetUvCount", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Mesh_GetUvCount(void* pMesh);

        /// <summary>
        /// Sizes the vertex buffers: 3 doubles per vertex for positions and normals, 2 for UVs.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Mesh_GetVertexTotal", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Mesh_GetVertexTotal(void* pMesh);

        /// <summary>
        /// No buffer lengths are passed, so the caller must size the arrays from the polygon count
        /// and vertex total first and keep them pinned during the call.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Mesh_ReadAllVertex", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static void Mesh_ReadAllVertex(void* pMesh, int* pPolySizeInt, double* pPositionDouble3, double* pNormalDouble3, double* pUvDouble2);

        /// <summary>
        /// Writes one material index per polygon, up to bufferMax entries.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Mesh_ReadMaterialMapping", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Mesh_ReadMaterialMapping(void* pMesh, int* pPolyMaterialMappingInt, int bufferMax);

        [DllImport("FbxRead.dll", EntryPoint = "Mesh_GetMaterialCount", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Mesh_GetMaterialCount(void* pMesh);

        [DllImport("FbxRead.dll", EntryPoint = "Mesh_GetMaterial", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static void* Mesh_GetMaterial(void* pMesh, int index);


        [DllImport("FbxRead.dll", EntryPoint = "Material_ReadName", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Material_ReadName(void* pMaterial, byte* pResultBuffer, int bufferLen);

        /// <summary>
        /// No length is passed. FbxMaterial supplies 24 doubles and reads 15 or 10 of them
        /// depending on the returned flag.
        /// </summary>
        [DllImport("FbxRead.dll", EntryPoint = "Material_ReadColors", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Material_ReadColors(void* pMaterial, double* pDoubleBuffer);

        [DllImport("FbxRead.dll", EntryPoint = "Material_ReadTextureFile", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        unsafe public extern static int Material_ReadTextureFile(void* pMaterial, byte* pResultBuffer, int bufferLen);
    }
}
