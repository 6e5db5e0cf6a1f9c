/*
 * Checks quad-tree node storage over a folder store, where nodes are addressed by level and cell
 * and named data entries sit beside them. Nodes and data are written, read back, committed, then
 * read again by a new instance over the same folder, and the committed files are checked by name.
 * Removals followed by Close are checked through a third instance, and QuadTreeNodeLoader must
 * return the same bytes for a handle formed from level and cell.
 */
using System.IO;
using System.Linq;
using Ralrarix.GeoData.Storage.QTree;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Mat.Index;
using Ralrarix.Kernel.Storage;
using Xunit;

namespace Ralrarix.Tests.Geo
{
    /// <summary>
    /// 002 job 8: quad-tree node storage over a folder: write, commit, read back, remove.
    /// </summary>
    public class QuadTreeStorageTests
    {
        [Fact]
        public void QuadTreeStorageWritesReadsAndRemovesNodes()
        {
            string dir = GeoTestDirs.New("qtree");
            var qt = new QuadTreeStorage(new WinDirStorage(dir, false));
            // Arguments are level, cell x, cell y and the node bytes.
            Assert.True(qt.WriteNode(5, 70, 5, new byte[] { 1, 2, 3 }));
            Assert.True(qt.WriteNode(5, 71, 5, new byte[] { 4 }));
            Assert.True(qt.WriteNode(2, 0, 0, new byte[] { 9 }));
            Assert.True(qt.WriteData("meta", new byte[] { 42 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, qt.ReadNode(5, 70, 5));
            // A cell never written reads as null, not as an empty array.
            Assert.Null(qt.ReadNode(5, 70, 6));
            // Commit comes before the file check and before a second instance reads the folder.
            qt.Commit();

            // level 5, cells (70,5) and (71,5) share block (2,0)
            Assert.True(File.Exists(Path.Combine(dir, "5_2_0")));

            // A new instance shares no memory with qt, so these reads come from the folder.
            var reopened = new QuadTreeStorage(new WinDirStorage(dir, false));
            Assert.Equal(new byte[] { 1, 2, 3 }, reopened.ReadNode(5, 70, 5));
            Assert.Equal(new byte[] { 9 }, reopened.ReadNode(2, 0, 0));
            Assert.Equal(new byte[] { 42 }, reopened.ReadData("meta"));

            Assert.True(reopened.RemoveNode(5, 70, 5));
            Assert.True(reopened.Remove("meta"));
            // Close after the removals, before a third instance reads the folder.
            reopened.Close();

            var third = new QuadTreeStorage(new WinDirStorage(dir, true));
            Assert.Null(third.ReadNode(5, 70, 5));
            // Removing (70, 5) leaves (71, 5) readable, though both cells share one block file.
            Assert.Equal(new byte[] { 4 }, third.ReadNode(5, 71, 5));

            var loader = new QuadTreeNodeLoader(third);
            // The handle built from level 5, cell (71, 5) and a trailing 0 resolves to the same
            // bytes as ReadNode(5, 71, 5).
            Assert.Equal(new byte[] { 4 }, loader.LoadObject(QuadTreeHandle.FormHandle(5, 71, 5, 0)));
        }
    }
}
