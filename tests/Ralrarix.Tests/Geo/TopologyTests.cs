/*
 * Drives TopoLineSet, a line topology in which lines end on shared nodes. Lines are added with
 * endpoint snapping, then split, moved, deleted and undone through LogManager. The same topology
 * is written through FeatureTableLineSetStorage into a memory feature table and read back by
 * CachedFeatureTopoLineSet. A line committed from the cached set must attach to a node already
 * loaded. The last test builds graphs from a set with constant or length weights and excluded
 * nodes and checks the ShortestPath results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralrarix.Database.Memory;
using Ralrarix.GeoData;
using Ralrarix.GeoData.Topology;
using Ralrarix.GeoData.Topology.Graph;
using Ralrarix.GeoData.Topology.Storage;
using Ralrarix.Kernel;
using Xunit;

namespace Ralrarix.Tests.Geo
{
    /// <summary>
    /// 002 jobs 9 and 10: line topology (add, snap, split, move, delete, undo, load from a
    /// feature table) and shortest paths over its graph.
    /// </summary>
    public class TopologyTests
    {
        // 2-D (x, y) is stored as Point3(x, 0, y)
        private static Point3 P(double x, double y)
        {
            // The plane's y goes into the third component; the middle one is always 0 here.
            return new Point3(x, 0, y);
        }

        [Fact]
        public void TopoLineSetEditsAndUndoes()
        {
            var set = new TopoLineSet<TopoNode, TopoLine>("", "", true);
            // With Precision 0.5, an endpoint 0.2 from an existing node joins that node instead of
            // making a new one.
            set.Precision = 0.5;

            int l1 = set.AddLineFromData(new[] { P(0, 0), P(10, 0) });
            TopoLine line1 = set.GetLine(l1);
            // One line, two endpoints, two nodes.
            Assert.Equal(2, set.NodeCount);

            // the start (10.2, 0) snaps onto the end node of the first line
            int l2 = set.AddLineFromData(new[] { P(10.2, 0), P(10, 10) });
            TopoLine line2 = set.GetLine(l2);
            Assert.Equal(line1.End, line2.Start);
            // Only (10, 10) is new; the shared end gives three nodes in all.
            Assert.Equal(3, set.NodeCount);
            // The shared node lists both lines that end on it.
            Assert.Equal(new[] { l1, l2 }, set.GetNode(line1.End).LineNos.OrderBy(n => n).ToArray());
            // GetLineByNode finds the line from its two end nodes.
            Assert.Equal(l2, set.GetLineByNode(line2.Start, line2.End).No);

            // split the first line at its middle: a new node at (5, 0) joins two new lines
            Assert.True(set.SplitLine(l1, 0, 0.5));
            // The split line is replaced, so its old number no longer resolves.
            Assert.Null(set.GetLine(l1));
            // Two halves plus l2.
            Assert.Equal(3, set.LineCount);
            // Finds the new node by position within 0.1.
            TopoNode mid = set.SelectOneNode(P(5, 0), 0.1);
            Assert.NotNull(mid);
            Assert.Equal(2, mid.LineNos.Count);

            // move the middle node; both lines follow it
            Assert.True(set.MoveNode(mid.No, P(5, 3)));
            foreach (int no in set.GetNode(mid.No).LineNos)
            {
                TopoLine l = set.GetLine(no);
                // Each line on the moved node has (5, 3) as its first or last point.
                Assert.Contains(new Point(5, 3), new[] { l.Points[0], l.Points[l.Points.Length - 1] });
            }
            Assert.Contains(new Point(5, 3), set.GetLineByNode(line1.Start, mid.No).Points);

            // undo the move, then the split
            Assert.True(set.LogManager.Rollback(1));
            Assert.Equal(new Point(5, 0), set.GetNode(mid.No).Position);
            Assert.DoesNotContain(new Point(5, 3), set.GetLineByNode(line1.Start, mid.No).Points);
            Assert.True(set.LogManager.Rollback(1));
            Assert.Equal(2, set.LineCount);
            // After both undos l1 is back under its own number with its original points.
            Assert.Equal(new Point[] { new Point(0, 0), new Point(10, 0) }, set.GetLine(l1).Points);

            // a node with lines is kept; after its lines go it can be deleted
            set.DeleteNodes(new List<int> { line2.End });
            // DeleteNodes skips the node because l2 still ends on it.
            Assert.NotNull(set.GetNode(line2.End));
            set.DeleteLines(new List<int> { l2 });
            set.DeleteNodes(new List<int> { line2.End });
            Assert.Null(set.GetNode(line2.End));
            // After the node goes, line1's end node lists only l1.
            Assert.Equal(new[] { l1 }, set.GetNode(line1.End).LineNos.ToArray());
        }

        [Fact]
        public void TopologyStoredInFeatureTableLoadsBack()
        {
            var db = new MemoryFeatureDatabase("db");
            db.CreateFeatureStorage("net", "", false);
            IFeatureStorage table = db.GetFeatureStorage("net");

            var editor = new TopoLineSet<FeatureTopoNode, FeatureTopoLine>("", "");
            // The storage is attached before any line is added, so each added line is written to
            // the table.
            editor.AttachStorage(new FeatureTableLineSetStorage<FeatureTopoNode, FeatureTopoLine>(table, "", ""));
            int a = editor.AddLineFromData(new[] { P(0, 0), P(10, 0) });
            int b = editor.AddLineFromData(new[] { P(10, 0), P(10, 10), P(20, 10) });
            Assert.True(a > 0 && b > 0);

            // A separate object reads the same table; RefreshData fills it.
            var loaded = new CachedFeatureTopoLineSet<FeatureTopoNode, FeatureTopoLine>("net", table, "", "");
            Assert.True(loaded.RefreshData());
            // Nodes are (0, 0), (10, 0) and (20, 10); b's middle vertex (10, 10) is not a node.
            Assert.Equal(3, loaded.NodeCount);
            Assert.Equal(2, loaded.LineCount);
            FeatureTopoLine lb = loaded.GetLine(b);
            Assert.Equal(new[] { new Point(10, 0), new Point(10, 10), new Point(20, 10) }, lb.Points);
            FeatureTopoNode shared = loaded.GetNode(lb.Start);
            Assert.Equal(new Point(10, 0), shared.Position);
            // b starts exactly where a ends, so both lines share that node.
            Assert.Equal(new[] { a, b }, shared.LineNos.OrderBy(n => n).ToArray());
        }

        [Fact]
        public void LoopMovedOntoAnotherNodeTakesItAtBothEnds()
        {
            var set = new TopoLineSet<TopoNode, TopoLine>("", "", true);
            set.Precision = 0.5;
            // Allows a line that starts and ends on the same node, which the loop below needs.
            set.IsAllowSelfCircle = true;
            int loop = set.AddLineFromData(new[] { P(0, 0), P(10, 0), P(10, 10), P(0, 0) });
            int other = set.AddLineFromData(new[] { P(20, 0), P(30, 0) });
            int target = set.GetLine(other).Start;

            // The loop's only node moves onto other's start at (20, 0) and merges into it, so both
            // ends of the loop now carry target's number.
            Assert.True(set.MoveNode(set.GetLine(loop).Start, P(20, 0)));
            Assert.Equal(target, set.GetLine(loop).Start);
            Assert.Equal(target, set.GetLine(loop).End);
        }

        [Fact]
        public void SplitAtLastPointIsRefused()
        {
            var set = new TopoLineSet<TopoNode, TopoLine>("", "");
            int l = set.AddLineFromData(new[] { P(0, 0), P(10, 0), P(10, 10) });
            // Index 2 is the last of three points, so no segment follows it; the split is refused
            // and the set is unchanged.
            Assert.False(set.SplitLine(l, 2, 0.5));
            Assert.Equal(1, set.LineCount);
        }

        [Fact]
        public void CommittedLineFromLoadedNodeKeepsThatNode()
        {
            var db = new MemoryFeatureDatabase("db");
            db.CreateFeatureStorage("net", "", false);
            IFeatureStorage table = db.GetFeatureStorage("net");
            var editor = new TopoLineSet<FeatureTopoNode, FeatureTopoLine>("", "");
            editor.AttachStorage(new FeatureTableLineSetStorage<FeatureTopoNode, FeatureTopoLine>(table, "", ""));
            int a = editor.AddLineFromData(new[] { P(0, 0), P(10, 0) });
            // a's end node, at (10, 0), is the node the next line must reuse.
            int start = editor.GetLine(a).End;

            var cached = new CachedFeatureTopoLineSet<FeatureTopoNode, FeatureTopoLine>("net", table, "", "");
            Assert.True(cached.RefreshData());
            // The new line starts at (10, 0), on a node that came from the table.
            cached.AddLineFromData(new[] { P(10, 0), P(10, 10) });
            // Writes the cached set's pending edits to the table.
            cached.CommitUpdate();

            FeatureTopoLine added = cached.EnumLines().Single(l => l.No != a);
            Assert.Equal(start, added.Start);
            Assert.Equal(new Point(10, 10), cached.GetNode(added.End).Position);
            // The loaded node lists both the old line and the committed one.
            Assert.Equal(new[] { a, added.No }, cached.GetNode(start).LineNos.OrderBy(n => n).ToArray());
        }

        [Fact]
        public void ShortestPathWithConstantAndLengthWeights()
        {
            // 1 -> 2 -> 3 is two short lines, 1 -> 4 -> 3 two longer ones, and 1 -> 3 directly
            // one long zigzag line
            var set = new TopoLineSet<TopoNode, TopoLine>("", "");
            // Lengths: l12 = 1, l23 = 1, l14 = 5.5, l43 ≈ 4.03, l13 = 22.
            int l12 = set.AddLineFromData(new[] { P(0, 0), P(1, 0) });
            int l23 = set.AddLineFromData(new[] { P(1, 0), P(1, 1) });
            int l14 = set.AddLineFromData(new[] { P(0, 0), P(0, 5), P(0.5, 5) });
            int l43 = set.AddLineFromData(new[] { P(0.5, 5), P(1, 1) });
            int l13 = set.AddLineFromData(new[] { P(0, 0), P(-10, 0), P(-10, 1), P(1, 1) });
            int n1 = set.GetLine(l12).Start, n2 = set.GetLine(l12).End, n3 = set.GetLine(l23).End;

            var factory = new TopoGraphFactory<TopoNode, TopoLine>();
            var alg = new TopoGraphAlgorithm<TopoNode, TopoLine>();
            var helper = new TopoGraphEdgeResultHelper<TopoNode, TopoLine>();

            // constant weight: fewest lines, the direct zigzag
            var byCount = alg.ShortestPath(factory.CreateGraph(set), n1, n3);
            Assert.Equal(new[] { l13 }, helper.ToLines(byCount).Select(l => l.No).ToArray());
            Assert.Equal(1.0, byCount[0].Weight);

            // length weight: 1 -> 2 -> 3
            var length = new LengthEdgeWeightProvider<TopoNode, TopoLine>(set);
            // By length, 1 + 1 = 2 beats about 9.53 via node 4 and 22 direct.
            var byLength = alg.ShortestPath(factory.CreateGraphAdvance(set, set.EnumLines(), length), n1, n3);
            Assert.Equal(new[] { l12, l23 }, helper.ToLines(byLength).Select(l => l.No).ToArray());
            // Each result item records the start node of its edge, so the path reads n1 then n2.
            Assert.Equal(new[] { n1, n2 }, byLength.Select(r => r.Start).ToArray());

            // excluding node 2 leaves 1 -> 4 -> 3
            var avoid = new LengthEdgeWeightProvider<TopoNode, TopoLine>(set);
            // With n2 excluded, its lines drop out, and about 9.53 via node 4 beats 22.
            avoid.ExcludedNodes.Add(n2);
            var around = alg.ShortestPath(factory.CreateGraphAdvance(set, set.EnumLines(), avoid), n1, n3);
            Assert.Equal(new[] { l14, l43 }, helper.ToLines(around).Select(l => l.No).ToArray());

            // excluding the end node leaves no path
            var blocked = new LengthEdgeWeightProvider<TopoNode, TopoLine>(set);
            blocked.ExcludedNodes.Add(n3);
            // Excluding the target itself gives an empty result, not null.
            Assert.Empty(alg.ShortestPath(factory.CreateGraphAdvance(set, set.EnumLines(), blocked), n1, n3));

            // a loose line whose start is moved onto node 2 merges into it and joins the graph
            int l26 = set.AddLineFromData(new[] { P(5, 5), P(6, 5) });
            int n6 = set.GetLine(l26).End;
            // Its start is moved onto (1, 0), merges into n2, and GetLineByNode then finds it
            // between n2 and n6.
            Assert.True(set.MoveNode(set.GetLine(l26).Start, P(1, 0)));
            Assert.Equal(l26, set.GetLineByNode(n2, n6).No);
            // The graph is rebuilt because it must include l26; the length provider has no
            // exclusions, and l26 is the only way into n6.
            var joined = alg.ShortestPath(factory.CreateGraphAdvance(set, set.EnumLines(), length), n1, n6);
            Assert.Equal(new[] { l12, l26 }, helper.ToLines(joined).Select(l => l.No).ToArray());
        }
    }
}
