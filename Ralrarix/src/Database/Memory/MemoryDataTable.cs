using System;

namespace Ralrarix.Database.Memory
{
    /// <summary>
    /// Values step by 100, leaving room between kinds.
    /// </summary>
    public enum MemoryTableLogType//内部使用只读数据表(在无处理类型情况下)
    {
        //前缀'C_'是Common的缩写
        None = 0,//不处理
        //前缀'L_'是Log的缩写//日志表,记录增加、删除或修改历史
        Log=100,
        MultiLog=200,//多次修改一次记录也产生一条Log
        LogFeatureStorage = Log, LogSubTable = MultiLog//要素表的日志（主表/附表）
    }

    public enum MemoryTableType
    {
        //前缀'C_'是Common的缩写
        Common = 0,//普通记录

        //空间数据表
        Spatial = 100,
        SpatialObject = Spatial, FeatureStorage = Spatial//要素表，同Spatial
    }
}
