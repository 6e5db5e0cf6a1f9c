/*
 * Keeps a topological network of nodes and lines on top of a replaceable storage, which is
 * in-memory by default and can be made with logging. Adding a line snaps its two end points onto
 * nodes already within Precision, reuses or creates those end nodes, stores the line with their
 * numbers, and records the line number in each node's LineNos. Moving, splitting and deleting keep
 * these two-way links in step. Spatial search works in the X-Z plane, and Y is only compared,
 * against PrecisionY, when two points are tested as duplicates. After a successful public edit a
 * check mark is pushed to the log manager if there is one, and objects are read back from storage
 * after writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ralrarix.Kernel;
using System.Windows;
using Ralrarix.GeoData.Topology.Storage;
using Ralrarix.Kernel.Log;
using Ralrarix.Kernel.Mat;

namespace Ralrarix.GeoData.Topology
{
	/// <summary>
	/// 使用纯.net实现的拓扑网络功能
	/// 挂接存储数据源，封装拓扑通用逻辑
	/// </summary>
	public class TopoLineSet<TNode, TLine>
		: ITopoLineSetRead<TNode, TLine>,
		  ITopoLineSetUpdate<TNode, TLine>, INameObject
		where TNode : class, ITopoNode, new()
		where TLine : class, ITopoLine, new()
	{
		#region 成员变量
		//重复节点查找服务
		public ITopoNodeDupService<TNode> NodeDupService;
		//是否允许自循环，默认不允许（以便于循环轮廓分割使用）
		public bool IsAllowSelfCircle;

		//抽象存储接口
		private ITopoLineSetStorage<TNode, TLine> _lineSetStorage;
		//日志管理
		private ILogManager _logManager;
		//是否检查重复节点
		private bool _isCheckDupNode = true;
		//存储（为了启用日志用的）
		private MemoryLineSetStorage<TNode, TLine> _memoryLineSetStorage;

		//精度，用于判断线网空间占位是否重叠
		private double _precision;
		//高度精度
		private double _precisionY;
		//节点类名
		private string _nodeTypeName;
		//线段类名
		private string _lineTypeName;
		//是否启用日志
		private bool _isEnableLog;
		#endregion

		#region 构造函数
		public TopoLineSet(String nodeTypeName, String lineTypeName, bool enableLog = false)
		{
			// The type names are stored before CreateDefaultStorage runs, because later code
			// builds new nodes and lines by these names.
			_nodeTypeName     = nodeTypeName;
			_lineTypeName     = lineTypeName;
			_isEnableLog      = enableLog;

			// Storage must exist before anything else touches _lineSetStorage. InitVars then
			// resets Name to an empty string.
			CreateDefaultStorage(_isEnableLog);
			InitVars();
		}

		public void AttachStorage(ITopoLineSetStorage<TNode, TLine> lineSetStorage)
		{
			// _memoryLineSetStorage is left as it is, so it still refers to the storage made by
			// the constructor, and MoveNode keeps calling DisableNodeIndex on that one.
			_lineSetStorage = lineSetStorage;
			_logManager     = _lineSetStorage.LogManager;
			InitVars();
		}

		public TopoLineSet<TNode, TLine> Clone()
		{
			// The copy is built with logging off and then given fresh storage that matches this
			// set's log flag. Data is bulk-loaded without duplicate checks. Precision, PrecisionY,
			// IsCheckDupNode, NodeDupService and IsAllowSelfCircle are not copied, so they are at
			// their defaults on the result.
			var result = new TopoLineSet<TNode, TLine>(_nodeTypeName, _lineTypeName, false);
			result.CreateDefaultStorage(_isEnableLog);
			result.LoadFromStorage(EnumNodes(), EnumLines());
			result.Name = Name;
			return result;
		}

		private void CreateDefaultStorage(bool enableLog)
		{
			// The logging storage type is chosen only when logging is requested, and both types
			// share the same field.
			if (enableLog)
			{
				_memoryLineSetStorage = new MemoryLineSetStorageLog<TNode, TLine>();
			}
			else
			{
				_memoryLineSetStorage = new MemoryLineSetStorage<TNode, TLine>();
			}
			_lineSetStorage = _memoryLineSetStorage;
			// The log manager comes from the storage and may be null, which is why every
			// PushCheckMark call checks it first.
			_logManager = _lineSetStorage.LogManager;
		}

		private void InitVars()
		{
			Name                     = "";
		}
		#endregion

		/// <summary>
		/// 是否检查重复节点
		/// </summary>
		public bool IsCheckDupNode
		{
			get { return _isCheckDupNode; }
			set { _isCheckDupNode = value; }
		}

		/// <summary>
		/// 名称
		/// </summary>
		public string Name{ get; set; }

		/// <summary>
		/// 精度
		/// </summary>
		public double Precision
		{
			get { return _precision; }
			set { _precision = value; }
		}

		/// <summary>
		/// 高度精度
		/// </summary>
		public double PrecisionY
		{
			get { return _precisionY; }
			set { _precisionY = value; }
		}

		/// <summary>
		/// 读取接口
		/// </summary>
		public ITopoLineSetRead<TNode, TLine> LineSet
		{
			get { return this; }
		}

		/// <summary>
		/// 节点数
		/// </summary>
		public int NodeCount
		{
			get { return _lineSetStorage.NodeCount; }
		}

		/// <summary>
		/// 线段数
		/// </summary>
		public int LineCount
		{
			get { return _lineSetStorage.LineCount; }
		}

		/// <summary>
		/// 获得节点
		/// </summary>
		/// <param name="no">节点编号</param>
		/// <returns></returns>
		public TNode GetNode(int no)
		{
			return _lineSetStorage.GetNode(no);
		}

		/// <summary>
		/// 获得线
		/// </summary>
		/// <param name="no">线编号</param>
		/// <returns></returns>
		public TLine GetLine(int no)
		{
			return _lineSetStorage.GetLine(no);
		}

		/// <summary>
		/// 通过节点编号获得线
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <returns></returns>
		public TLine GetLineByNode(int start, int end)
		{
			return _lineSetStorage.GetLineByNode(start, end);
		}

		/// <summary>
		/// 获得所有节点
		/// </summary>
		/// <returns></returns>
		public List<TNode> EnumNodes()
		{
			return _lineSetStorage.EnumNodes();
		}

		/// <summary>
		/// 获得所有线段
		/// </summary>
		/// <returns></returns>
		public List<TLine> EnumLines()
		{
			return _lineSetStorage.EnumLines();
		}

		/// <summary>
		/// 获得包围盒
		/// </summary>
		public Rect Bounds
		{
			get { return _lineSetStorage.Bounds; }
		}

		/// <summary>
		/// 存储的日志管理器
		/// </summary>
		public IMemoryLogManager LogManager
		{
			// Returns null when the storage's manager is not an IMemoryLogManager.
			get { return _logManager as IMemoryLogManager; }
		}

		#region 选择处理
		private System.Windows.Rect PrepareSelectRange(Point3 pt, double radius)
		{
			// Builds a square in the X-Z plane, with Z used as the rectangle's Y. For example, pt
			// (10, 5, 20) with radius 2 gives x 8, y 18, width 4 and height 4.
			return new System.Windows.Rect(pt.X - radius, pt.Z - radius, radius*2, radius*2);
		}

		/// <summary>
		/// 选择与指定的圆有相交的节点选择
		/// </summary>
		/// <param name="pt">中心点</param>
		/// <param name="radius">半径</param>
		/// <returns></returns>
		public TNode SelectOneNode(Point3 pt, double radius)
		{
			// The lower bound keeps the search square non-empty when Precision is 0, so a node
			// lying exactly at pt can still be found.
			radius = Math.Max(radius, 1e-13);

			var range = PrepareSelectRange(pt, radius);
			foreach (var o in SelectNodes(range))
			{
				// The test is a square and not a circle: a node offset by (radius, radius) is
				// accepted although its distance is radius·√2. The first match in the storage's
				// order wins.
				if (Math.Abs(o.Position3.X - pt.X) <= radius &&
                    Math.Abs(o.Position3.Z - pt.Z) <= radius)
				{
					return o;
				}
			}
			// Callers test this result against null to mean "no node found".
			return SystemHelper.NullObject<TNode>();
		}

		/// <summary>
		/// 选择满足区域要求的节点
		/// </summary>
		/// <param name="range">范围</param>
		/// <returns></returns>
		public List<TNode> SelectNodes(Rect range)
		{
			return _lineSetStorage.SelectNodes(range);
		}

		/// <summary>
		/// 选择与指定的圆有相交的线选择
		/// </summary>
		/// <param name="pt">中心点</param>
		/// <param name="radius">半径</param>
		/// <returns></returns>
		public TLine SelectOneLine(Point3 pt, double radius)
		{
			radius = Math.Max(radius, 1e-13);

			var range = PrepareSelectRange(pt, radius);
			foreach (var o in SelectLines(range))
			{
				// The distance is measured in the X-Z plane to the line's Points, and the first
				// line within radius is returned.
				if (Math2.DistancePL(new Point(pt.X, pt.Z), o.Points) <= radius)
				{
					return o;
				}
			}
			return SystemHelper.NullObject<TLine>();
		}

		/// <summary>
		/// 选择满足区域要求的线
		/// </summary>
		/// <param name="range">范围</param>
		/// <returns></returns>
		public List<TLine> SelectLines(Rect range)
		{
			return _lineSetStorage.SelectLines(range);
		}

		/// <summary>
		/// 查找重复的点
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		private TNode FindDupNode(Point3 pt)
		{
			// With checking off, no snapping and no node reuse happen, so every end point and
			// every added node produces a new stored node.
			if (!_isCheckDupNode)
			{
				return SystemHelper.NullObject<TNode>();
			}
			// A supplied duplicate service takes priority over the spatial search of the storage.
			if (NodeDupService != null)
			{
				return NodeDupService.FindDupNode(pt, _precision);
			}
			return SelectOneNode(pt, _precision);
		}

		/// <summary>
		/// 校核单个点
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		private Point3 VerifyOnePoint(Point3 pt, TNode srcObj)
		{
			var node = FindDupNode(pt);
			// srcObj is excluded so that a node being moved does not snap onto itself.
			if (node != null && node != srcObj)
			{
				return node.Position3;
			}
			return pt;
		}

		/// <summary>
		/// 校核线点
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		private void VerifyLinePoint(Point3[] points)
		{
			// Only the first and last points are snapped onto existing nodes, and inner vertices
			// are left where they are.
			points[0] = VerifyOnePoint(points[0], SystemHelper.NullObject<TNode>());
			points[points.Length-1] = VerifyOnePoint(points[points.Length - 1], SystemHelper.NullObject<TNode>());
		}

		private bool IsDupPoint(Point3 pt1, Point3 pt2)
		{
			// X and Z use Precision while Y uses PrecisionY. With 0.01 and 0.5, (0, 0, 0) and
			// (0.005, 0.4, 0.009) count as the same point.
			if (Math.Abs(pt1.X - pt2.X) <= _precision &&
				Math.Abs(pt1.Y - pt2.Y) <= _precisionY &&
				Math.Abs(pt1.Z - pt2.Z) <= _precision)
			{
				return true;
			}
			return false;
		}
		#endregion

		#region 增、删、改节点和线段
		/// <summary>
		/// 添加节点
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public virtual int AddNodeFromData(Point3 point)
		{
			// The node object is created from the configured type name, so subclasses set in the
			// constructor are used.
			var node = SystemHelper.NewObject<TNode>(_nodeTypeName);
			node.Position3 = point;
			return AddNode(node);
		}

		/// <summary>
		/// 添加节点
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public virtual int AddNode(TNode node)
		{
			// A node with a non-zero number is treated as already stored. A clone with no line
			// links and number 0 is added instead, and the caller's object is not changed.
			if (node.No != 0)
			{
				var tmp = SystemHelper.CastObject<TNode>(node.CreateFromClone());
				tmp.LineNos.Clear();
				tmp.No = 0;
				node = tmp;
			}

			bool isDup;
			var result = AddNodeInner(node, false, out isDup);
			// The check mark is pushed only when a new node was written. A duplicate returns the
			// existing node's number with no mark.
			if (!isDup)
			{
				if (_logManager != null)
				{
					_logManager.PushCheckMark("AddNode", "");
				}
			}
			// The result is either the existing node's number for a duplicate or the new number
			// read back from storage.
			return result.No;
		}

		private TNode AddNodeInner(TNode node, bool isFromLine, out bool isDup)
		{
			isDup = false;
			//检查是否有重复节点
			var nodeDup = FindDupNode(node.Position3);
			// An existing node at this position is returned as it is, and the candidate node is
			// never written.
			if (nodeDup != null)
			{
				isDup = true;
				return nodeDup;
			}

			//写入到存储
			int no=_lineSetStorage.AddNode(node);
			//重新读取
			return GetNode(no);
		}

		/// <summary>
		/// 添加线
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public virtual int AddLineFromData(Point3[] points)
		{
			TLine line = SystemHelper.NewObject<TLine>(_lineTypeName);
			line.Points3 = points;
			return AddLine(line);
		}

		/// <summary>
		/// 添加线
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		public virtual int AddLine(TLine line)
		{
			// An already-numbered line is cloned with number 0. Its Start and End are overwritten
			// later in AddLineInner anyway.
			if (line.No != 0)
			{
				TLine tmp = SystemHelper.CastObject<TLine>(line.CreateFromClone());
				tmp.No = 0;
				line = tmp;
			}
			bool isDup;
			var result = AddLineInner(line, out isDup);
			if (result == null)
			{
				// -1 covers every rejection: a forbidden self-loop, a loop within Precision,
				// missing end nodes, or a storage add that gives a number of 0 or less.
				return -1;
			}
			if (!isDup)
			{
				if (_logManager != null)
				{
					_logManager.PushCheckMark("AddLine", "");
				}
			}
			// For a duplicate straight line this is the number of the line already stored.
			return result.No;
		}

		private TLine AddLineInner(TLine line, out bool isDup)
		{
			isDup = false;
			//检查是否有折点终点重合
			VerifyLinePoint(line.Points3);
			//检查是否有自回环（首点和终点重合）
			if (IsDupPoint(line.Points3[0], line.Points3[line.Points3.Length - 1]))
			{
				// A line counts as a self-loop when its end points coincide after snapping. It is
				// rejected outright unless IsAllowSelfCircle is set.
				if (!IsAllowSelfCircle)
				{
					//不允许自循环进行删除
					return SystemHelper.NullObject<TLine>();
				}

				// Even an allowed loop is rejected when its range radius is no larger than
				// Precision, which is a loop that has shrunk to about a point.
				var rect = Box.CalcRange(line.Points3);
				if (rect.Radius <= _precision)
				{
					return SystemHelper.NullObject<TLine>();
				}
			}

			//准备好新的节点
			TNode startNode = SystemHelper.NewObject<TNode>(_nodeTypeName);
			// Both candidate end nodes are built fresh. AddNodeInner swaps each one for an
			// existing node when one lies within Precision, so shared end points share a node.
			TNode endNode = SystemHelper.NewObject<TNode>(_nodeTypeName);
			startNode.Position3 = line.Points3[0];
			endNode.Position3 = line.Points3[line.Points3.Length - 1];

			var newNode = false;
			//始节点
			startNode = AddNodeInner(startNode, true, out newNode);
			//终节点
			endNode = AddNodeInner(endNode, true, out newNode);
			// A null here would leave the line without end nodes, so nothing is written.
			if (startNode == null || endNode == null)
			{
				return SystemHelper.NullObject<TLine>();
			}

			//如果已经存在相同的线，并且是直线
			if (line.Points3.Length == 2)
			{
				// Only two-point lines are checked for duplicates, by their start and end node
				// numbers. Polylines between the same nodes are always added as new lines.
				var dup = _lineSetStorage.GetLineByNode(startNode.No, endNode.No);
				if (dup != null && dup.Points3.Length == line.Points3.Length)
				{
					isDup = true;
					return dup;
				}
			}

			//添加线
			line.Start = startNode.No;
			// Start and End are set before the write so the stored line carries its node numbers.
			line.End = endNode.No;
			var lineNo = _lineSetStorage.AddLine(line);
			// Stored numbers are positive. Number 0 means "not stored", as the No != 0 checks
			// elsewhere assume.
			if (lineNo <= 0)
			{
				return SystemHelper.NullObject<TLine>();
			}

			//联系到节点
			startNode.LineNos.Add(lineNo);
			// The link is kept on both sides: each end node lists the line in LineNos, and the
			// line names its nodes in Start and End.
			endNode.LineNos.Add(lineNo);
			//写回节点
			_lineSetStorage.ModifyNode(startNode);
			// Both nodes are written back, otherwise the LineNos change would exist only on these
			// in-memory objects.
			_lineSetStorage.ModifyNode(endNode);

			//重新读回线，作为结果
			return GetLine(lineNo);
		}

		/// <summary>
		/// 移动节点
		/// </summary>
		/// <param name="nodeNo">节点编号</param>
		/// <param name="positionNew">节点新位置</param>
		/// <returns></returns>
		public virtual bool MoveNode(int nodeNo, Point3 positionNew)
		{
			var node = GetNode(nodeNo);
			if (node == null)
			{
				// An unknown node number throws. TransactionTopoLineSet turns this into a rollback
				// and a false result.
				throw new Exception();
			}

			if (_memoryLineSetStorage != null)
			{
				_memoryLineSetStorage.DisableNodeIndex();
			}

			//重复点检查
			positionNew = VerifyOnePoint(positionNew, node);

			//相关线处理
			for (int i = 0; i < node.LineNos.Count; i ++)
			{
				//获得线
				var lineNo = node.LineNos[i];
				// First pass: every connected line has its matching end point moved. A line whose
				// both ends are this node gets both ends moved.
				var line = GetLine(lineNo);
				if (line == null)
				{
					continue;
				}
				//移动线的端点
				if (line.Start == nodeNo)
				{
					// Start and End are matched by number, not by position, so a moved node always
					// carries its own line ends with it.
					line.Points3[0] = positionNew;
				}
				if (line.End == nodeNo)
				{
					line.Points3[line.Points3.Length - 1] = positionNew;
				}
				//标记线已经修改
				line.Points3 = line.Points3;
				_lineSetStorage.ModifyLine(line);
			}

			//节点重合检查
			var nodeDup = FindDupNode(positionNew);
			if (nodeDup != null && nodeDup.No != nodeNo)
			{
				//处理重合节点上的相关线的首尾点，并且把相关线从旧节点转移到新节点
				for (int i = 0; i < node.LineNos.Count; i ++)
				{
					//获得线
					var lineNo = node.LineNos[i];
					var line = GetLine(lineNo);
					if (line == null)
					{
						continue;
					}
					//转移链接节点
					nodeDup.LineNos.Add(lineNo);
					//改变线的首尾节点编号
					if (line.Start == nodeNo)
					{
						line.Start = nodeDup.No;
					}
					if (line.End == nodeNo)
					{
						line.End = nodeDup.No;
					}
					//标记线已经修改
					_lineSetStorage.ModifyLine(line);
				}
				//写回节点
				_lineSetStorage.ModifyNode(nodeDup);
				//清除旧节点的线链接
				node.LineNos.Clear();
				// LineNos must be emptied and saved first, because DeleteNodeInner refuses to
				// delete a node that still has lines.
				_lineSetStorage.ModifyNode(node);
				//删除旧节点
				DeleteNodeInner(node.No);
			}
			else
			{
				// Without a merge, the node keeps its number and only its position changes.
				node.Position3 = positionNew;
				_lineSetStorage.ModifyNode(node);
			}

			if (_logManager != null)
			{
				_logManager.PushCheckMark("MoveNode", "");
			}
			// Returns true on every path that gets this far. Failure is reported only by the
			// exception above.
			return true;
		}

		/// <summary>
		/// 分割线
		/// </summary>
		/// <param name="lineNo">线编号</param>
		/// <param name="splitIndex">分割点索引号</param>
		/// <param name="splitRatio">分割比例</param>
		/// <returns></returns>
		public virtual bool SplitLine(int lineNo, int splitIndex, double splitRatio)
		{
			//线段检查
			var line = GetLine(lineNo);
			// A missing line number is reported as false, not by an exception.
			if (line == null)
			{
				return false;
			}
			//分割点合法性校核
			if (splitIndex < 0 || splitIndex >= line.Points3.Length - 1 ||
				splitRatio < 0 || splitRatio > 1)
			{
				// splitIndex selects a segment from 0 to Length-2, and splitRatio runs from 0 to 1
				// along that segment.
				return false;
			}
			//分割点在首尾不能分割了
			if (splitIndex == 0 && splitRatio == 0)
			{
				// Ratio 0 on the first segment is the start point itself, so there is nothing to
				// split.
				return false;
			}
			if (splitIndex == line.Points3.Length-1 && splitRatio  == 1)
			{
				return false;
			}

			//获得原来线的首尾点坐标
			var lineStartPoint = line.Points3[0];
			var lineEndPoint = line.Points3[line.Points3.Length - 1];
			//获得分割点坐标
			var sp = line.Points3[splitIndex];
			var ep = line.Points3[splitIndex + 1];
			// Linear interpolation along the segment. With sp (0, 0, 0), ep (10, 2, 4) and ratio
			// 0.25 the split point is (2.5, 0.5, 1).
			var pt = new Point3(sp.X + (ep.X - sp.X) * splitRatio,
								sp.Y + (ep.Y - sp.Y) * splitRatio,
								sp.Z + (ep.Z - sp.Z) * splitRatio);
			// A split point within tolerance of either end would leave a piece with no length, so
			// it is refused.
			if (IsDupPoint(lineStartPoint, pt))
			{
				return false;
			}
			if (IsDupPoint(lineEndPoint, pt))
			{
				return false;
			}

			//按照分割点重建两条新线
			List<Point3> ptLst1 =new List<Point3>();
			List<Point3> ptLst2 = new List<Point3>();

			//向第一线添加点
			for (int i = 0; i <= splitIndex; i ++)
			{
				ptLst1.Add(line.Points3[i]);
			}
			//向第一线添加分割点切分点重合检查
			if (!IsDupPoint(ptLst1[ptLst1.Count-1], pt))
			{
				// When the split point lands on a vertex (ratio 0 on an inner segment), that
				// vertex is not added twice.
				ptLst1.Add(pt);
			}

			//向第二线添加点
			ptLst2.Add(pt);
			for (int i = splitIndex + 1; i < line.Points3.Length; i ++)
			{
				//添加点切分点重合检查
				if (ptLst2.Count == 1)
				{
					// Only the first vertex after the split point is tested, which covers ratio 1
					// landing on the segment's end vertex.
					if (!IsDupPoint(pt, line.Points3[i]))
					{
						ptLst2.Add(line.Points3[i]);
					}
				}
				else
				{
					ptLst2.Add(line.Points3[i]);

				}
			}

			//删除原始的线
			this.DeleteLineInner(lineNo);

			//添加分割后的新线
			TLine line1 = SystemHelper.NewObject<TLine>(_lineTypeName);
			// The two pieces get new numbers, and the original line's number no longer exists.
			// When duplicate checking is on, the second piece's start snaps onto the first piece's
			// end node, so the pieces share the node at the split point.
			TLine line2 = SystemHelper.NewObject<TLine>(_lineTypeName);
			line1.Points3 = ptLst1.ToArray();
			line2.Points3 = ptLst2.ToArray();
			bool newNode1, newNode2;
			AddLineInner(line1, out newNode1);
			// The results of these two adds are not checked. The method returns true once the
			// original line has been deleted, even if a piece was rejected.
			AddLineInner(line2, out newNode2);

			//都需要的是复制的节点，才需要进行记录,表示节点清单有修改
			if (!newNode1 || !newNode2)
			{
				// The out values are the duplicate flags, so the mark is pushed unless both pieces
				// matched straight lines already stored.
				if (_logManager != null)
				{
					_logManager.PushCheckMark("SplitLine", "");
				}
			}
			return true;
		}

		/// <summary>
		/// 批量删除线段
		/// </summary>
		/// <param name="nos"></param>
		/// <returns></returns>
		public virtual bool DeleteLines(List<int> nos)
		{
			// Each number is deleted on its own, with no check mark. The result is true whatever
			// the individual deletes return.
			foreach (var no in nos)
			{
				DeleteLineInner(no);
			}
			return true;
		}

		/// <summary>
		/// 批量删除节点
		/// </summary>
		/// <param name="nos"></param>
		/// <returns></returns>
		public virtual bool DeleteNodes(List<int> nos)
		{
			foreach (var no in nos)
			{
				// Nodes that still have lines fail in DeleteNodeInner and stay in place, but the
				// batch still returns true.
				DeleteNodeInner(no);
			}
			return true;
		}

		/// <summary>
		/// 删除节点
		/// </summary>
		/// <param name="nodeNo"></param>
		/// <returns></returns>
		private bool DeleteNodeInner(int nodeNo)
		{
			var node = GetNode(nodeNo);
			if (node == null)
			{
				// A node that does not exist is treated as already deleted.
				return true;
			}

			//如果还有连接的线就不能进行删除
			if (node.LineNos.Count > 0)
			{
				return false;
			}
			_lineSetStorage.DeleteNode(nodeNo);
			return true;
		}

		/// <summary>
		/// 删除线
		/// </summary>
		/// <param name="lineNo"></param>
		/// <returns></returns>
		private bool DeleteLineInner(int lineNo)
		{
			var line = GetLine(lineNo);
			if (line == null)
			{
				return false;
			}

			// Links must be removed first, because RemoveTopoRelation reads the line's Start, End
			// and No, which are gone once the line is deleted.
			RemoveTopoRelation(line);
			_lineSetStorage.DeleteLine(lineNo);
			return true;
		}

		private void RemoveTopoRelation(TLine lineObj)
		{
			// Number 0 marks a line that was never stored, so there are no node links to undo.
			if (lineObj == null || lineObj.No == 0)
			{
				return;
			}

			//处理始节点
			var node = GetNode(lineObj.Start);
			if (node != null)
			{
				node.LineNos.Remove(lineObj.No);
				// Each end node is saved after its change, so the removed link is persisted for
				// every node that exists.
				_lineSetStorage.ModifyNode(node);
			}
			//处理终节点
			node = GetNode(lineObj.End);
			if (node != null)
			{
				node.LineNos.Remove(lineObj.No);
				_lineSetStorage.ModifyNode(node);
			}
		}
		#endregion

		#region 批量修改接口
		/// <summary>
		/// 清除所有数据
		/// </summary>
		public virtual void Clear()
		{
			// Clear and LoadFromStorage push no check mark. The bulk load trusts the given
			// LineNos, Start and End as they are.
			_lineSetStorage.Clear();
		}

		/// <summary>
		/// 批量载入数据（不做重复点检查、不做拓扑关系建立，要求输入的数据已经具备拓扑模型）
		/// </summary>
		/// <param name="nodes"></param>
		/// <param name="lines"></param>
		public void LoadFromStorage(List<TNode> nodes, List<TLine> lines)
		{
			_lineSetStorage.LoadFromStorage(nodes, lines);
		}
		#endregion
	}
}
