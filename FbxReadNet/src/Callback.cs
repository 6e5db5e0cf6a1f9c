/*
 * Delegate shapes used to pass import progress to callers and to let native functions fill string
 * buffers.
 */
using System.Runtime.InteropServices;

namespace FbxReadNet
{
    public delegate void DelegateOnFbxImportProgress(float progress);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    unsafe internal delegate void FbxImportCallback(float progress, byte* pStatus);

    unsafe internal delegate int DelegateReadBufferString(void* pObj, byte* pResultBuffer, int bufferLen);
}
