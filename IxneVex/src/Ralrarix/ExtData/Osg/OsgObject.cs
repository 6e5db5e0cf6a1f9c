/*
 * Base for every OSG object read from the stream. Load reads the id, name and data variance, then
 * calls ReadAttributes, which subclasses override to read their own fields.
 */
using System;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg对象：对应osg::Object
    /// </summary>
    internal class OsgObject
    {
        #region 属性

        /// <summary>
        /// 名字
        /// </summary>
        public string Name = "";

        /// <summary>
        /// id
        /// </summary>
        public int Id;

        /// <summary>
        /// dataVariance
        /// </summary>
        public int DataVariance;

        #endregion

        #region 方法

        public virtual void Load(OsgBinaryReader reader)
        {
            // Only an id above CurrentId loads the body and raises CurrentId; with CurrentId 5, an
            // id of 3 reads just the id.
            Id = reader.ReadInt32();
            if (Id > reader.CurrentId)
            {
                reader.CurrentId = Id;
                Name = reader.ReadString();
                DataVariance = reader.ReadInt32();
                ReadAttributes(reader);
            }
        }

        protected virtual void ReadAttributes(OsgBinaryReader reader)
        {

        }

        #endregion
    }
}
