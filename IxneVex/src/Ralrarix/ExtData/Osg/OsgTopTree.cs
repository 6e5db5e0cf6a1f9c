/*
 * Builds a tree of OsgTopNode terrain tiles from a square raster grid. The root gets a mesh of the
 * whole grid. Each level then cuts sub-grids over its children's ranges, meshes them, and recurses
 * until maxDownLevel, pruning children left without a mesh. Each parent grid is disposed once its
 * children's sub-grids are cut, so a grid passed in must not be read afterwards.
 */
#region

using System.Collections.Generic;
using IxneVex.Tile;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Terrain;
using Ralrarix.ToolLib.Terrain.Roam;
using Ralrarix.ToolLib.Tile;

#endregion

namespace Ralrarix.ExtData.Osg
{
	/// <summary>
	///     OSG专用的顶部瓦片Tree。
	/// </summary>
	internal class OsgTopTree
	{
		#region Public static methods

		/// <summary>
		///     创建顶部瓦片树
		/// </summary>
		/// <param name="groupId"> 组ID，主要用于区分那些Mesh之间需要共享材质 </param>
		/// <param name="rasterGrid">所有原始高程、影像数据栅格</param>
		/// <param name="overlapMeshes"> 用于检测几何和边界的那些Mesh，可能与containedMeshes重叠</param>
		/// <param name="containedMeshes"> 用于纳入树形的叶子结点的那些Mesh"</param>
		/// <param name="listener">监听器</param>
		/// <param name="taskName">事件名称</param>
		/// <param name="maxDownLevel">最多能创建多少层子节点</param>
		/// <returns>完整的OSG顶部瓦片树结点</returns>
		public static OsgTopNode Create(uint groupId, SqaureRasterGrid rasterGrid,
			List<RefTileMesh> overlapMeshes, List<RefTileMesh> containedMeshes,
			ILongTaskListener listener, string taskName, uint maxDownLevel)
		{
			// 构造根部结点
			var rootNode = new OsgTopNode(groupId, rasterGrid.WorldRange, 0, 0, 0);
			if (listener != null)
			{
				listener.OnProgress(null, new LongTaskEventArgs(taskName, 0, 0, "根部结点 " + rootNode.Name));
			}

			// 根据上述信息创建Mesh，并创建子结点信息，并将内部所有结点信息取出来
 			TileMesh mesh = rasterGrid.ToMesh(new RoamGridToTriangle(8, 20), true, 256);
			if (mesh.Triangles.Length == 0)
			{
				rootNode.IsSmoothed = true;
				mesh = rasterGrid.ToMesh(new GridToTriangle(2), rootNode.IsSmoothed, 64);
			}
			// Without a root mesh, no children or leaf groups are built.
			if (mesh.Triangles.Length != 0)
			{
				rootNode.Meshes.Add(RefTileMesh.FromMesh(mesh));
				SplitTreeRecursive(rootNode, 
					rasterGrid, 
					maxDownLevel, overlapMeshes, 
					listener, taskName);

                OsgTopNode.GroupLeafMesh(rootNode, containedMeshes, listener, taskName);
			}
			// Root bounds come from overlapMeshes, not from the raster range.
			Box bounds = BoundsHelper.CalcMeshesBounds(overlapMeshes);
			rootNode.SetAsRootBounds(bounds);
			return rootNode;
		}

		#endregion

		#region Non public static methods

		/// <summary>
		/// Recursion stops at maxLevel. Each call halves the grid size for its children, so a 256
		/// grid yields 128-cell sub-grids whatever their world range.
		/// </summary>
		private static void SplitTreeRecursive(TileTopNode node, SqaureRasterGrid fatherRasterGrid,
			uint maxLevel, List<RefTileMesh> srcAllMeshes, ILongTaskListener listener, string taskName)
		{
			// 如果不能切割或者到了临界值，则直接返回，不再进行分裂
			if (node.Level >= maxLevel)
			{
				return;
			}

			// 构造子TileMesh和瓦片树结点
			var splitCount = 2u;
			uint subGridSize = fatherRasterGrid.GridSize/splitCount;
			// 生成子结点
			float gridToTriangleExtraThickness;
			int heightStep;
			// Children of the root are triangulated with RoamGridToTriangle(64, 20) and deeper
			// levels with (32, 10).
			if (node.Level <= 0)
			{
				heightStep = 64;
				gridToTriangleExtraThickness = 20;
			}
			else
			{
				heightStep = 32;
				gridToTriangleExtraThickness = 10;
			}

			((OsgTopNode) node).CreateSubNodesAndAttachMeshes(srcAllMeshes);

			// SubNodes exist only after CreateSubNodesAndAttachMeshes, so that call must come
			// first.
			var subGrids = new List<SqaureRasterGrid>();

			// 创建栅格数据
			for (int i = 0; i < node.SubNodes.Count; i++)
			{
				var subNode = (OsgTopNode) node.SubNodes[i];
				SqaureRasterGrid subGrid = fatherRasterGrid.GetSubGridsByWorldRange(subGridSize,
					subNode.RangeWithContainedMesh);

				subGrids.Add(subGrid);
			}
			// Every sub-grid is cut before the father's arrays are released, because each copy
			// reads them.
			fatherRasterGrid.Dispose();

			// 创建Mesh，父结点高度不变，最低层越靠近父结点
			for (int i = 0; i < node.SubNodes.Count; i++)
			{
				var subNode = (OsgTopNode) node.SubNodes[i];
				SqaureRasterGrid subGrid = subGrids[i];

				// 生成Mesh
				subNode.IsSmoothed = subNode.Level < 3;
				// Nodes below level 3 are smoothed. A null or empty mesh leaves the child with no
				// Meshes and stops recursion there.
				TileMesh mesh = subGrid.ToMesh(
					new RoamGridToTriangle(heightStep, gridToTriangleExtraThickness),
					subNode.IsSmoothed);
				if (listener != null)
				{
					listener.OnProgress(null, new LongTaskEventArgs(taskName, 0, 0, "索引树 " + node.Name));
				}

				if (mesh != null && mesh.Triangles.Length != 0)
				{
					subNode.Meshes.Add(RefTileMesh.FromMesh(mesh));
					SplitTreeRecursive(subNode, subGrid, maxLevel, srcAllMeshes, listener, taskName);
				}
			}

			// 去掉数据范围不够大的几个子孙结点
			var cutedSubNodes = new List<TileNode>();
			// Children whose subtree produced no mesh are dropped from the tree.
			for (int i = 0; i < node.SubNodes.Count; i++)
			{
				var subNode = (TileTopNode) node.SubNodes[i];
				if (subNode.Meshes.Count > 0)
				{
					cutedSubNodes.Add(subNode);
				}
			}
			node.SubNodes = cutedSubNodes;
		}

		#endregion
	}
}
