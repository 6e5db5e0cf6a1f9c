/*
 * Builds a reduced scene that holds only the tall nodes of a source scene. FilterLarge collects
 * every source node and passes them to SortAndFindLargeNodes, which drops nodes without bounds. It
 * wraps each remaining node in a BimNodeInfo that records its bounding height and the share of its
 * vertices at or above the height limit. The infos are sorted by height, largest first, and the
 * nodes passing both tests are imported under the new scene's root in that order.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace BelviTec
{
	class BimNodeInfo
	{
		public readonly BimSceneNode Node;
		public float Weight;
		public float Height;

		public BimNodeInfo(BimSceneNode node)
		{
			Node = node;
		}

		public static List<BimNodeInfo> ToInfos(List<BimSceneNode> nodes, float heighLimit)
		{
			List<BimNodeInfo> infos = new List<BimNodeInfo>();
			foreach (BimSceneNode node in nodes)
			{
				BimNodeInfo info = new BimNodeInfo(node);
				info.CalcWeight(heighLimit);
				infos.Add(info);
			}
			return infos;
		}

		public static List<BimSceneNode> ToNodes(List<BimNodeInfo> infos)
		{
			List<BimSceneNode> nodes = new List<BimSceneNode>();
			foreach (BimNodeInfo info in infos)
			{
				nodes.Add(info.Node);
			}
			return nodes;
		}

		/// <summary>
		/// A node without bounds keeps Height 0 and gets Weight 0, so it can never pass the filter.
		/// </summary>
		public void CalcWeight(float heighLimit)
		{
			if (Node.Bounds != null)
			{
				Box b = Node.Bounds;
				Height = (float)(b.Max.Y - b.Min.Y);
				Weight = CalcHighPointsRatio(heighLimit);
			} else
			{
				Weight = 0;
			}
		}
		
		/// <summary>
		/// Gives the fraction of all vertices across the node's meshes whose Y is at or above the
		/// limit; for example, 3 high vertices out of 10 gives 0.3, and a node with no vertices
		/// yields 0 instead of dividing by zero.
		/// </summary>
		private float CalcHighPointsRatio(float heighLimit)
		{
			int total = 0;
			int highCount = 0;
			foreach (var mesh in Node.GetMeshGroup().Meshes)
			{
				total += mesh.Positions.Length;
				highCount += FindHighCount(mesh, heighLimit);
			}
			if (total > 0)
			{
				return (float)highCount / total;
			} else
			{
				return 0;
			}
		}

		private int FindHighCount(BimMesh mesh, float heightLimit)
		{
			int count = 0;
			Vector3[] vertices = mesh.Positions;
			for (int i = 0; i < vertices.Length; i++)
			{
				if (vertices[i].Y >= heightLimit) count++;
			}
			return count;
		}
	}


	class LargeBimLod
	{
		public static BimScene FilterLarge(BimScene srcScene, float heightLimit)
		{
			List<BimSceneNode> nodes = SortAndFindLargeNodes(srcScene.EnumNodes(), heightLimit);

			BimScene newScene = new BimScene("RootNode");
			BimSceneNode newRoot = newScene.RootNode;
			foreach (var node in nodes)
			{
				newScene.ImportNode(newRoot, srcScene, node);
			}
			return newScene;
		}


		public static List<BimSceneNode> SortAndFindLargeNodes(List<BimSceneNode> nodes, float heightLimit)
		{
			// 删掉所有没有Bounds的节点
			List<BimSceneNode> nodes2 = new List<BimSceneNode>();
			foreach (var node in nodes)
			{
				if (node.Bounds != null)
				{
					nodes2.Add(node);
				}
			}
			if (nodes2.Count <= 0) return new List<BimSceneNode>();

			// 按高度降序排序
			List<BimNodeInfo> infos = BimNodeInfo.ToInfos(nodes2, heightLimit);
			// Negating the comparison sorts by height in descending order, so the tallest node is
			// imported first.
			infos.Sort(delegate (BimNodeInfo a, BimNodeInfo b) {
				return -a.Height.CompareTo(b.Height);
			});

			List<BimNodeInfo> filteredNodes = new List<BimNodeInfo>();
			for (int i = 0; i < infos.Count; i++)
			{
				BimNodeInfo info = infos[i];
				// Keeps a node only if its bounding height exceeds the limit and at least 20% of
				// its vertices reach it; filtering keeps the descending order from the sort.
				if (info.Height > heightLimit && info.Weight >= 0.2)
				{
					filteredNodes.Add(info);
				}
			}

			return BimNodeInfo.ToNodes(filteredNodes);
		}
	}
}
