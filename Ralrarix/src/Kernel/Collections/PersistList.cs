/*
 * List of reference types that serializes as one XML text value. WriteXml turns the whole list
 * into a string through ObjectSerializeHelper. ReadXml reads the element content back and parses
 * it with the same helper before filling the list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using Ralrarix.Kernel.Storage;


namespace Ralrarix.Kernel.Collections
{
    /// <summary>
    /// 序列化的队列
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PersistList<T> : List<T>, IXmlSerializable where T : class
    {
        #region IXmlSerializable 成员

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            List<T> lstStr;

            string strList = reader.ReadElementContentAsString();
            lstStr = ObjectSerializeHelper.ListFromString<T>(strList);

            // Existing items are cleared first, so a read replaces the contents rather than
            // appending.
            Clear();
            this.AddRange(lstStr);
        }

        public void WriteXml(XmlWriter writer)
        {
            string str = ObjectSerializeHelper.ListToString(this);

            writer.WriteString(str);
        }

        #endregion
    }
}
