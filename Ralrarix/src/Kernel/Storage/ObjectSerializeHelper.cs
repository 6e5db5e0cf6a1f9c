/*
 * Turns objects into self-describing text or UTF-8 bytes and back. ToString uses a JSON envelope
 * when the object casts to IPersistJson; otherwise it uses an XML envelope that holds the type
 * name, the assembly full name and the object's own XML as a string. FromString picks a reader
 * from the first characters of the text: '{' means JSON, a four-character prefix header means the
 * prefix form, and anything else is read as the XML envelope. It then rebuilds the recorded type
 * by loading the named assembly. Lists are stored as a serialized list of per-element strings
 * inside one more envelope, and failures return null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Storage
{
    public class ObjectSerializeHelper
    {
        /// <summary>
        /// Length of both prefix headers below. Text shorter than this is never treated as
        /// prefixed.
        /// </summary>
        private const int _headerLength = 4;
        private const string _zipHeader = "#z00";
        private const string _commonHeader = "#000";
        private const string _listRoot = "ListRoot";
        private const string _listCountName = "Count";
        private const string _listElemPrefix = "Elem";

        /// <summary>
        /// A null object becomes the empty string from ToString before it is encoded.
        /// </summary>
        public static byte[] ToBytes(object dataObject)
        {
            return ToBytes(ToString(dataObject));
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and hands the text to FromStringTyped, so all stored forms
        /// are accepted.
        /// </summary>
        public static T FromBytes<T>(byte[] data) where T : class
        {
            return FromStringTyped<T>(FromBytes(data));
        }

        /// <summary>
        /// Copies by an XML round trip of the runtime type, without envelopes. Only what
        /// XmlSerializer writes reaches the copy. A serialization failure gives the empty string,
        /// which FromString turns into null.
        /// </summary>
        public static object Clone(object srcObject)
        {
            if (srcObject == null)
            {
                return null;
            }
            string strObject = XmlSerializeHelper.ToString(srcObject);
            return XmlSerializeHelper.FromString(srcObject.GetType(), strObject);
        }

        public static string ToString(object dataObject)
        {
            if (dataObject == null)
            {
                return "";
            }
            // 利用json格式进行序列化
            IPersistJson jsPersist = SystemHelper.CastObject<IPersistJson>(dataObject);
            if (jsPersist != null)
            {
                return ToJsonString(dataObject);
            }
            // 再利用xml格式进行序列化
            Type typeInfo = dataObject.GetType();
            string strObjectData = XmlSerializeHelper.ToString(dataObject);
            // The object's XML is stored as a string inside the envelope, so it is escaped there
            // and parsed a second time on load. Type holds Type.ToString(), which FromString later
            // passes to Assembly.GetType.
            ObjectXmlPersistData xmlPersist = new ObjectXmlPersistData()
            {
                Type = typeInfo.ToString(),
                Assembly = typeInfo.Assembly.FullName,
                Data = strObjectData
            };
            return XmlSerializeHelper.ToString(xmlPersist);
        }

        /// <summary>
        /// Prefixed text is deserialized directly as T, ignoring the type and assembly names it
        /// carries. Other text is rebuilt as its recorded type by FromString and then passed
        /// through SystemHelper.CastObject&lt;T&gt;.
        /// </summary>
        public static T FromStringTyped<T>(string strData) where T : class
        {
            if (HasPrefixAssemblyHeader(strData))
            {
                return FromStringTypedWithPrefix<T>(strData);
            }
            return SystemHelper.CastObject<T>(FromString(strData));
        }

        public static object FromString(string strData)
        {
            // The '{' test comes first, so JSON text is never parsed as an envelope. Prefixed text
            // is tried before XML parsing.
            if (IsJsonHeader(strData))
            {
                return FromJsonString(strData);
            }
            if (HasPrefixAssemblyHeader(strData))
            {
                return FromStringWithPrefix(strData);
            }
            // Any remaining text must be an XML envelope. Text that does not parse as one yields
            // null.
            ObjectXmlPersistData xmlPersist = XmlSerializeHelper.FromString<ObjectXmlPersistData>(strData);
            if (null == xmlPersist)
            {
                return null;
            }
            // The assembly is loaded by the full name recorded at save time, and the type is found
            // by its recorded Type.ToString() text. Both must still resolve when the data is read.
            Assembly assemblyInfo = Assembly.Load(xmlPersist.Assembly);
            if (null == assemblyInfo)
            {
                return null;
            }
            Type typeInfo = assemblyInfo.GetType(xmlPersist.Type);
            if (null == typeInfo)
            {
                return null;
            }
            return XmlSerializeHelper.FromString(typeInfo, xmlPersist.Data);
        }

        /// <summary>
        /// The envelope carries the object itself as Data, plus the class name the object reports
        /// through GetJsonClassName. An object that is not IPersistJson gives the literal empty
        /// JSON object.
        /// </summary>
        private static string ToJsonString(object dataObject)
        {
            IPersistJson jsPersist = SystemHelper.CastObject<IPersistJson>(dataObject);
            if (jsPersist == null)
            {
                return "{}";
            }
            Type typeInfo = dataObject.GetType();
            ObjectJsonPersistData jsonPersist = new ObjectJsonPersistData()
            {
                Type = typeInfo.ToString(),
                Assembly = typeInfo.Assembly.FullName,
                ClassName = jsPersist.GetJsonClassName(),
                Data = dataObject,
            };
            return SystemHelper.ToJsonString(jsonPersist);
        }

        /// <summary>
        /// Parses the outer envelope as ObjectJsonPersistData first. It then turns Data back into
        /// text with ToString and re-reads it as the recorded type under the recorded class name.
        /// </summary>
        private static object FromJsonString(string strData)
        {
            Type typePersist = typeof(ObjectJsonPersistData);
            ObjectJsonPersistData jsonPersist = SystemHelper.CastObject<ObjectJsonPersistData>(SystemHelper.CreateFromJson(typePersist, "ObjectJsonPersistData", strData));
            if (jsonPersist == null)
            {
                return null;
            }
            Assembly assemblyInfo = Assembly.Load(jsonPersist.Assembly);
            if (null == assemblyInfo)
            {
                return null;
            }
            Type typeInfo = assemblyInfo.GetType(jsonPersist.Type);
            if (null == typeInfo)
            {
                return null;
            }
            return SystemHelper.CreateFromJson(typeInfo, jsonPersist.ClassName, jsonPersist.Data.ToString());
        }

        public static byte[] ListToBytes<T>(List<T> list) where T : class
        {
            return ToBytes(ListToString(list));
        }

        /// <summary>
        /// Each element goes through ToString, so a null element becomes an empty string. The list
        /// of strings goes through ToString again and is wrapped in an XML envelope naming the list
        /// type. The result is three levels deep: outer envelope, then the string list's XML, then
        /// one inner envelope per element.
        /// </summary>
        public static string ListToString<T>(List<T> list) where T : class
        {
            Type listType = list.GetType();
            List<string> strList = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                strList.Add(ToString(list[i]));
            }
            string strData = ToString(strList);
            ObjectXmlPersistData xmlPersist = new ObjectXmlPersistData()
            {
                Type = listType.ToString(),
                Assembly = listType.Assembly.FullName,
                Data = strData
            };
            return XmlSerializeHelper.ToString(xmlPersist);
        }

        public static List<T> ListFromBytes<T>(byte[] data) where T : class
        {
            return ListFromString<T>(FromBytes(data));
        }

        /// <summary>
        /// Reverses ListToString level by level. An empty entry makes FromString return null, so
        /// null elements come back as null. A failure at the outer levels returns an empty list,
        /// never null.
        /// </summary>
        public static List<T> ListFromString<T>(string strData) where T : class
        {
            if (HasPrefixAssemblyHeader(strData))
            {
                return ListFromStringWithPrefix<T>(strData);
            }
            List<T> objList = new List<T>();
            ObjectXmlPersistData xmlPersist = XmlSerializeHelper.FromString<ObjectXmlPersistData>(strData);
            if (null == xmlPersist)
            {
                return objList;
            }
            List<string> strList = FromStringTyped<List<string>>(xmlPersist.Data);
            if (strList == null)
            {
                return objList;
            }
            for(int i =0;i<strList.Count;i++)
            {
                string strObjectData = strList[i];
                objList.Add(SystemHelper.CastObject<T>(FromString(strObjectData)));
            }
            return objList;
        }

        /// <summary>
        /// Splits text of the form type@assembly@payload, in which each '@' must be at index 1 or
        /// later, so neither name is empty. A payload that itself starts with a prefix header is
        /// returned as it is. Otherwise anything before the first '&lt;' is dropped. Example:
        /// 'My.Type@MyAsm@xx&lt;Root/&gt;' gives type 'My.Type', assembly 'MyAsm' and payload
        /// '&lt;Root/&gt;'.
        /// </summary>
        private static bool ExtractAssembly(string strData, out string typeName, out string assemblyName, out string strDataObject)
        {
            strDataObject = strData;

            typeName = assemblyName = "";
            if (string.IsNullOrEmpty(strData))
            {
                return false;
            }
            int nPos = strDataObject.IndexOf('@');
            if (nPos < 1)
            {
                return false;
            }
            typeName = strDataObject.Substring(0, nPos);
            strDataObject = strDataObject.Substring(nPos + 1, strDataObject.Length - nPos - 1);

            nPos = strDataObject.IndexOf('@');
            if (nPos < 1)
            {
                return false;
            }
            assemblyName = strDataObject.Substring(0, nPos);
            strDataObject = strDataObject.Substring(nPos + 1, strDataObject.Length - nPos - 1);

            if (HasPrefixAssemblyHeader(strDataObject))
            {
                return true;
            }

            nPos = strDataObject.IndexOf('<');
            if (nPos > 0)
            {
                strDataObject = strDataObject.Substring(nPos, strDataObject.Length - nPos);
            }
            return true;
        }

        /// <summary>
        /// Only the '#000' header is handled here; '#z00' text passes HasPrefixAssemblyHeader but
        /// yields null. The extracted names are not used, because the payload is read as T.
        /// </summary>
        private static T FromStringTypedWithPrefix<T>(string strData) where T : class
        {
            if (strData.Length < _headerLength)
            {
                return null;
            }
            string strHeader = strData.Substring(0, _headerLength);
            strData = strData.Substring(_headerLength, strData.Length - _headerLength);
            if (strHeader == _commonHeader)
            {
                string strType, strAssembly, strRealData;
                if (!ExtractAssembly(strData, out strType, out strAssembly, out strRealData))
                {
                    return null;
                }
                return SystemHelper.CastObject<T>(XmlSerializeHelper.FromString(typeof(T), strRealData));
            }
            return null;
        }

        /// <summary>
        /// Parses the same way as FromStringTypedWithPrefix, but loads the recorded assembly and
        /// type and deserializes the payload as that type.
        /// </summary>
        private static object FromStringWithPrefix(string strData)
        {
            if (strData.Length < _headerLength)
            {
                return null;
            }
            string strHeader = strData.Substring(0, _headerLength);
            strData = strData.Substring(_headerLength, strData.Length - _headerLength);
            if (strHeader == _commonHeader)
            {
                string strType, strAssembly, strRealData;
                if (!ExtractAssembly(strData, out strType, out strAssembly, out strRealData))
                {
                    return null;
                }
                Assembly assemblyInfo = Assembly.Load(strAssembly);
                if (null == assemblyInfo)
                {
                    return null;
                }
                Type typeInfo = assemblyInfo.GetType(strType);
                if (null == typeInfo)
                {
                    return null;
                }
                return XmlSerializeHelper.FromString(typeInfo, strRealData);
            }
            return null;
        }

        /// <summary>
        /// After the header and the two names, the payload must be a serialized list of strings,
        /// each of which is rebuilt through FromString. Every failure returns the empty list.
        /// </summary>
        private static List<T> ListFromStringWithPrefix<T>(string strData) where T : class
        {
            List<T> objList = new List<T>();
            if (strData.Length < _headerLength)
            {
                return objList;
            }
            string strHeader = strData.Substring(0, _headerLength);
            strData = strData.Substring(_headerLength, strData.Length - _headerLength);
            if (strHeader == _commonHeader)
            {
                string strType, strAssembly;
                string strRealData;
                if (!ExtractAssembly(strData, out strType, out strAssembly, out strRealData))
                {
                    return objList;
                }
                List<string> strList = FromStringTyped<List<string>>(strRealData);
                if (strList == null)
                {
                    return objList;
                }
                for (int i = 0; i < strList.Count; i++)
                {
                    string strObjectData = strList[i];
                    objList.Add(SystemHelper.CastObject<T>(FromString(strObjectData)));
                }
                return objList;
            }
            return objList;
        }

        /// <summary>
        /// Saves the ToString text as UTF-8 through the shared save dialog. The result is false on
        /// cancel or write failure.
        /// </summary>
        public static bool DialogSave(object persist, string fileFilter = "", string fileExt = "", string defaultFileName = "", int filterIndex = 0)
        {
            return StorageHelper.DialogSave(Ralrarix.Kernel.Helper.EncodingHelper.GetUtf8Bytes(ToString(persist)), fileFilter, fileExt, defaultFileName, filterIndex);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or the file cannot be read. Otherwise the
        /// whole file is decoded as UTF-8 and parsed like any stored text.
        /// </summary>
        public static T DialogLoad<T>(string fileFilter = "", int filterIndex = 0) where T : class
        {
            byte[] data = StorageHelper.DialogLoad(fileFilter, filterIndex);
            if (data == null)
            {
                return null;
            }
            return FromStringTyped<T>(Ralrarix.Kernel.Helper.EncodingHelper.GetUtf8String(data, data.Length));
        }

        private static byte[] ToBytes(string str)
        {
            return Ralrarix.Kernel.Helper.EncodingHelper.GetUtf8Bytes(str);
        }

        private static string FromBytes(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            return Ralrarix.Kernel.Helper.EncodingHelper.GetUtf8String(data, data.Length);
        }

        /// <summary>
        /// Only the first character is checked, so whitespace before '{' sends JSON text down the
        /// other paths.
        /// </summary>
        private static bool IsJsonHeader(string strData)
        {
            if (string.IsNullOrEmpty(strData))
            {
                return false;
            }
            return strData[0] == '{';
        }

        /// <summary>
        /// True for both '#000' and '#z00'.
        /// </summary>
        private static bool HasPrefixAssemblyHeader(string strData)
        {
            if (strData.Length < _headerLength)
            {
                return false;
            }
            string strHeader = strData.Substring(0, _headerLength);
            return strHeader == _commonHeader || strHeader == _zipHeader;
        }
    }
}
