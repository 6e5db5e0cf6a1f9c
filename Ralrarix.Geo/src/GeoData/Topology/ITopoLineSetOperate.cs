/*
 * Defines the contracts for a line topology made of numbered nodes and lines. ITopoLineSetRead
 * answers counts and bounds, and looks up lines and nodes by number, by a line's two end nodes, by
 * enumeration, and by selection near a point within a radius or inside a rectangle.
 * ITopoLineSetUpdate adds nodes and lines either from raw Point3 data or as prebuilt objects. It
 * also moves nodes, splits lines, deletes in batches, clears, bulk-loads lists of nodes and lines,
 * and exposes the node-snapping precision. ITopoLineSetAsync joins both sides where data arrive
 * asynchronously, raising DataOperationCompleted and reloading visible data through RefreshData.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Topology
{
    /// <summary>
    /// 线状图拓扑模型只读接口
    /// </summary>
    public interface ITopoLineSetRead<TNode, TLine>
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        #region 基础属性
        
        /// <summary>
        /// 拓扑点数量
        /// </summary>
        int NodeCount
        {
            // Together with LineCount, this tells which branch of the Bounds rule applies.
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
            // For example, a set with one node and no lines reports that node's extent; once any
            // line is added, only the lines' extent counts, even if a node lies outside it. Bounds
            // is empty only when both counts are zero.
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
        /// 根据一个拓扑线的起始点和终止点，确定是否存在此拓扑线
        /// </summary>
        /// <param name="start">起始拓扑点</param>
        /// <param name="end">终止拓扑点</param>
        /// <returns></returns>
        TLine GetLineByNode(int start, int end);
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
        /// 在某区域中搜索一个拓扑点对象
        /// </summary>
        /// <param name="pt">点（测地坐标）</param>
        /// <param name="radius">精度范围</param>
        /// <returns>TopoNode</returns>
        TNode SelectOneNode(Point3 pt, double radius);
        /// <summary>
        /// 在某区域中搜索拓扑点对象
        /// </summary>
        /// <param name="range">区域范围</param>
        /// <returns>List of TopoNode</returns>
        List<TNode> SelectNodes(Rect range);
        /// <summary>
        /// 在某区域中搜索一个拓扑线对象
        /// </summary>
        /// <param name="pt">点（测地坐标）</param>
        /// <param name="radius">精度范围</param>
        /// <returns>TopoLine</returns>
        TLine SelectOneLine(Point3 pt, double radius);
        /// <summary>
        /// 在某区域中搜索拓扑线对象
        /// </summary>
        /// <param name="range">区域范围</param>
        /// <returns>List of TopoLine</returns>
        List<TLine> SelectLines(Rect range);
        #endregion
    }
    /// <summary>
    /// 线状图拓扑模型数据集异步可读接口
    /// </summary>
    public interface ITopoLineSetAsync<TNode, TLine> 
        : ITopoLineSetRead<TNode, TLine>, ITopoLineSetUpdate<TNode, TLine>
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        /// <summary>
        /// 中间环境需要异步读取数据
        /// </summary>
        event EventHandler<OperationEventArgs> DataOperationCompleted;
        /// <summary>
        /// 刷新可视数据
        /// <remarks>为了性能而设置的存储类可能只能直接操作存储上的数据，不能再操作已经载入到内存的修改，所以有此操作</remarks>
        /// </summary>
        void RefreshData(string sqlWhere, Rect? rcWindow, List<string> attrFieldNames);
    }
    /// <summary>
    /// 线状图拓扑模型数据集更新接口
    /// </summary>
    public interface ITopoLineSetUpdate<TNode, TLine>
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        /// <summary>
        /// 线状图拓扑模型
        /// </summary>
        ITopoLineSetRead<TNode, TLine> LineSet
        {
            // Gives the update side a read-only view of the same set, so code holding only
            // ITopoLineSetUpdate can still look up and select nodes and lines.
            get;
        }

        /// <summary>
        /// 节点前后缀精度(当精度不为0的时候，前后缀增加同节点时候相当于拓扑节点之间有半径为Precision的磁性。
        /// 推荐赋值为测算单位为1%厘米)
        /// 修改此值后将会影响地图（刷新一次拓扑库）
        /// </summary>
        double Precision
        {
            // For example, with a Precision of 0.5, a new line end 0.3 from an existing node is
            // treated as that node, while one 0.6 away gets its own node. A value of 0 disables
            // this snapping.
            get;
            set;
        }

        /// <summary>
        /// Y轴精度: 如果-1则是不生效为>=0则表示桶的Y轴精度
        /// 精度算法选择一个拓扑点为中心半径为Precision画一圆
        /// 若这个范围内有其它点返回编号
        /// 
        /// 但是这个半径在大比例尺大地球上面出现不准，因此创建一个矩形
        /// 半径为Precision文中心为拓扑点围氏度方向的圆的半径作为矩形的X轴半径
        /// 同理地球仪的纬度方向的半径作为矩形的Y轴半径
        /// </summary>
        double PrecisionY
        {
            // A value of -1 keeps the single-radius test; 0 or more switches to a rectangle whose
            // Y half-size is this value, so the match area can differ between latitude and
            // longitude.
            get;
            set;
        }

        /// <summary>
        /// 从数据中增加拓扑点对象：根据Point3创建TopoNode
        /// <remarks>返回Index==-1的TopoNode</remarks>
        /// </summary>
        /// <param name="point">Point3</param>
        /// <returns>拓扑点</returns>
        int AddNodeFromData(Point3 point);
        /// <summary>
        /// 从数据中增加拓扑线对象：根据Point3集合创建ITopoLine
        /// 注意必须是自增方式(根据NODE的拓扑)
        /// 不是按照NO自增方式
        /// </summary>
        /// <param name="points">Point3集合</param>
        /// <returns>拓扑线</returns>
        int AddLineFromData(Point3[] points);
        /// <summary>
        /// 增加拓扑点对象：要求no为新数值
        /// </summary>
        /// <param name="node">拓扑点</param>
        /// <returns>拓扑点编号</returns>
        int AddNode(TNode node);
        /// <summary>
        /// 增加拓扑线对象：要求no为新数值
        /// </summary>
        /// <param name="line">拓扑线</param>
        /// <returns>拓扑线的编号</returns>
        int AddLine(TLine line);

        /// <summary>
        /// 移动拓扑节点位置：移动后相关线的位置也改变
        /// </summary>
        /// <param name="nodeNo">编号</param>
        /// <param name="positionNew">新的目标位置</param>
        /// <returns></returns>
        bool MoveNode(int nodeNo, Point3 positionNew);

        /// <summary>
        /// 拆分拓扑线
        /// </summary>
        /// <param name="lineNo">线编号</param>
        /// <param name="splitIndex">拆分点所在线段的序号</param>
        /// <param name="splitRatio">拆分点在线段上的比例</param>
        /// <returns></returns>
        bool SplitLine(int lineNo, int splitIndex, double splitRatio);
        /// <summary>
        /// 批量删除拓扑点
        /// </summary>
        /// <param name="nos">点编号列表</param>
        /// <returns>success:true, fail:false</returns>
        bool DeleteNodes(List<int> nos);
        /// <summary>
        /// 批量删除拓扑线对象
        /// </summary>
        /// <param name="nos">ITopoLine's No</param>
        /// <returns>success:true, fail:false</returns>
        bool DeleteLines(List<int> nos);
        /// <summary>
        /// 清空
        /// </summary>
        void Clear();
        /// <summary>
        /// 载入拓扑矢量的数据到内存
        /// </summary>         
        void LoadFromStorage(List<TNode> nodes, List<TLine> lines);
    }
}
