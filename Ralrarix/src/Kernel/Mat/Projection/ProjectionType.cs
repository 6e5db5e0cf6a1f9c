/*
 * Kinds take implicit values 0 to 5, and PROJECT_END takes 6, the number of real kinds, so it can
 * serve as a loop bound or count.
 */
namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 投影类型；ISODISTANCE_XY 与 PROJECT_END 之间为球面方位投影
    /// </summary>
    public enum ProjectionType
    {
        ISODISTANCE_XY,     //等距方位投影
        ISOANGLE_XY,        //等角方位投影
        ISOSQUARE_XY,       //等积方位投影
        RIGUI_XY,           //日晷(心射)方位投影
        ZHENGSHE_XY,        //正射方位投影
        PINGSHE_XY,         //平射方位投影
        PROJECT_END
    }
}
