/*
 * Indexes topology nodes in a dynamic quadtree. Each node is wrapped in an entry whose bounds are
 * a 1e-12 square at its X-Y Position, because a point on its own has no area to index. Select maps
 * the matching entries back to their nodes. There is no remove member: the only way to drop nodes
 * is Clear, which replaces the whole tree, and the index may list a node twice if Add is called
 * twice for it.
 */
using System.Collections.Generic;
using System.Linq;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Mat.Index;
using System.Windows;

namespace Ralrarix.GeoData.Topology
{
	/// <summary>
	/// 拓扑节点四叉树索引的条目
	/// </summary>
	/// <typeparam name="TNode"></typeparam>
	class QuadTreeTopoNodeIndexEntry<TNode> : IQuadTreeIndexable
		where TNode : class, ITopoNode
	{
		/// <summary>
		/// 为了做点的四叉树索引，节点模型需要再扩大
		/// </summary>
		const double _smallSize = 1e-12;

		/// <summary>
		/// 节点数据
		/// </summary>
		public readonly TNode Node;

		public QuadTreeTopoNodeIndexEntry(TNode node)
		{
			Node = node;
			// The bounds are fixed when the entry is built, so a node that moves later is still
			// found at its old position.
			Bounds = new Rect(node.Position.X,
							  node.Position.Y,
							  _smallSize, _smallSize);
		}

		#region IQuadTreeIndexable 成员

		public Rect Bounds
		{
			get;
			set;
		}

		#endregion
	}

	/// <summary>
	/// 拓扑节点的四叉树索引
	/// </summary>
	/// <typeparam name="TNode"></typeparam>
	class QuadTreeTopoNodeIndex<TNode>
		where TNode : class, ITopoNode
	{
		private DynamicQuadTreeIndex<QuadTreeTopoNodeIndexEntry<TNode>> _index
			= new DynamicQuadTreeIndex<QuadTreeTopoNodeIndexEntry<TNode>>(64);

		public void Add(TNode node)
		{
			_index.Add(new QuadTreeTopoNodeIndexEntry<TNode>(node));
		}

		public void Clear()
		{
			// The tree is replaced rather than emptied, using the same construction argument as
			// the field.
			_index = new DynamicQuadTreeIndex<QuadTreeTopoNodeIndexEntry<TNode>>(64);
		}

		public List<TNode> Select(Rect range)
		{
			// Entries are matched by their tiny squares, so the result holds nodes whose positions
			// fall in or touch the range.
			var buf = _index.Select(range);
			List<TNode> result = new List<TNode>();
			foreach (var o in buf)
			{
				result.Add(o.Node);
			}
			return result;
		}
	}
}
