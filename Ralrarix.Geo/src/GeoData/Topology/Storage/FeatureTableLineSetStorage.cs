using System;
using System.Collections.Generic;

using Ralrarix.Kernel;
using System.Windows;
using Ralrarix.Kernel.Log;

namespace Ralrarix.GeoData.Topology.Storage
{
	/// <summary>
	/// 基于要素存储表的线段集存储,这一层主要用於承载要素数据集的模型到拓扑模型的转换
	/// </summary>
	public class FeatureTableLineSetStorage<TNode, TLine>
	: ITopoLineSetStorage<TNode, TLine>
	where TNode : FeatureTopoNode, new()
	where TLine : FeatureTopoLine, new()
	{
		#region 变量
		/// <summary>
		/// 要素数据源
		/// </summary>
		private IFeatureStorage _featureStorage;

		/// <summary>
		/// 节点类的具体名称
		/// </summary>
		private string _nodeTypeName;
		/// <summary>
		/// 线段类的具体名称
		/// </summary>
		private string _lineTypeName;
		#endregion

		#region 构造函数
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="featureTable">要素表</param>
		/// <param name="nodeTypeName">节点类型名称</param>
		/// <param name="lineTypeName">线类型名称</param>
		public FeatureTableLineSetStorage(IFeatureStorage featureTable, string nodeTypeName, string lineTypeName)
		{
			_featureStorage = featureTable;
			_nodeTypeName = nodeTypeName;
			_lineTypeName = lineTypeName;
		}
		#endregion
		#region ITopoLineSetStorage 成员

		/// <summary>
		/// 下一个没有用过的对象的编号（用于计算编号，以满足存储要求）
		/// </summary>
		public int NextNo
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// 日志管理器
		/// </summary>
		public ILogManager LogManager
		{
			// The feature storage itself serves as the log manager.
			get { return SystemHelper.CastObject<ILogManager>(_featureStorage); }
		}

		/// <summary>
		/// 节点数
		/// </summary>
		public int NodeCount
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// 线段数
		/// </summary>
		public int LineCount
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// 获得包围盒
		/// </summary>
		public Rect Bounds
		{
			get
			{
				return _featureStorage.Bounds;
			}
		}

		/// <summary>
		/// 获取节点
		/// </summary>
		/// <param name="no">编号</param>
		/// <returns></returns>
		/// <remarks>如果编号无效则返回一个空节点对象</remarks>
		public TNode GetNode(int no)
		{
			// Nodes and lines share one feature numbering; a number that points to a line comes
			// back from GetNode as the null object.
			return ToNode(_featureStorage[no, null]);
		}

		/// <summary>
		/// 获取线段
		/// </summary>
		/// <param name="no">编号</param>
		/// <returns></returns>
		/// <remarks>如果编号无效则返回一个空对象</remarks>
		public TLine GetLine(int no)
		{
			return ToLine(_featureStorage[no, null]);
		}

		/// <summary>
		/// 获得所有节点
		/// </summary>
		/// <returns></returns>
		public List<TNode> EnumNodes()
		{
			// The same search returns points and lines; ToNodes keeps only the points.
			return ToNodes(_featureStorage.Search("", null, null));
		}

		/// <summary>
		/// 获得所有线段
		/// </summary>
		/// <returns></returns>
		public List<TLine> EnumLines()
		{
            return ToLines(_featureStorage.Search("", null, null));
		}

		/// <summary>
		/// 按节点编号，查找线段（用于在不维护拓扑关系是的按端点查找线段的需求）
		/// </summary>
		/// <param name="beginNo"></param>
		/// <param name="endNo"></param>
		/// <returns></returns>
		public TLine GetLineByNode(int beginNo, int endNo)
		{
			// With this storage, the two-point duplicate line check in TopoLineSet never finds a
			// match.
			return SystemHelper.NullObject<TLine>();
		}

		/// <summary>
		/// 获取矩形范围内的Node
		/// </summary>
		/// <param name="range"></param>
		/// <returns></returns>
		public List<TNode> SelectNodes(Rect range)
		{
			// Rectangle results can contain both kinds of geometry and are filtered by GeoType.
			return ToNodes(_featureStorage.SearchRect(range, null));
		}
		/// <summary>
		/// 获取矩形范围内的Line
		/// </summary>
		/// <param name="range"></param>
		/// <returns></returns>
		public List<TLine> SelectLines(Rect range)
		{
			return ToLines(_featureStorage.SearchRect(range, null));
		}

		/// <summary>
		/// 增加节点
		/// </summary>
		/// <param name="node"></param>
		/// <returns>返回添加后节点的编号</returns>
		public int AddNode(TNode node)
		{
			// The number assigned by the feature table becomes the node number.
			return _featureStorage.Add(node.Feature);
		}

		/// <summary>
		/// 修改节点
		/// </summary>
		/// <param name="node"></param>
		/// <returns>返回一个布尔值，标示是否操作成功</returns>
		public bool ModifyNode(TNode node)
		{
			//标记修改
			return _featureStorage.Modify(node.Feature);
		}

		/// <summary>
		/// 删除节点
		/// </summary>
		/// <param name="no"></param>
		/// <returns>返回一个布尔值，标示是否操作成功</returns>
		public bool DeleteNode(int no)
		{
			return _featureStorage.Delete(no);
		}

		/// <summary>
		/// 增加线段
		/// </summary>
		/// <param name="line"></param>
		/// <returns>返回添加后线段的编号</returns>
		public int AddLine(TLine line)
		{
			return _featureStorage.Add(line.Feature);
		}

		/// <summary>
		/// 修改线段
		/// </summary>
		/// <param name="line"></param>
		/// <returns>返回一个布尔值，标示是否操作成功</returns>
		public bool ModifyLine(TLine line)
		{
			return _featureStorage.Modify(line.Feature);
		}

		/// <summary>
		/// 删除线段
		/// </summary>
		/// <param name="no"></param>
		/// <returns>返回一个布尔值，标示是否操作成功</returns>
		public bool DeleteLine(int no)
		{
			return _featureStorage.Delete(no);
		}

		/// <summary>
		/// 清除所有数据
		/// </summary>
		public void Clear()
		{
		}

		/// <summary>
		/// 设置拓扑数集（全部节点、线段）
		/// </summary>
		/// <param name="nodes"></param>
		/// <param name="lines"></param>
		public void LoadFromStorage(List<TNode> nodes, List<TLine> lines)
		{
		}
		#endregion
		
		#region 方法
		/// <summary>
		/// 要素转换为节点对象
		/// </summary>
		/// <param name="feature"></param>
		/// <returns></returns>
		private TNode ToNode(Feature feature)
		{
			// A feature with a different geometry type maps to the null object, just as a missing
			// one does.
			if (feature == null || feature.Geometry.GeoType != GeoType.GeoPoint)
			{
				return SystemHelper.NullObject<TNode>();
			}
			TNode result = SystemHelper.NewObject<TNode>(_nodeTypeName);
			result.Feature = feature;
			return result;
		}

		/// <summary>
		/// 要素转换为节点对象集合
		/// </summary>
		/// <param name="features"></param>
		private List<TNode> ToNodes(List<Feature> features)
		{
			List<TNode> result = new List<TNode>();
			// This assumes every feature has a Geometry; a null geometry would throw.
			foreach (Feature item in features)
			{
				if (item.Geometry.GeoType == GeoType.GeoPoint)
				{
					result.Add(ToNode(item));
				}
			}
			return result;
		}

		/// <summary>
		/// 要素转换为线对象
		/// </summary>
		/// <param name="feature"></param>
		private TLine ToLine(Feature feature)
		{
			if (feature == null || feature.Geometry.GeoType != GeoType.GeoLine)
			{
				return SystemHelper.NullObject<TLine>();
			}
			TLine result = SystemHelper.NewObject<TLine>(_lineTypeName);
			result.Feature = feature;
			return result;
		}

		/// <summary>
		/// 要素转换为线对象集合
		/// </summary>
		/// <param name="features"></param>
		private List<TLine> ToLines(List<Feature> features)
		{
			List<TLine> result = new List<TLine>();
			foreach (Feature item in features)
			{
				if (item.Geometry.GeoType == GeoType.GeoLine)
				{
					result.Add(ToLine(item));
				}
			}
			return result;
		}

		#endregion
	}
}
