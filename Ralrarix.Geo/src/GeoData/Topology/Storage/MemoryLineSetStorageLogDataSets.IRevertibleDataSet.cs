/*
 * Adapts the memory storage's undo callbacks to IRevertibleDataSet, one class for nodes and one
 * for lines. Each explicit interface member only forwards to the matching LogNode or LogLine
 * method of _topoStorage: reading by number and undoing an add, a modify or a delete. Any undo
 * logic therefore lives in the storage and not in these classes.
 */
using Ralrarix.Kernel;
using Ralrarix.Kernel.Log;
using System.Windows;

namespace Ralrarix.GeoData.Topology.Storage
{
	#region Log.IRevertibleDataSet 实现
	/// <summary>
	/// 存储的节点可回退数集
	/// </summary>
	/// <typeparam name="TNode"></typeparam>
	/// <typeparam name="TLine"></typeparam>
	partial class MemoryLineSetStorageNodeLogDataSet<TNode, TLine> : IRevertibleDataSet<TNode>
		where TNode : class, ITopoNode, new()
		where TLine : class, ITopoLine, new()
	{
		#region IRevertibleDataSet 成员

		TNode IRevertibleDataSet<TNode>.GetData(int no)
		{
			// The log reads nodes by number through this path and reverts them through the three
			// Undo members below, all on the same storage object.
			return _topoStorage.LogNodeGetData(no);
		}

		void IRevertibleDataSet<TNode>.UndoModify(TNode data)
		{
			_topoStorage.LogNodeUndoModify(data);
		}

		void IRevertibleDataSet<TNode>.UndoDelete(TNode data)
		{
			_topoStorage.LogNodeUndoDelete(data);
		}

		void IRevertibleDataSet<TNode>.UndoAdd(TNode data)
		{
			_topoStorage.LogNodeUndoAdd(data);
		}

		#endregion
	}

	/// <summary>
	/// 存储的线段可回退数集
	/// </summary>
	/// <typeparam name="TNode"></typeparam>
	/// <typeparam name="TLine"></typeparam>
	partial class MemoryLineSetStorageLineLogDataSet<TNode, TLine> : IRevertibleDataSet<TLine>
		where TNode : class, ITopoNode, new()
		where TLine : class, ITopoLine, new()
	{
		#region IRevertibleDataSet 成员

		TLine IRevertibleDataSet<TLine>.GetData(int no)
		{
			// Mirrors the node data set for lines: every call lands on the LogLine methods of the
			// same storage.
			return _topoStorage.LogLineGetData(no);
		}

		void IRevertibleDataSet<TLine>.UndoModify(TLine data)
		{
			_topoStorage.LogLineUndoModify(data);
		}

		void IRevertibleDataSet<TLine>.UndoDelete(TLine data)
		{
			_topoStorage.LogLineUndoDelete(data);
		}

		void IRevertibleDataSet<TLine>.UndoAdd(TLine data)
		{
			_topoStorage.LogLineUndoAdd(data);
		}

		#endregion
	}
	#endregion
}
