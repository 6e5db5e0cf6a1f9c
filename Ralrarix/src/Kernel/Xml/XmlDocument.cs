/*
 * Turns XML text or bytes into a tree of IXmlNode objects. LoadFromString first tries
 * System.Xml.Linq and wraps the loaded XElement in XmlNodeSystem. If that throws for any reason,
 * it falls back to XmlParserSimple, whose nodes are XmlNodeSimple. XmlNodeSimple keeps children
 * and attributes in singly linked lists with tail pointers and answers slash-separated name paths
 * one child name per segment. If both parsers fail the root stays null, which XmlDataReader treats
 * as an empty document.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Ralrarix.Kernel.Helper;
using System.IO;

namespace Ralrarix.Kernel.Xml
{
    /// <summary>
    /// All parsing happens in the constructor; afterwards the object only hands out the root.
    /// </summary>
    public class XmlDocument
    {
        private IXmlNode _rootNode;

        public IXmlNode GetRootNode()
        {
            return _rootNode;
        }

        public XmlDocument(string str)
        {
            LoadFromString(str);
        }
        /// <summary>
        /// The bytes are decoded to a string before parsing, so an encoding declared inside the XML
        /// plays no part in this decoding step.
        /// </summary>
        public XmlDocument(byte[] data)
        {
            LoadFromString(ConvertToString(data));
        }

        /// <summary>
        /// Without an explicit encoding this uses Encoding.Default, whose code page depends on the
        /// runtime and system settings. The same bytes can therefore decode differently on
        /// different machines.
        /// </summary>
        private static string ConvertToString(byte[] data, Encoding enCode = null)
        {
            if (enCode == null)
            {
                enCode = Encoding.Default;
            }
            char[] utf8Chars = new char[enCode.GetCharCount(data, 0, data.Length)];
            enCode.GetChars(data, 0, data.Length, utf8Chars, 0);
            return new string(utf8Chars);
        }
        
        /// <summary>
        /// The fallback parser runs only after the System.Xml.Linq attempt has failed. Its own
        /// failure is not reported and leaves _rootNode null.
        /// </summary>
        private void LoadFromString(string str)
        {
            if (!LoadXmlSystem(str))
            {
                LoadXmlOld(str);
            }
        }

        /// <summary>
        /// The string is written as UTF-16 little-endian with no byte-order mark, since GetBytes
        /// emits none. The stream is then rewound so the reader starts at the first byte.
        /// </summary>
        private Stream StringToStream(string str)
        {
            MemoryStream stream = new MemoryStream();
            byte[] arr = Encoding.Unicode.GetBytes(str);
            stream.Write(arr, 0, arr.Length);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }
        private bool LoadXmlSystem(string str)
        {
            // Any exception, such as one from malformed XML, is caught and turned into false,
            // which triggers the fallback parser.
            try
            {
                Stream stm = StringToStream(str);                 
                System.Xml.Linq.XElement ele = System.Xml.Linq.XElement.Load(System.Xml.XmlReader.Create(stm));
                _rootNode = new XmlNodeSystem(ele);
                stm.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private bool LoadXmlOld(string str)
        {
            XmlParserSimple xmlParser = new XmlParserSimple();
            if (xmlParser.ParseText(str))
            {
                _rootNode = xmlParser.GetRootNode();
                return true;
            }
            return false;
        }
    }

    #region Internal
    /// <summary>
    /// Holds one attribute name/value pair, chained through pNext to the next attribute of the same
    /// node.
    /// </summary>
    class NodeAttrUnit
    {
        public NodeAttrUnit pNext;
        public string Name = "";
        public string Value = "";
        public NodeAttrUnit()
        {
            pNext = null;
        }
    }
    class NodeAttrUnitArray : List<NodeAttrUnit>
    {

    }
    class XmlNodeArraySimple : List<XmlNodeSimple>
    {

    }

    /// <summary>
    /// Serves as the tree node for the fallback parser. _firstChild and _nextBrother link children
    /// in insertion order, _lastChild and _lastAttr make appends constant time, and _parent points
    /// back up.
    /// </summary>
    class XmlNodeSimple : IXmlNode
    {
        private XmlNodeSimple _parent;
        private NodeAttrUnit _attrList;
        private NodeAttrUnit _lastAttr;
        private XmlNodeSimple _firstChild;
        private XmlNodeSimple _nextBrother;
        private XmlNodeSimple _lastChild;

        public string Value { get; set; }

        public string Name = "";
        public string InnerXml = "";
        public XmlNodeSimple()
        {
            Zero();
        }

        private void Zero()
        {
            _parent = null;
            _attrList = null;
            _lastAttr = null;
            _firstChild = null;
            _nextBrother = null;
            _lastChild = null;
            Value = "";
        }

        internal void SetParent(XmlNodeSimple parent)
        {
            _parent = parent;
        }
        /// <summary>
        /// Appends at the tail so attributes keep their order. GetAttribute returns the first
        /// match, so with duplicate names the earliest wins.
        /// </summary>
        internal void AddAttribute(NodeAttrUnit pAttrUnit)
        {
            if (pAttrUnit == null)
            {
                return;
            }
            if (_lastAttr != null)
            {
                _lastAttr.pNext = pAttrUnit;
            }
            else
            {
                _attrList = pAttrUnit;
            }
            _lastAttr = pAttrUnit;
        }

        /// <summary>
        /// Appends the child after the current last child and makes this node its parent.
        /// </summary>
        internal void AddSubNode(XmlNodeSimple pSubNode)
        {
            if (pSubNode == null)
            {
                return;
            }
            if (_lastChild != null)
            {
                _lastChild._nextBrother = pSubNode;
            }
            else
            {
                _firstChild = pSubNode;
            }
            _lastChild = pSubNode;
            pSubNode.SetParent(this);
        }

        internal bool SearchSubNodes(string subName, List<IXmlNode> results)
        {
            // Looks only at direct children, comparing names with case-sensitive ordinal equality.
            // Entries already in results are discarded first.
            results.Clear();
            for (XmlNodeSimple node = _firstChild; node != null; node = node._nextBrother)
            {
                if (node.Name.Equals(subName))
                {
                    results.Add(node);
                }
            }
            return results.Count > 0;
        }

        // 递归查找匹配某个模式的节点
        internal void RecursivelyFindNodes(List<string> pattern, List<IXmlNode> matchedNodes, bool isSingle)
        {
            // In single mode the search stops once any branch has produced a match, which yields
            // the first match in depth-first child order.
            if (isSingle)
            {
                if (matchedNodes.Count > 0)
                {
                    return;
                }
            }
            // With no segments left, this node itself is the match.
            if (pattern.Count == 0)
            {
                matchedNodes.Add(this);
                return;
            }

            // Each segment is taken off the front, and every matching child gets its own copy of
            // the remaining segments because each sibling must continue with the same remainder.
            // For ["a","b"], this node collects children named a, and each of them collects its
            // children named b.
            string patternName = pattern[0];
            pattern.RemoveAt(0);
            List<IXmlNode> subNodes = new List<IXmlNode>();
            SearchSubNodes(patternName, subNodes);
            for (int i = 0; i < subNodes.Count; i++)
            {
                XmlNodeSimple subNode = (XmlNodeSimple)subNodes[i];
                if (subNode != null)
                {
                    subNode.RecursivelyFindNodes(new List<string>(pattern), matchedNodes, isSingle);
                }
            }
        }

        public IXmlNode SelectSingleNode(string namePath)
        {
            List<IXmlNode> nodes = SelectNodesInner(namePath, true);
            if (nodes.Count > 0)
            {
                return nodes[0];
            }
            return null;
        }

        public List<IXmlNode> SelectNodes(string namePath)
        {
            return SelectNodesInner(namePath, false);
        }
        private List<IXmlNode> SelectNodesInner(string namePath, bool isSingle)
        {
            // A null or empty path matches nothing.
            if (String.IsNullOrEmpty(namePath))
            {
                return new List<IXmlNode>();
            }

            List<string> patternPath = new List<string>();
            string str = namePath;
            // Leading slashes are dropped, then the text is cut at each slash and the rest becomes
            // the final segment, so "/a/b/c" becomes ["a","b","c"]. Matching starts below this
            // node, so its own name is not part of the path.
            while (str.Length > 0 && str[0] == '/')
            {
                str = str.Substring(1);
            }
            int start;
            do
            {
                start = str.IndexOf('/');
                if (start >= 0)
                {
                    patternPath.Add(str.Substring(0, start));
                    str = str.Substring(start + 1);
                }
            }
            while (start > 0);

            patternPath.Add(str);
            List<IXmlNode> pMatchedNodes = new List<IXmlNode>();

            RecursivelyFindNodes(patternPath, pMatchedNodes, isSingle);

            return pMatchedNodes;
        }

        /// <summary>
        /// Returns "" when no attribute has that name, which XmlDataReader's converters turn into a
        /// zero value.
        /// </summary>
        public string GetAttribute(string attrName)
        {
            string result = "";
            for (NodeAttrUnit pAttrUnit = _attrList; pAttrUnit != null; pAttrUnit = pAttrUnit.pNext)
            {
                if (pAttrUnit.Name.Equals(attrName))
                    return pAttrUnit.Value;
            }
            return result;
        }
        /// <summary>
        /// Returns the stored InnerXml text, not markup rebuilt from the current children and
        /// attributes.
        /// </summary>
        public string ToXml()
        {
            return InnerXml.ToString();
        }
    }
    #endregion
}
