/*
 * Wraps another ITopoLineSetUpdate so that line additions, node moves, line splits and batch
 * deletions each run inside a named transaction. The order is begin, call the inner set, then
 * commit on return, or roll back and report failure when anything is thrown. Node additions, the
 * precision properties, Clear and LoadFromStorage pass straight through with no transaction. Every
 * begin, commit and rollback uses the same _name given at construction.
 */
using System.Collections.Generic;

using Ralrarix.Kernel;
using Ralrarix.Database;
using System.Windows;

namespace Ralrarix.GeoData.Topology
{
	public class TransactionTopoLineSet<TNode, TLine> : ITopoLineSetUpdate<TNode, TLine>
		where TNode : class, ITopoNode, new()
		where TLine : class, ITopoLine, new()
	{
		/// <summary>
		/// 事务提供者
		/// </summary>
		private ITransaction _transaction;
		/// <summary>
		/// 线网基础功能
		/// </summary>
		private ITopoLineSetUpdate<TNode, TLine> _lineSetUpdate;
		/// <summary>
		/// 事务名称
		/// </summary>
		private string _name;

		public TransactionTopoLineSet(ITransaction transaction, ITopoLineSetUpdate<TNode, TLine> lineSetUpdate, string name)
		{
			_transaction = transaction;
			_lineSetUpdate = lineSetUpdate;
			_name = name;
		}

		/// <summary>
		/// 线段读取接口
		/// </summary>
		public ITopoLineSetRead<TNode, TLine> LineSet
		{
			get { return _lineSetUpdate.LineSet; }
		}

		/// <summary>
		/// 精度
		/// </summary>
		public double Precision
		{
			get { return _lineSetUpdate.Precision; }
			set { _lineSetUpdate.Precision = value; }
		}

		/// <summary>
		/// 高度精度
		/// </summary>
		public double PrecisionY
		{
			get { return _lineSetUpdate.PrecisionY; }
			set { _lineSetUpdate.PrecisionY = value; }
		}

		/// <summary>
		/// 添加节点
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public int AddNodeFromData(Point3 point)
		{
			// Node additions are not wrapped and run directly on the inner set.
			return _lineSetUpdate.AddNodeFromData(point);
		}

		/// <summary>
		/// 添加节点
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public int AddNode(TNode node)
		{
			return _lineSetUpdate.AddNode(node);
		}

		/// <summary>
		/// 添加线
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public int AddLineFromData(Point3[] points)
		{
			// Begin is called outside the try, so an exception from BeginTransaction itself
			// reaches the caller with no rollback.
			_transaction.BeginTransaction(_name);
			int result = -1;
			try
			{
				result = _lineSetUpdate.AddLineFromData(points);
			}
			catch
			{
				_transaction.RollbackTransaction(_name);
				// The exception is swallowed. -1 is also what the inner set returns for a rejected
				// line, so callers cannot tell the two apart.
				return -1;				
			}
			// The commit also happens when the inner call returns -1 or false without throwing.
			// Only exceptions lead to a rollback.
			_transaction.CommitTransaction(_name);
			return result;
		}

		/// <summary>
		/// 添加线
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		public int AddLine(TLine line)
		{
			_transaction.BeginTransaction(_name);
			int result = -1;
			try
			{
				result = _lineSetUpdate.AddLine(line);
			}
			catch
			{
				_transaction.RollbackTransaction(_name);
				return -1;
			}
			_transaction.CommitTransaction(_name);
			return result;
		}

		/// <summary>
		/// 移动节点
		/// </summary>
		/// <param name="nodeNo">节点编号</param>
		/// <param name="positionNew">节点新位置</param>
		/// <returns></returns>
		public bool MoveNode(int nodeNo, Point3 positionNew)
		{
			_transaction.BeginTransaction(_name);
			bool result = false;
			try
			{
				// The inner MoveNode throws for an unknown node number, and here that becomes a
				// rollback and false.
				result = _lineSetUpdate.MoveNode(nodeNo, positionNew);
			}
			catch
			{
				_transaction.RollbackTransaction(_name);
				return false;
			}
			_transaction.CommitTransaction(_name);
			return result;
		}

		/// <summary>
		/// 分割线
		/// </summary>
		/// <param name="lineNo">线编号</param>
		/// <param name="splitIndex">分割点索引号</param>
		/// <param name="splitRatio">分割比例</param>
		/// <returns></returns>
		public bool SplitLine(int lineNo, int splitIndex, double splitRatio)
		{
			_transaction.BeginTransaction(_name);
			bool result = false;
			try
			{
				// An inner split that returns false, for example for an invalid index, is still
				// committed as a transaction with no changes.
				result = _lineSetUpdate.SplitLine(lineNo, splitIndex, splitRatio);
			}
			catch
			{
				_transaction.RollbackTransaction(_name);
				return false;
			}
			_transaction.CommitTransaction(_name);
			return result;
		}

		/// <summary>
		/// 批量删除节点
		/// </summary>
		/// <param name="nos"></param>
		/// <returns></returns>
		public bool DeleteNodes(List<int> nos)
		{
			_transaction.BeginTransaction(_name);
			bool result = false;
			try
			{
				// Nodes that still have lines are skipped by the inner set without an exception,
				// so the batch commits whatever it did delete.
				result = _lineSetUpdate.DeleteNodes(nos);
			}
			catch
			{
				_transaction.RollbackTransaction(_name);
				return false;
			}
			_transaction.CommitTransaction(_name);
			return result;
		}

		/// <summary>
		/// 批量删除线段
		/// </summary>
		/// <param name="nos"></param>
		/// <returns></returns>
		public bool DeleteLines(List<int> nos)
		{
			_transaction.BeginTransaction(_name);
			bool result = false;
			try
			{
				result = _lineSetUpdate.DeleteLines(nos);
			}
			catch
			{
				_transaction.RollbackTransaction(_name);
				return false;
			}
			_transaction.CommitTransaction(_name);
			return result;
		}

		/// <summary>
		/// 清除所有数据
		/// </summary>
		public void Clear()
		{
			// Clearing bypasses the transaction, so it cannot be rolled back through this wrapper.
			_lineSetUpdate.Clear();
		}

		/// <summary>
		/// 批量载入数据（不做重复点检查、不做拓扑关系建立，要求输入的数据已经具备拓扑模型）
		/// </summary>
		/// <param name="nodes"></param>
		/// <param name="lines"></param>
		public void LoadFromStorage(List<TNode> nodes, List<TLine> lines)
		{
			_lineSetUpdate.LoadFromStorage(nodes, lines);
		}
	}
}
