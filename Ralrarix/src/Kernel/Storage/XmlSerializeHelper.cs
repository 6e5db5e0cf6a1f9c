/*
 * Round-trips objects through XmlSerializer as bare XML strings, with no declaration, no
 * indentation and no namespace attributes. Before deserializing, the root element is renamed to
 * the name the target type expects: its XmlRoot element name, or else the last segment of its type
 * name. Text saved under another class name can therefore still be read. Both directions swallow
 * exceptions and return an empty string or null.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Ralrarix.Kernel.Storage
{
    public class XmlSerializeHelper
    {
        /// <summary>
        /// Used both for the writer settings and for the bytes built in FromString, which are
        /// encoded and decoded with this same encoding.
        /// </summary>
        private static readonly System.Text.Encoding EncodingType = System.Text.Encoding.Unicode;

        public static string ToString(object dataObject)
        {
            if (dataObject == null)
            {
                return "";
            }
            try
            {
                StringBuilder textString = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(textString, DefaultWriterSettings);
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // xsi and xsd declarations to the root.
                ns.Add("", "");
                // 第二个参数 为要序列化的节点的根节点 默认情况为序列化后类似<ArrayOfString><String>......</String></ArrayOfString>即是类型名在第二个节点
                XmlSerializer serializer = new XmlSerializer(dataObject.GetType(), "");
                serializer.Serialize(writer, dataObject, ns);
                return textString.ToString();
            }
            catch(Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Builds a new settings object on every call. ConformanceLevel.Auto accepts whatever the
        /// serializer writes.
        /// </summary>
        static XmlWriterSettings DefaultWriterSettings
        {
            get
            {
                return new XmlWriterSettings
                {
                    Indent = false,
                    Encoding = EncodingType,
                    ConformanceLevel = ConformanceLevel.Auto,
                    OmitXmlDeclaration = true,
                };
            }
        }

        public static TValue FromString<TValue>(string strDataObject) where TValue:class 
        {
            return (TValue)FromString(typeof(TValue), strDataObject);
        }

        /// <summary>
        /// Null or empty text gives null, and so does any deserialization error.
        /// </summary>
        public static object FromString(Type objType, string strDataObject)
        {
            if (string.IsNullOrEmpty(strDataObject))
            {
                return null;
            }
            Stream memoryStream = null;
            TextReader reader = null;
            try
            {
                strDataObject = VerifyObjectData(objType, strDataObject);
                memoryStream = new MemoryStream(EncodingType.GetBytes(strDataObject));
                reader = new StreamReader(memoryStream, EncodingType);
                XmlSerializer xz = new XmlSerializer(objType);
                return xz.Deserialize(reader);
            }
            catch(Exception)
            {
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the root name between the first character and the first '&gt;', dropping '/' and
        /// cutting at whitespace: '&lt;Foo a="1"&gt;' gives 'Foo', and '&lt;Foo/&gt;' gives 'Foo'.
        /// The text must begin with the root's '&lt;'.
        /// </summary>
        private static string ExtractDataClassName(string strDataObject)
        {
            int nPos = strDataObject.IndexOf('>');
            if (nPos > 1)
            {
                string strName = strDataObject.Substring(1, nPos - 1).Replace("/", "").Trim();
                int nSpace = strName.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' });
                return nSpace > 0 ? strName.Substring(0, nSpace) : strName;
            }
            return "";
        }

        /// <summary>
        /// Takes the part after the last '.' or '+', so the nested type 'A.B+C' gives 'C'.
        /// </summary>
        private static string ExtractTypeClassName(Type objType)
        {
            string strTypeName = objType.ToString();
            int nPos = strTypeName.LastIndexOfAny(new char[] { '.', '+' });
            if (nPos > 1)
            {
                return strTypeName.Substring(nPos + 1, strTypeName.Length - nPos - 1);
            }
            return strTypeName;
        }

        private static string VerifyObjectData(Type objType, string strDataObject)
        {
            try
            {
                string strTypeName = ExtractTypeClassName(objType);
                // Generic type names end in a bracketed argument list; List<string> gives
                // 'String]', so such types are never renamed.
                if (strTypeName.IndexOf(']') >= 0)
                {
                    return strDataObject;
                }
                XmlRootAttribute rootAttr = (XmlRootAttribute)Attribute.GetCustomAttribute(objType, typeof(XmlRootAttribute));
                if (rootAttr != null && !string.IsNullOrEmpty(rootAttr.ElementName))
                {
                    strTypeName = rootAttr.ElementName;
                }
                string strDataClassName = ExtractDataClassName(strDataObject);
                if (strDataClassName == strTypeName)
                {
                    return strDataObject;
                }
                // Rewrites the root element. With data '<Old a="1">x</Old>' and expected name
                // 'New', the opening rest ' a="1">' and the content 'x' are kept, giving '<New
                // a="1">x</New>'. A root with no '</' makes Substring throw, and the text is
                // returned unchanged.
                int nOpenEnd = strDataObject.IndexOf('>');
                int nCloseStart = strDataObject.LastIndexOf("</");
                string strOpenRest = strDataObject.Substring(1 + strDataClassName.Length, nOpenEnd - strDataClassName.Length);
                string strContent = strDataObject.Substring(nOpenEnd + 1, nCloseStart - nOpenEnd - 1);
                return "<" + strTypeName + strOpenRest + strContent + "</" + strTypeName + ">";
            }
            catch
            {
            }
            return strDataObject;
        }
    }
}
