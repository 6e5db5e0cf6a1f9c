/*
 * Reads a default user-data container by skipping seven bytes and one string, keeping none of it.
 */
namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// Osg默认用户数据容器
    /// </summary>
    internal class OsgDefaultUserDataContainer : OsgObject
    {
        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            reader.ReadBytes(7);

            reader.ReadString();
        }

        #endregion
    }
}
