/*
 * Loads the raw bytes of one quad-tree node for an Int64Handle key. The handle is split into a
 * level, an x index and a y index with QuadTreeHandle, and those three values go to
 * IQuadTreeStorage.ReadNode.
 */
using Ralrarix.Kernel.Memory;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.Kernel.Mat.Index;

namespace Ralrarix.GeoData.Storage.QTree
{
    public class QuadTreeNodeLoader : IObjectLoader<Int64Handle, byte[]>
    {
        private IQuadTreeStorage _quadTreeStorage;

        public QuadTreeNodeLoader(IQuadTreeStorage quadTreeStorage)
        {
            _quadTreeStorage = quadTreeStorage;
        }

        public byte[] LoadObject(Int64Handle key)
        {
            Int64Handle handle = key;
            int level = QuadTreeHandle.GetLevel(handle);
            int x = QuadTreeHandle.GetXIndex(handle);
            int y = QuadTreeHandle.GetYIndex(handle);

            return _quadTreeStorage.ReadNode(level, x, y);
        }

        /// <summary>
        /// Nothing is held for a loaded node, so there is nothing to release.
        /// </summary>
        public void ReleaseObject(Int64Handle key, byte[] obj)
        {
        }
    }
}
