/*
 * Reads typed values out of an IXmlNode tree held by one reader, whose root comes either directly
 * or from parsing text with the Ralrarix XmlDocument. Each lookup resolves a slash-separated name
 * path against a given parent node, or against that root when the parent is null. The Read*
 * methods convert the text value of the child found, and the GetAttribute* methods convert an
 * attribute of a node already in hand, using SystemHelper.ToInt, Int64.TryParse or an
 * invariant-culture double parse. Missing nodes, missing attributes and empty text yield the
 * type's zero value instead of throwing. ReadMapping and ReadArray decode space-separated integer
 * lists stored as running differences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Xml
{
    /// <summary>
    /// The only state is the root node, so one instance serves any number of lookups. Every search
    /// method returns an empty result while that root is null.
    /// </summary>
    public class XmlDataReader
    {
        /// <summary>
        /// Only the plain space separates list items, so tabs and line breaks stay inside tokens.
        /// </summary>
        private static char[] _sepArray = new char[] { ' ' };

        /// <summary>
        /// Assigned only by the factory methods and not changed afterwards.
        /// </summary>
        private IXmlNode _rootNode;

        // 构造函数
        private XmlDataReader()
        {
        }
        //
        // 创建XML数据流
        //
        // 参数：
        // rootNode: 根节点
        //
        public static XmlDataReader FromNode(IXmlNode rootNode)
        {
            // The constructor is private, so these factories are the only way to obtain a reader.
            XmlDataReader reader = new XmlDataReader();
            reader._rootNode = rootNode;
            return reader;
        }
        //
        // 从一个XML string中创建XML数据流
        //
        // 参数：
        // xml: 输入XML数据
        //
        public static XmlDataReader FromString(string xml)
        {
            XmlDataReader reader = new XmlDataReader();
            // XmlDocument here is the Ralrarix.Kernel.Xml class, not System.Xml's. It parses in
            // its constructor, and its root stays null if neither of its parsers succeeds, which
            // leaves every later lookup on this reader empty.
            XmlDocument document = new XmlDocument(xml);
            reader._rootNode = document.GetRootNode();
            return reader;
        }
        public IXmlNode RootNode
        {
            get
            {
                return _rootNode;
            }
        }

        /// <summary>
        /// Returns every node matching the path, below fatherNode or below the root when fatherNode
        /// is null. When the reader has no root the result is empty even if a fatherNode is given.
        /// </summary>
        public List<IXmlNode> FindSubNodes(string strPattern, IXmlNode fatherNode)
        {
            List<IXmlNode> result = new List<IXmlNode>();
            if (_rootNode == null)
            {
                return result;
            }

            if (fatherNode == null)
            {
                return _rootNode.SelectNodes(strPattern);
            }
            else
            {
                return fatherNode.SelectNodes(strPattern);
            }
        }
        /// <summary>
        /// Shorthand for FindSubNodeById with empty id arguments, so only the name path decides the
        /// match.
        /// </summary>
        public IXmlNode FindSubNode(string key, IXmlNode fatherNode)
        {
            return FindSubNodeById(key, fatherNode, "", "");
        }
        // 根据名称查找XML节点
        //		key			  指定名称
        //		fatherNode	  父节点。如果为null，则从根节点开始查找
        //		idKey		  属性名称（未使用）
        //		idValue		  属性值（未使用）
        // 返回：
        // 匹配的节点，如果没有匹配的，返回空指针
        public IXmlNode FindSubNodeById(string key, IXmlNode fatherNode, string idKey, string idValue)
        {
            if (_rootNode == null)
            {
                return null;
            }

            if (fatherNode == null)
            {
                return _rootNode.SelectSingleNode(key);
            }
            else
            {
                return fatherNode.SelectSingleNode(key);
            }
        }
        /// <summary>
        /// Returns the found node's Value unchanged, or "" when the reader has no root or the path
        /// matches nothing. Callers therefore cannot tell a missing node from an empty one.
        /// </summary>
        public string ReadString(string key, IXmlNode fatherNode)
        {
            string result = "";
            if (_rootNode == null)
            {
                return result;
            }
            IXmlNode node = null;
            if (fatherNode == null)
            {
                node = _rootNode.SelectSingleNode(key);
            }
            else
            {
                node = fatherNode.SelectSingleNode(key);
            }

            if (node != null)
            {
                result = node.Value;
            }
            else
            {
                result = "";
            }

            return result;
        }
        /// <summary>
        /// Text that SystemHelper.ToInt turns into a nonzero number reads as true. Empty text, a
        /// missing node or a zero value give false.
        /// </summary>
        public bool ReadBoolean(string key, IXmlNode fatherNode)
        {
            bool result;
            int v = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                v = SystemHelper.ToInt(str);
            }
            if (v == 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }
        public Int32 ReadInt32(string key, IXmlNode fatherNode)
        {
            Int32 result = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                result = SystemHelper.ToInt(str);
            }
            return result;
        }
        /// <summary>
        /// Unlike the other integer readers, this uses Int64.TryParse with the current culture.
        /// TryParse sets result back to 0 when the text is not a valid integer, so "12abc" reads as
        /// 0 rather than throwing.
        /// </summary>
        public Int64 ReadInt64(string key, IXmlNode fatherNode)
        {
            Int64 result = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                Int64.TryParse(str, out result);
            }
            return result;
        }
        /// <summary>
        /// The int from SystemHelper.ToInt is narrowed by a cast. In C#'s default unchecked context
        /// out-of-range values wrap, so 40000 becomes -25536.
        /// </summary>
        public Int16 ReadInt16(string key, IXmlNode fatherNode)
        {
            Int16 result = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                result = (short)SystemHelper.ToInt(str);
            }
            return result;
        }
        public float ReadFloat(string key, IXmlNode fatherNode)
        {
            float result = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                // atof uses double.TryParse with the invariant culture, so unparsable text silently
                // becomes 0.
                result = (float)atof(str.ToString());
            }
            return result;
        }
        public double ReadDouble(string key, IXmlNode fatherNode)
        {
            double result = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                result = atof(str.ToString());
            }
            return result;
        }
        /// <summary>
        /// Narrowed by cast in the same way: unchecked, 300 becomes 44 and -1 becomes 255.
        /// </summary>
        public Byte ReadByte(string key, IXmlNode fatherNode)
        {
            Byte result = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                result = (byte)SystemHelper.ToInt(str);
            }
            return result;
        }
        /// <summary>
        /// Unchecked narrowing: 70000 becomes 4464 and -1 becomes 65535.
        /// </summary>
        public UInt16 ReadUInt16(string key, IXmlNode fatherNode)
        {
            UInt16 result = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                result = (ushort)SystemHelper.ToInt(str);
            }
            return result;
        }
        /// <summary>
        /// A negative int converts to a large unsigned value, so unchecked -1 becomes 4294967295.
        /// </summary>
        public UInt32 ReadUInt32(string key, IXmlNode fatherNode)
        {
            UInt32 result = 0;
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                result = (uint)SystemHelper.ToInt(str);
            }
            return result;
        }

        /// <summary>
        /// Interprets the integer as a Windows-style COLORREF: red in the low byte, green in the
        /// next and blue in the third, with the top byte ignored and alpha forced to 255. So 255
        /// (0x0000FF) gives opaque red and 16711680 (0xFF0000) gives opaque blue. Without a value
        /// the result is the default Color, with all four channels zero, which is transparent
        /// black.
        /// </summary>
        public Color ReadColor(string key, IXmlNode fatherNode)
        {
            Color result =new Color();
            string str = ReadString(key, fatherNode);
            if (!String.IsNullOrEmpty(str))
            {
                UInt32 colorRef = (uint)SystemHelper.ToInt(str);
                result = Color.FromArgb(255, GetRValue(colorRef), GetGValue(colorRef), GetBValue(colorRef));
            }
            return result;
        }
        //根据nd的Attribute转换为属性值
        public string GetAttributeString(string key, IXmlNode node)
        {
            // Returns "" only for a null node. Otherwise it passes through whatever the node's
            // GetAttribute gives for the name.
            string result = "";
            if (node != null)
            {
                result = node.GetAttribute(key);
            }
            return result;
        }

        //根据attribute 名称查找相应的值，
        public Int32 GetAttributeInt32(string key, IXmlNode node)
        {
            Int32 result = 0;
            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                result = SystemHelper.ToInt(str);
            }
            return result;
        }
        //根据nd的Attribute转化为bool，如果属性值非0，则为true，否则为false
        //		key		  属性名称
        //		node	  XML节点
        public bool GetAttributeBoolean(string key, IXmlNode node)
        {
            // Applies the same nonzero-means-true rule as ReadBoolean, but to an attribute.
            bool result = false;
            Int32 v = GetAttributeInt32(key, node);
            if (v == 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }
        //根据attribute 名称查找相应的值，
        public Int64 GetAttributeInt64(string key, IXmlNode node)
        {
            // Uses the same current-culture Int64.TryParse as ReadInt64, so bad text gives 0
            // rather than an exception.
            Int64 result = 0;
            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                Int64.TryParse(str, out result);
            }
            return result;
        }
        public Int16 GetAttributeInt16(string key, IXmlNode node)
        {
            Int16 result = 0;
            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                result = (short)SystemHelper.ToInt(str);
            }
            return result;
        }
        public float GetAttributeFloat(string key, IXmlNode node)
        {
            float result = 0;
            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                // The float and double readers go through atof, which accepts group separators and
                // exponents. So "1,234.5" reads as 1234.5 and "1.5e3" as 1500.
                result = (float)atof(str.ToString());
            }
            return result;
        }
        public double GetAttributeDouble(string key, IXmlNode node)
        {
            double result = 0;
            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                result = (double)atof(str.ToString());
            }
            return result;
        }
        public Byte GetAttributeByte(string key, IXmlNode node)
        {
            Byte result = 0;
            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                result = (byte)SystemHelper.ToInt(str);
            }
            return result;
        }
        public UInt16 GetAttributeUInt16(string key, IXmlNode node)
        {
            UInt16 result = 0;
            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                result = (ushort)SystemHelper.ToInt(str);
            }
            return result;
        }
        public UInt32 GetAttributeUInt32(string key, IXmlNode node)
        {
            UInt32 result = 0;

            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                result = (uint)SystemHelper.ToInt(str);
            }
            return result;
        }

        /// <summary>
        /// Applies the same COLORREF decoding as ReadColor, but to an attribute.
        /// </summary>
        public Color GetAttributeColor(string key, IXmlNode node)
        {
            Color result = new Color();
            string str = GetAttributeString(key, node);
            if (!String.IsNullOrEmpty(str))
            {
                UInt32 colorRef = (uint)SystemHelper.ToInt(str);
                result = Color.FromArgb(255, GetRValue(colorRef), GetGValue(colorRef), GetBValue(colorRef));
            }
            return result;
        }

        /// <summary>
        /// Reads the child named "rect" and passes its left and top, width right - left and height
        /// bottom - top to RectHelper.CreateNormalized. For example, left 10, top 5, right 30,
        /// bottom 25 gives origin (10,5) with size 20 by 20. Without a rect child the result is new
        /// Rect(), at the origin with zero size.
        /// </summary>
        public Rect ReadRect(IXmlNode fatherNode)
        {
            IXmlNode node = FindSubNode("rect", fatherNode);
            if (node == null)
            {
                return new Rect();
            }
            // Missing attributes read as 0, so a rect with only right and bottom set measures from
            // the origin.
            double left = GetAttributeDouble("left", node);
            double top = GetAttributeDouble("top", node);
            double right = GetAttributeDouble("right", node);
            double bottom = GetAttributeDouble("bottom", node);

            return RectHelper.CreateNormalized(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Works like the other overload but with a caller-chosen child name; a null or empty name
        /// falls back to "rect".
        /// </summary>
        public Rect ReadRect(string strNode, IXmlNode fatherNode)
        {
            IXmlNode node;
            if (string.IsNullOrEmpty(strNode))
            {
                node = FindSubNodeById("rect", fatherNode, "", "");
            }
            else
            {
                node = FindSubNodeById(strNode, fatherNode, "", "");
            }
            Rect result = new Rect();
            if (node != null)
            {
                double left = GetAttributeDouble("left", node);
                double top = GetAttributeDouble("top", node);
                double right = GetAttributeDouble("right", node);
                double bottom = GetAttributeDouble("bottom", node);
                return RectHelper.CreateNormalized(left, top, right - left, bottom - top);
            }
            return result;
        }

        /// <summary>
        /// Unlike ReadString, this takes a node already found and returns its Value, or "" for a
        /// null node.
        /// </summary>
        public string ReadNodeValue(IXmlNode node)
        {
            if (node == null)
            {
                return "";
            }
            else
            {
                return node.Value.ToString();
            }
        }

        // 从XML中加载一个映射关系（通常在映射关系在XML中用字符串保存）：
        //		strSubNode	  孩子节点
        //		resultKeys	  映射结果中的Key
        //		resultValues  映射结果中的Value
        //		fatherNode	  父节点
        // 返回：
        // 是否成功
        public bool ReadMapping(string strSubNode, List<int> resultKeys, List<int> resultValues, IXmlNode fatherNode)
        {
            // The output lists are cleared first, so on any false return they are empty rather
            // than holding earlier entries.
            resultKeys.Clear();
            resultValues.Clear();

            IXmlNode node = FindSubNode(strSubNode, fatherNode);
            if (node == null)
            {
                return false;
            }
            // The node was looked up only for its count attribute. The same path is read again
            // here for the text, so both refer to the first match of strSubNode.
            string str = ReadString(strSubNode, fatherNode);
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // count caps how many pairs are decoded. A count of 0 decodes none, so the method then
            // returns false.
            int count = GetAttributeInt32("count", node);
            StringToMapping(str, resultKeys, resultValues, count);

            // True only when at least one pair was decoded.
            return resultKeys.Count > 0;
        }

        // 从XML中加载一个数组结果（通常在数组在XML中用字符串保存）：
        //		strSubNode	  孩子节点
        //		fatherNode	  父节点
        // 返回：
        // 结果数组
        public List<int> ReadArray(string strSubNode, IXmlNode fatherNode)
        {
            List<int> intArrayValues = new List<int>();

            // Returns an empty list when the child is missing. Otherwise the child's count
            // attribute caps how many values are taken from its text.
            IXmlNode node = FindSubNode(strSubNode, fatherNode);
            if (node == null)
            {
                return intArrayValues;
            }
            string str = ReadString(strSubNode, fatherNode);
            int count = GetAttributeInt32("count", node);
            return StringToArray(str, count);
        }

        // 根据字符串（通常保存XML中，用空格分开）转化成映射关系：
        //		mappingString	字符串
        //		aKey			Key
        //		aValue			Value
        //		count			个数
        // 返回：
        // 无
        public void StringToMapping(string mappingString, List<int> aKey, List<int> aValue, int count)
        {
            aKey.Clear();
            aValue.Clear();

            string[] sArray = mappingString.Split(_sepArray);
            //解析字符以空格符为分隔符进行分隔，生成的子字符串存储在数组sArray中。
            if (sArray == null || sArray.Length < 2)
            {
                // Fewer than two tokens cannot form a pair, so both lists stay empty.
                return;
            }

            // Tokens are read as key/value pairs, up to count pairs or as many whole pairs as the
            // text holds, and a trailing odd token is ignored. Every pair after the first is a
            // difference added to the previous decoded pair. For example, "10 20 5 5 3 1" with
            // count 3 gives keys 10, 15, 18 and values 20, 25, 26.
            for (int i = 0; i < Math.Min(count, sArray.Length / 2); i++)
            {
                int nKey = SystemHelper.ToInt(sArray[i * 2]);
                int nValue = SystemHelper.ToInt(sArray[i * 2 + 1]);

                if (i > 0)
                {
                    // k is the current count, so k - 1 is the previous decoded entry. This branch
                    // only runs for i > 0, when at least one entry exists.
                    int k = aKey.Count;
                    aKey.Add(aKey[k - 1] + nKey);
                    aValue.Add(aValue[k - 1] + nValue);
                }
                else
                {
                    aKey.Add(nKey);
                    aValue.Add(nValue);
                }
            }
        }

        // 根据字符串（通常保存XML中，用空格分开）转化成结果数组：
        //		arrayString		字符串
        //		count			个数
        // 返回：
        // 字符串转化以后的结果
        public List<int> StringToArray(string arrayString, int count)
        {
            // A negative count makes the List constructor throw ArgumentOutOfRangeException;
            // otherwise count is only the starting capacity.
            List<int> intArrayValues = new List<int>(count);
            string[] sArray = arrayString.Split(_sepArray);
            if (sArray == null)
            {
                return intArrayValues;
            }

            // Takes at most count tokens, each after the first added to the running total. For
            // example, "5 3 2" with count 3 gives 5, 8, 10, and with count 2 gives 5, 8.
            for (int i = 0; i < Math.Min(count, sArray.Length); i++)
            {
                int nValue = SystemHelper.ToInt(sArray[i]);

                if (i > 0)
                {
                    intArrayValues.Add(intArrayValues[intArrayValues.Count - 1] + nValue);
                }
                else
                {
                    intArrayValues.Add(nValue);
                }
            }
            return intArrayValues;
        }

#region Assistant Method
        /// <summary>
        /// Invariant-culture parse. A failure leaves result at 0.
        /// </summary>
        private double atof(string s)
        {
            double result = 0;
            double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// Keeps the lowest 8 bits, so 0x12345678 gives 0x78.
        /// </summary>
        private byte LOBYTE(UInt32 w)
        {
            return (byte)(w & 0xff);
        }

        private byte GetRValue(UInt32 rgb)
        {
            return LOBYTE(rgb);
        }

        /// <summary>
        /// Shifting by 8 brings the second-lowest byte down for green; blue uses a shift of 16 to
        /// take the third byte.
        /// </summary>
        private byte GetGValue(UInt32 rgb)
        {
            return LOBYTE(rgb >> 8);
        }

        private byte GetBValue(UInt32 rgb)
        {
            return LOBYTE(rgb >> 16);
        }

        
#endregion

    }
}
