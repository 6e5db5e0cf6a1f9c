/*
 * Names reference ellipsoids with implicit values starting at 0 for datumDelambre, so inserting or
 * reordering members renumbers the later ones.
 */
namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 参考椭球体类型
    /// </summary>
    public enum DatumType
    {
        datumDelambre,
        datumEverest,
        datumBessel,
        datumClarke1866,
        datumClarke1880,
        datumHelmert,
        datumHayford,
        datumCrezov,
        datumW1975,
        datumCN1980,
        datumWGS84,
        datumTokyo,
        datumChina2000
    }
}
