namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 缓冲数据
    /// </summary>
    internal class OsgBufferData : OsgObject
    {
    }
}
