/*
 * Declares an unsafe callback type taking raw pointers, an index and a length.
 */
using Ralrarix.ToolLib.Tile;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    unsafe delegate int DelegateReadBufferString(void* pObj, uint index, byte* pResultBuffer, int bufferLen);
}
