/*
 * Caches a topology of nodes and lines built from a feature table and lets it be edited either
 * straight against the table or in a memory copy whose changes are logged and committed later. Two
 * TopoLineSet instances are kept: one attached to a storage over the feature table, and a local
 * one attached to an in-memory log storage. IsDirectEdit picks which of them each read and update
 * call is forwarded to, while IsSnapshotMode pins reads to the local set. RefreshData and
 * RolbackToSnapshot query the feature table and load the results into the local set. CommitUpdate
 * folds the logged add, delete and modify numbers together, writes them to the table, remaps the
 * local numbers of new objects to the numbers the table assigns, then clears the log and reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Database;
using Ralrarix.Kernel;
using System.Windows;
using Ralrarix.Kernel.Log;
using Ralrarix.GeoData.Topology.Storage;

namespace Ralrarix.GeoData.Topology
{
	/// <summary>
	/// 基于特征表的拓扑对象集合。
	/// 可以对Feature对象进行拓扑编辑，然后将修改记录下来以便更新到数据表中
	/// </summary>
	public class CachedFeatureTopoLineSet<TNode, TLine>
		:ITopoLineSetRead<TNode, TLine>
		,ITopoLineSetUpdate<TNode, TLine>
		where TNode:FeatureTopoNode, new()
		where TLine:FeatureTopoLine, new()
	{

		/// <summary>
		/// 只读快照模式 （只用于特殊应用场合）
		/// </summary>
		public bool IsSnapshotMode = false;

		//要打开的特征表
		private string _tableName;
		private IFeatureStorage _featureTable;

		//下边操作结合了网络表和特征表（空间数据表）

		private const int _nextNoBase = 1073741823; // 0x3FFFFFFF

		//本地修改的日志
		private MemoryLineSetStorageLog<TNode, TLine> _localSetStorage;
		

		/// <summary>
		/// 本地已编辑的拓扑对象集合（对象的编码唯一）
		/// 包括被修改的、新增的、删除的对象编码集合
		/// </summary>
		private TopoLineSet<TNode, TLine> _localSet;

		/// <summary>
		/// 本地拓扑集合，这个本地集合不保存编辑修改后的数据，只是根据窗口等条件连接数据库读取相关数据。
		/// </summary>
		private TopoLineSet<TNode, TLine> _topoLineSet;

		//指示的特征表要素类型
		private string _nodeTypeName;
		private string _lineTypeName;

		/// <summary>
		/// 是否直接编辑  如果是直接编辑就不再维护写日志
		/// </summary>
		private bool _isDirectEdit;

		//刷新数据的窗口，在直接编辑模式下用于处理更新矩形窗口外的要素
		private Rect? _updateDataWindow;


		public CachedFeatureTopoLineSet()
		{
			// Only the local set is created here; the feature table, the table-backed set and both
			// type names stay null.
			InitLocalSet();
		}
		public CachedFeatureTopoLineSet(string tableName,IFeatureStorage featureTable,string nodeTypeName,string lineTypeName)
		{
			
			this._tableName = tableName;
			this._featureTable = featureTable;
			this._topoLineSet = new TopoLineSet<TNode, TLine>(nodeTypeName, lineTypeName, false);
			// The table-backed set reads and writes through the feature table itself, which is the
			// set used in direct edit mode.
			this._topoLineSet.AttachStorage(new FeatureTableLineSetStorage<TNode, TLine>(featureTable, nodeTypeName, lineTypeName));

			this._nodeTypeName = nodeTypeName;
			this._lineTypeName = lineTypeName;

			// Must follow the two type-name assignments, because InitLocalSet passes those fields
			// to the local TopoLineSet and would otherwise pass nulls.
			InitLocalSet();
		}

		private void InitLocalSet()
		{
			this._localSetStorage = new MemoryLineSetStorageLog<TNode, TLine>();
			// The local log storage starts its NextNo at this base, so objects created in memory
			// carry numbers from 1073741823 upward, which CommitNewlyAddObjects later maps to
			// numbers given by the table.
			this._localSetStorage.NextNo = _nextNoBase;

			this._localSet = new TopoLineSet<TNode, TLine>(_nodeTypeName, _lineTypeName, false);
			this._localSet.AttachStorage(this._localSetStorage);
		}

		/// <summary>
		/// 检查下一个要素编号是否过小
		/// </summary>
		private void CheckLocalSetNextNo()
		{
			// Runs before every add so that NextNo is never below the base; for example a NextNo
			// of 5 is raised to 1073741823.
			if(this._localSetStorage.NextNo< _nextNoBase)
				this._localSetStorage.NextNo = _nextNoBase;
		}

		/// <summary>
		/// 获取和设置是否为直接编辑模式
		/// </summary>
		public bool IsDirectEdit
		{
			get
			{
				return _isDirectEdit;
			}
			set
			{
				// ClearLocalModify returns at once when _isDirectEdit is true, so it has to run
				// here, before the field is switched on, for pending local edits to be discarded
				// and the data reloaded.
				if ((!_isDirectEdit) && value)
				{
					//从非编辑状态切换到编辑状态，就要清除以前的本地修改数据
					ClearLocalModify();
				}

				_isDirectEdit = value;
			}
		}

		/// <summary>
		/// 获取当前有效的通用只读拓扑集合接口
		/// </summary>
		/// <returns></returns>
		private ITopoLineSetRead<TNode, TLine> GetLineSetRead()
		{
			// Snapshot mode overrides the edit mode for reads only: reads go to the local set,
			// while updates still follow IsDirectEdit.
			if (IsSnapshotMode)
				return _localSet;

			if (_isDirectEdit)
				return _topoLineSet;
			else
				return _localSet;
		}
		/// <summary>
		/// 获取当前有效的通用更新拓扑集合接口
		/// </summary>
		/// <returns></returns>
		private ITopoLineSetUpdate<TNode, TLine> GetLineSetUpdate()
		{
			if (_isDirectEdit)
				return _topoLineSet;
			else
				return _localSet;
		}

		#region ITopoLineSetRead接口及ITopoLineSet实现

		/// <summary>
		/// 获取拓扑结点的数量
		/// </summary>
		public int NodeCount
		{
			get
			{
				return GetLineSetRead().NodeCount;
			}
		}
		/// <summary>
		/// 获取拓扑线的数量
		/// </summary>
		public int LineCount
		{
			get
			{
				return GetLineSetRead().LineCount;
			}
		}
		/// <summary>
		/// 获取整个拓扑线集的范围
		/// </summary>
		public Rect Bounds
		{
			get//直接返回基础Feature表的空间范围
			{
				// Taken from the whole feature table, not from the loaded set, so it does not
				// shrink when RefreshData loaded only a window.
				return _featureTable.Bounds;
			}
		}

		/// <summary>
		/// 根据结点编号获取结点对象
		/// </summary>
		/// <param name="no"></param>
		/// <returns></returns>
		public TNode GetNode(int no)
		{
			return GetLineSetRead().GetNode(no);
		}

		/// <summary>
		/// 根据曲线编号获取曲线对象
		/// </summary>
		/// <param name="no"></param>
		/// <returns></returns>
		public TLine GetLine(int no)
		{
			return GetLineSetRead().GetLine(no);
		}

		/// <summary>
		/// 根据起始结点和终止结点获取要素
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <returns></returns>
		public TLine GetLineByNode(int start, int end)
		{
			return GetLineSetRead().GetLineByNode(start, end);
		}

		/// <summary>
		/// 枚举整个拓扑线集的所有结点
		/// </summary>
		/// <returns></returns>
		public List<TNode> EnumNodes()
		{
			return GetLineSetRead().EnumNodes();
		}

		/// <summary>
		/// 枚举整个拓扑线集的所有曲线
		/// </summary>
		/// <returns></returns>
		public List<TLine> EnumLines()
		{
			return GetLineSetRead().EnumLines();
		}

		/// <summary>
		/// 按照坐标查询一个拓扑结点
		/// </summary>
		/// <param name="pt"></param>
		/// <param name="radius"></param>
		/// <returns></returns>
		public TNode SelectOneNode(Point3 pt, double radius)
		{
			return GetLineSetRead().SelectOneNode(pt, radius);
		}

		/// <summary>
		/// 矩形窗口选择拓扑结点
		/// </summary>
		/// <param name="range"></param>
		/// <returns></returns>
		public List<TNode> SelectNodes(Rect range)
		{
			return GetLineSetRead().SelectNodes(range);
		}

		/// <summary>
		/// 根据坐标点获取一个拓扑线
		/// </summary>
		/// <param name="pt">坐标点</param>
		/// <param name="radius">以点为圆心的半径范围</param>
		public TLine SelectOneLine(Point3 pt, double radius)
		{
			return GetLineSetRead().SelectOneLine(pt, radius);
		}
		/// <summary>
		/// 根据矩形范围查找拓扑线
		/// </summary>
		/// <param name="range"></param>
		/// <returns></returns>
		public List<TLine> SelectLines(Rect range)
		{
			return GetLineSetRead().SelectLines(range);
		}

		#endregion

		#region ITopoLineSetRead不公开接口

		public ITopoLineSetRead<TNode, TLine> LineSet
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// 精度，主要是用于按坐标选择的
		/// </summary>
		public double Precision
		{
			// Goes through the update set, so in snapshot mode with direct edit on it sets the
			// table-backed set's precision, not that of the set being read.
			get { return GetLineSetUpdate().Precision; }
			set { GetLineSetUpdate().Precision = value; }
		}
		/// <summary>
		/// 精度，主要是用于按坐标选择的
		/// </summary>
		public double PrecisionY
		{
			get { return GetLineSetUpdate().PrecisionY; }
			set { GetLineSetUpdate().PrecisionY = value; }
		}

		#endregion

		#region ITopoLineSetUpdate接口及ITopoLineSet实现

		/// <summary>
		/// 从数据中增加一个拓扑节点对象
		/// 注意这个函数只是增加到内存，因此返回的是内存编号，不同于TopoLineSet的行为
		/// </summary>
		public virtual int AddNodeFromData(Point3 point)
		{
			CheckLocalSetNextNo();
			// In local mode the returned number comes from the memory log storage, not from the
			// table; the table number exists only after CommitUpdate.
			return GetLineSetUpdate().AddNodeFromData(point);
		}
		/// <summary>
		/// 从数据中增加一个拓扑线要素\
		/// 注意这个函数只是增加到内存，因此返回的是内存编号，不同于TopoLineSet的行为
		/// </summary>
		public virtual int AddLineFromData(Point3[] points)
		{
			CheckLocalSetNextNo();
			return GetLineSetUpdate().AddLineFromData(points);
		}

		/// <summary>
		/// 手工增加一个结点
		/// </summary>
		/// <returns></returns>
		public virtual int AddNode(TNode node)
		{
			CheckLocalSetNextNo();
			return GetLineSetUpdate().AddNode(node);
		}
		/// <summary>
		/// 手工增加一个线段
		/// </summary>
		/// <returns></returns>
		public virtual int AddLine(TLine line)
		{
			CheckLocalSetNextNo();
			return GetLineSetUpdate().AddLine(line);
		}

		/// <summary>
		/// 移动拓扑结点
		/// </summary>
		public virtual bool MoveNode(int nodeNo, Point3 positionNew)
		{
			return GetLineSetUpdate().MoveNode(nodeNo, positionNew);
		}
		/// <summary>
		/// 拓扑线要素在指定位置处进行分割
		/// </summary>
		/// <param name="lineNo">要分割的要素编号</param>
		/// <param name="splitIndex">分割位置的折点轨迹索引</param>
		/// <param name="splitRatio">分割位置所在轨迹段的定比分点</param>
		public virtual bool SplitLine(int lineNo, int splitIndex, double splitRatio)
		{
			return GetLineSetUpdate().SplitLine(lineNo, splitIndex, splitRatio);
		}

		/// <summary>
		/// 删除指定的一些Line要素
		/// </summary>
		public virtual bool DeleteLines(List<int> nos)
		{
			return GetLineSetUpdate().DeleteLines(nos);
		}
		/// <summary>
		/// 删除指定的一些节点要素
		/// </summary>
		/// <param name="nos"></param>
		/// <returns></returns>
		public virtual bool DeleteNodes(List<int> nos)
		{
			return GetLineSetUpdate().DeleteNodes(nos);
		}

		/// <summary>
		/// 清除拓扑集合对象
		/// </summary>
		public virtual void Clear()
		{
			GetLineSetUpdate().Clear();
		}

		/// <summary>
		/// 从存储中加载数据到集合
		/// </summary>
		public void LoadFromStorage(List<TNode> nodes, List<TLine> lines)
		{
		}
		#endregion

		/// <summary>
		/// 修改一个节点的属性信息（任何模式下编辑都会记入日志）
		/// </summary>
		public bool ModifyNodeAttr(int nodeNo, DataRowEdit attrDataRow, bool autoCheckMark = true)
		{
			// In direct mode the attribute change goes straight to the table; the check mark is
			// pushed only on success, when autoCheckMark is set and LogManager is not null.
			if (_isDirectEdit)
			{
				if (_featureTable.ModifyAttr(nodeNo, attrDataRow))
				{
					if (autoCheckMark && LogManager != null)
						LogManager.PushCheckMark("ModifyAttr", "");
					return true;
				}
			}
			else
			{
				// GetNode reads the local set here, since the read set is local whenever direct
				// edit is off.
				var node = GetNode(nodeNo);
				if (node == null) return false;

				// A node without an attribute row is left untouched and the method returns false.
				if (node.Feature.Attrs != null)
				{
					node.Feature.Attrs.SetValues(attrDataRow);

					// Logging the node as modified is what lets CommitUpdate later write it back
					// to the table.
					this._localSetStorage.ModifyNode(node);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 修改一个曲线对象的属性信息（任何模式下编辑都会记入日志）
		/// </summary>
		public bool ModifyLineAttr(int lineNo, DataRowEdit attrDataRow, bool autoCheckMark = true)
		{
			if (_isDirectEdit)
			{
				// Same path as ModifyNodeAttr: the table changes the row by number, and a check
				// mark is pushed only when the change succeeds.
				if (_featureTable.ModifyAttr(lineNo, attrDataRow))
				{
					if (autoCheckMark && LogManager != null)
						LogManager.PushCheckMark("ModifyAttr", "");
					return true;
				}
			}
			else
			{
				TLine line = GetLine(lineNo);
				if (line == null) return false;

				if (line.Feature.Attrs != null)
				{
					line.Feature.Attrs.SetValues(attrDataRow);

					// Records the line in the modify log so CommitUpdate sends its feature to the
					// table.
					this._localSetStorage.ModifyLine(line);
					return true;
				}
			}

			return false;
		}

		#region 获取数据和更新数据部分

		/// <summary>
		/// 根据指定的条件刷新拓扑数据 不考虑精确的区域边界约束，也不去重复处理区域内的线
		/// </summary>
		/// <param name="sqlWhere">查询特征表的SQL条件</param>
		/// <param name="rcWindow">要刷新的矩形区域</param>
		/// <param name="attrFieldNames">刷新的时候要加载的属性列字段名</param>
		/// <returns>成功返回true，失败返回Fasle</returns>
		public virtual bool RefreshData(string sqlWhere = "", Rect? rcWindow = null, List<string> attrFieldNames = null)
		{
			if (IsSnapshotMode)
				return true;

			// Unsaved local edits are protected: as long as the local set holds any node, the
			// method returns true without querying the table, so callers must commit or clear
			// first to reload.
			if ((!IsDirectEdit) && this._localSet.NodeCount > 0)//本地编辑后的基础数据集合，不为空 则直接返回
			{
				//若有本地修改，就不再自动刷新数据，
				//如果有需要也可以这么做：先CommitUpdate()提交修改到后台存储，然后再清除本地修改数据
				return true;
			}

			// With neither a condition nor a window the whole table is read, using the always-true
			// condition.
			if (String.IsNullOrEmpty(sqlWhere) && rcWindow == null)
			{
				//全部刷新的情况
				sqlWhere = SqlStringHelper.WhereTrue;
			}

			if (attrFieldNames == null)
			{
				attrFieldNames = new List<string>();
			}

			// The window is stored for the duration of the load and reset to null in
			// RefreshDataFromFeatures.
			_updateDataWindow = rcWindow;

			SpatialCondition[] conds = null;
			// A window becomes a single rectangle spatial condition; with no window conds stays
			// null and only sqlWhere filters.
			if (rcWindow != null)
			{
				List<SpatialCondition> condList = new List<SpatialCondition>();
				condList.Add(SpatialCondition.CreateFromRect(rcWindow.Value));
				conds = condList.ToArray();
			}

			// A null attrFieldNames was replaced above by an empty list, so an empty field array
			// is passed rather than null.
			var features = _featureTable.Search(sqlWhere, conds, attrFieldNames.ToArray());
			RefreshDataFromFeatures(features);
			return true;
		}

		private void RefreshDataFromFeatures(List<Feature> features)
		{
			// On a null result nothing is loaded, no event is fired and _updateDataWindow keeps
			// the window set by RefreshData.
			if (features == null) return;
			List<TNode> nodes;
			List<TLine> lines;
			this.GroupNodeAndLine(features, out nodes, out lines);
			// Results always go into the local set, whatever the edit mode.
			_localSet.LoadFromStorage(nodes, lines);
			_updateDataWindow = null;
			EventHelper.FireEvent(RefreshDataCompleted, this, new FeatureCollectionEvent(features.ToArray()));
		}

		//将一个要素集合（主要是从特征类获取到的）分组为节点要素和线要素集合
		private void GroupNodeAndLine(List<Feature> features, out List<TNode> nodes, out List<TLine> lines)
		{
			nodes = new List<TNode>();
			lines = new List<TLine>();
			if (features == null)
			{
				return;
			}

			foreach (Feature feature in features)
			{
				// Point geometries become nodes and line geometries become lines; features of any
				// other geometry type are dropped.
				if (feature.Geometry.GeoType == GeoType.Point)
				{
					// The concrete node object is created from the configured type name, which may
					// name a subclass of TNode.
					TNode nodeFeature = SystemHelper.NewObject<TNode>(this._nodeTypeName);
					nodeFeature.Feature = feature;
					nodes.Add(nodeFeature);
				}
				else if (feature.Geometry.GeoType == GeoType.Line)
				{
					TLine lineFeature = SystemHelper.NewObject<TLine>(this._lineTypeName);
					lineFeature.Feature = feature;
					lines.Add(lineFeature);
				}
			}
		}

		/// <summary>
		/// 提交编辑的修改记录到数据库
		/// </summary>
		public void CommitUpdate()
		{
			// In direct mode edits are already in the table, so there is nothing to commit.
			if (_isDirectEdit)
				return;

			HashSet<int> addNos, deleteNos, modifyNos;
			this._localSetStorage.EnumUpdatedNos(out addNos, out deleteNos, out modifyNos);

			// An object both added and deleted is dropped from all three sets. Example: add
			// {1073741823, 1073741824}, delete {1073741824, 7}, modify {1073741823, 1073741824, 7,
			// 9} end as add {1073741823}, delete {7}, modify {9}.
			HashSet<int> addCommonNos = new HashSet<int>(addNos);
			addCommonNos.IntersectWith(deleteNos);
			addNos.ExceptWith(addCommonNos);
			deleteNos.ExceptWith(addCommonNos);
			modifyNos.ExceptWith(addCommonNos);

			// A deleted object needs no modify, and an added object is written whole by the add
			// step, so both are removed from the modify set.
			modifyNos.ExceptWith(deleteNos);
			modifyNos.ExceptWith(addNos);
			
			if (addNos.Count <= 0 && modifyNos.Count <= 0 && deleteNos.Count <= 0)
				return;

			//更新的节点和线要素
			foreach (int id in modifyNos)
			{
				// The number is tried as a line first and then as a node, both looked up in the
				// local set.
				var line = GetLine(id);
				if (line != null)
				{
					this._featureTable.Modify(line.Feature);
				}
				else
				{
					var node = GetNode(id);

					if (node != null)
					{
						this._featureTable.Modify(node.Feature);
					}
				}
			}
			//删除的节点和线要素
			foreach (int id in deleteNos)
			{
				// Deletes run before adds, and deleted numbers never overlap the add set after the
				// folding above.
				this._featureTable.Delete(id);
			}

			//增加的节点和线要素
			CommitNewlyAddObjects(addNos, modifyNos);

			// One check mark is pushed for the whole batch, after all writes.
			if (LogManager != null)
				LogManager.PushCheckMark("BatchUpdate", "");

			// Empties the local set and log, then reloads from the table so later reads see the
			// committed state with table numbers.
			ClearLocalModify();
		}

		private void CommitNewlyAddObjects(HashSet<int> addNos, HashSet<int> modifyNos)
		{
			List<int> nodeNos = new List<int>();
			List<int> lineNos = new List<int>();
			foreach (int id in addNos)
			{
				// Each added number is sorted into lines or nodes by looking it up in the local
				// set, lines first; a number found in neither is skipped.
				if (GetLine(id) != null)
				{
					lineNos.Add(id);
				}
				else if (GetNode(id) != null)
				{
					nodeNos.Add(id);
				}
			}

			// These maps send local numbers to the numbers the table returns from Add, for example
			// 1073741824 to 502.
			Hashtable<int, int> lineNoMap = new Hashtable<int, int>();
			Hashtable<int, int> nodeNoMap = new Hashtable<int, int>();
			List<TNode> updatedNodes = new List<TNode>();
			List<TLine> updatedLines = new List<TLine>();

			foreach (int no in nodeNos)
			{
				TNode node = GetNode(no);
				// The node is written with its feature as held in memory; its references to new
				// lines are still local numbers until the remap below.
				int feaNo = _featureTable.Add(node.Feature);
				nodeNoMap[node.No] = feaNo;

				// The just-written node is read back through the table-backed set by its new
				// number, and it is that copy that gets remapped and modified.
				TNode feaNode = _topoLineSet.GetNode(feaNo);
				if (feaNode != null) updatedNodes.Add(feaNode);//如果拓扑网络中没有相应的结点则不加入更新列表
			}
			foreach (int no in lineNos)
			{
				TLine line = GetLine(no);
				int feaNo = _featureTable.Add(line.Feature);
				lineNoMap[line.No] = feaNo;

				TLine feaLine = _topoLineSet.GetLine(feaNo);
				if (feaLine != null) updatedLines.Add(feaLine);
			}
			// Nodes and lines modified in this commit were written with local numbers of added
			// objects, so they are rewritten through the maps as well.
			foreach (int no in modifyNos)
			{
				// Modified objects were already in the table, so they are fetched from the
				// table-backed set by their existing numbers.
				TNode feaNode = _topoLineSet.GetNode(no);
				if (feaNode != null) updatedNodes.Add(feaNode);
				TLine feaLine = _topoLineSet.GetLine(no);
				if (feaLine != null) updatedLines.Add(feaLine);
			}

			foreach (TNode n in updatedNodes)
			{
				// Both add loops run before any remapping, because nodes refer to lines and lines
				// refer to nodes, so both maps must be complete. Example: LineNos [1073741824, 15]
				// with map {1073741824 to 502} becomes [502, 15].
				List<int> oldLineNos = new List<int>();
				// Line numbers present in lineNoMap are remapped. References to lines that were
				// not added in this commit are kept as they are.
				foreach (int lineNo in n.LineNos)
				{
					if (lineNoMap.ContainsKey(lineNo))
					{
						oldLineNos.Add(lineNoMap[lineNo]);
					}
					else
					{
						oldLineNos.Add(lineNo);
					}
				}
				// The list is rebuilt in place, keeping the original order of the line references.
				n.LineNos.Clear();
				n.LineNos.AddRange(oldLineNos);

				_featureTable.Modify(n.Feature);
			}

			foreach (TLine l in updatedLines)
			{
				// Start and End are remapped only when they are nodes added in this same commit;
				// numbers of existing nodes are kept.
				if (nodeNoMap.ContainsKey(l.Start)) l.Start = nodeNoMap[l.Start];
				if (nodeNoMap.ContainsKey(l.End)) l.End = nodeNoMap[l.End];

				_featureTable.Modify(l.Feature);
			}

		}

		/// <summary>
		/// 一般来说完成编辑提交到数据表后就应该清除掉本地编辑后缓存的修改数据集和编辑日志
		/// </summary>
		private void ClearLocalModify()
		{
			// Direct edit keeps no local copy or log, so there is nothing to clear or reload.
			if (_isDirectEdit)
				return;

			this._localSet.Clear();
			this._localSetStorage.ClearLog();

			// The local set is empty now, so the RefreshData guard lets it reload the whole table,
			// unless snapshot mode is on.
			this.RefreshData();
		}

		/// <summary>
		/// 获取编辑操作的（非稳定）日志管理器
		/// </summary>
		public IMemoryLogManager LocalLogManager
		{
			get
			{
				// Direct edit keeps no memory log, so no local log manager is offered.
				if (_isDirectEdit)
					return null;
				else
					return SystemHelper.CastObject<IMemoryLogManager>(this._localSetStorage.LogManager);
			}
		}

		/// <summary>
		/// 获取编辑操作的（稳定）日志管理器
		/// </summary>
		public ILogManager LogManager
		{
			get
			{
				// The stable log manager is the feature table itself, cast to ILogManager.
				return SystemHelper.CastObject<ILogManager>(this._featureTable);
			}
		}

		/// <summary>
		/// 刷新数据完成的事件
		/// </summary>
		public event EventHandler<FeatureCollectionEvent> RefreshDataCompleted;

		/// <summary>
		/// 回滚到历史快照
		/// </summary>
		/// <param name="snapshotId">快照编号</param>
		public virtual void RolbackToSnapshot(int snapshotId)
		{
			// Without a table that can answer snapshot queries, the rollback does nothing.
			var logManager = SystemHelper.CastObject<IFeatureTableLogManager>(this._featureTable);
			if (logManager == null)
				return;

			// The snapshot's features replace the local set's contents and raise
			// RefreshDataCompleted, the same way RefreshData does.
			var features = logManager.QuerySnapshotObjects(snapshotId, "", null, null);
			RefreshDataFromFeatures(features);
		}

		#endregion

	}
}
