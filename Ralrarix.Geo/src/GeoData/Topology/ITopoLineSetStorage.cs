/*
 * Defines the storage behind a line topology: numbered nodes and lines that are looked up,
 * enumerated, selected by rectangle, and changed one object at a time through add, modify and
 * delete. Compared with ITopoLineSetUpdate, it edits single objects and can modify existing ones.
 * It has no snapping precision, no point-radius selection, no node moves and no line splits. It
 * also carries the next free number and a transaction log manager, and LoadFromStorage fills
 * memory from lists of nodes and lines.
 */
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Log;

namespace Ralrarix.GeoData.Topology
{
    /// <summary>
    /// The class constraint lets lookups such as GetNode and GetLine return null, and new() lets an
    /// implementation create empty nodes and lines with new TNode() and new TLine().
    /// </summary>
    public interface ITopoLineSetStorage<TNode, TLine>
     where TNode : class,ITopoNode, new()
          where TLine : class,ITopoLine, new()
    {
        #region 基础属性
        /// <summary>
        /// 下一个NO
        /// </summary>
        int NextNo
        {
            // AddNode and AddLine require a new number, so after loading objects numbered up to
            // 100 this should be at least 101 to avoid a clash.
            get;
            set;
        }
        /// <summary>
        /// 事务日志管理器
        /// </summary>
        ILogManager LogManager
        {
            // This is the same ILogManager contract whose PushCheckMark and EnumCheckMarks serve
            // the snapshot methods of the feature storage.
            get;
        }
        /// <summary>
        /// 拓扑点数量
        /// </summary>
        int NodeCount
        {
            get;
        }
        /// <summary>
        /// 拓扑线数量
        /// </summary>
        int LineCount
        {
            get;
        }
        /// <summary>
        /// 拓扑数据集的范围
        /// <remarks>如果有拓扑线，为拓扑线的范围；如果没有拓扑线但有拓扑点，为拓扑点的范围；没有拓扑线和拓扑点，为empty</remarks>
        /// </summary>
        Rect Bounds
        {
            // Follows the same lines-first, then-nodes, else-empty rule as
            // ITopoLineSetRead.Bounds.
            get;
        }
        #endregion
        #region 基础方法
        /// <summary>
        /// 查询拓扑点
        /// </summary>
        /// <param name="no">编号</param>
        /// <returns>拓扑点</returns>
        TNode GetNode(int no);
        /// <summary>
        /// 查询拓扑线对象
        /// </summary>
        /// <param name="no">拓扑线的编号</param>
        /// <returns>拓扑线</returns>
        TLine GetLine(int no);
        /// <summary>
        /// 遍历拓扑点
        /// </summary>
        /// <returns></returns>
        List<TNode> EnumNodes();
        /// <summary>
        /// 遍历拓扑线
        /// </summary>
        /// <returns></returns>
        List<TLine> EnumLines();



        /// <summary>
        /// 根据一个拓扑线的起始点和终止点，确定是否存在此拓扑线
        /// </summary>
        /// <param name="start">起始拓扑点</param>
        /// <param name="end">终止拓扑点</param>
        /// <returns></returns>
        TLine GetLineByNode(int start, int end);
        /// <summary>
        /// 在某区域中搜索拓扑点对象
        /// </summary>
        /// <param name="range">区域范围</param>
        /// <returns>List of TopoNode</returns>
        List<TNode> SelectNodes(Rect range);
        /// <summary>
        /// 在某区域中搜索拓扑线对象
        /// </summary>
        /// <param name="range">区域范围</param>
        /// <returns>List of TopoLine</returns>
        List<TLine> SelectLines(Rect range);
        #endregion

        #region 修改操作
        /// <summary>
        /// 增加拓扑点对象：要求no为新数值
        /// </summary>
        /// <param name="node">拓扑点</param>
        /// <returns>拓扑点编号</returns>
        int AddNode(TNode node);
        /// <summary>
        /// 修改拓扑点
        /// </summary>
        /// <param name="node">拓扑点</param>
        /// <returns>成功为true，不成功则返回false</returns>
        bool ModifyNode(TNode node);
        /// <summary>
        /// 拓扑点删除
        /// </summary>
        /// <param name="no">拓扑点的编号</param>
        /// <returns>成功为true，不成功则返回false</returns>
        bool DeleteNode(int no);

        /// <summary>
        /// 增加拓扑线对象：要求no为新数值
        /// </summary>
        /// <param name="line">拓扑线</param>
        /// <returns>拓扑线the No of new created ITopoLine</returns>
        int AddLine(TLine line);
        /// <summary>
        /// 修改拓扑线对象：no不能修改
        /// </summary>
        /// <param name="line">拓扑线</param>  
        /// <returns>success:true, fail:false</returns>
        bool ModifyLine(TLine line);
        /// <summary>
        /// 删除拓扑线对象
        /// </summary>
        /// <param name="no">ITopoLine's No</param>
        /// <returns>success:true, fail:false</returns>
        bool DeleteLine(int no);

        /// <summary>
        /// 清空
        /// </summary>
        void Clear();
        /// <summary>
        /// 载入拓扑矢量的数据到内存
        /// </summary>       
        void LoadFromStorage(List<TNode> nodes, List<TLine> lines);
        #endregion
    }
}
