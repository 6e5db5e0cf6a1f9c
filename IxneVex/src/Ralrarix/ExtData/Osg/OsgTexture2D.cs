/*
 * Reads a 2D texture by skipping 92 bytes, then reads an image only when a true flag follows;
 * otherwise Image stays null.
 */
namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 2D纹理：对应osg::Texture2D
    /// </summary>
    internal class OsgTexture2D : OsgTexture
    {
        #region 属性

        /// <summary>
        /// 图像
        /// </summary>
        public OsgImage Image;

        #endregion

        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            reader.ReadBytes(92);

            if (reader.ReadBoolean())
            {
                Image = reader.ReadImage();
            }
        }

        #endregion
    }
}
