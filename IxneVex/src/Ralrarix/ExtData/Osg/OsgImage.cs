namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 图像：对应osg::Image
    /// </summary>
    internal class OsgImage : OsgBufferData
    {
        #region 属性

        /// <summary>
        /// 数据：一般是png格式的buffer
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName;

        #endregion
    }
}
