/*
 * Wraps either an XElement or a bare attribute value behind IXmlNode, so path lookups can return
 * elements and attributes alike. Paths are '/'-separated names. MoveToLeafElement walks every
 * segment but the last through child elements, and the last name is then looked up as a child
 * element. In SelectSingleNode only, it may also match an attribute. A node built from an
 * attribute value has no element, so it only answers Value and ToXml; lookups on it return null,
 * an empty list or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Ralrarix.Kernel.Xml
{
    /// <summary>
    /// Xml节点
    /// </summary>
    class XmlNodeSystem : IXmlNode
    {
        /// <summary>
        /// XElement表示一个节点
        /// </summary>
        private XElement _xe;
        /// <summary>
        /// 节点属性的值，没有对应Xml，只随节点一起使用
        /// </summary>
        private string _attrValue;
        /// <summary>
        /// 构造
        /// </summary>
        public XmlNodeSystem(XElement xe)
        {
            _xe = xe;
        }
        /// <summary>
        /// 构造
        /// </summary>
        public XmlNodeSystem(string attrValue)
        {
            _attrValue = attrValue;
        }
        /// <summary>
        /// 值
        /// </summary>
        public string Value
        {
            get
            {
                if (_xe != null)
                {
                    // XElement.Value concatenates the text of all descendants, not only the
                    // element's direct text.
                    return _xe.Value;
                }
                return _attrValue;
            }
        }
        private static char[] _pathSep = { '/' };
        private static XElement MoveToLeafElement(XElement fatherElement, string namePath, out string lastName)
        {
            // With no '/' in the path, the whole path is the last name and the starting element is
            // returned unchanged.
            lastName = namePath;
            if (fatherElement == null)
            {
                return fatherElement;
            }
            if (namePath.Length > 0 && namePath[0] == '/')
            {
                // 与简单解析器一致：去掉开头的"/"，节点本身也算作自己的子节点
                namePath = namePath.TrimStart('/');
                lastName = namePath;
                // Example: for <a><b/></a> and the path "/a/b", the wrapper lets "a" resolve to
                // the node itself, and the walk ends with lastName "b".
                fatherElement = new XElement(fatherElement.Name, fatherElement);
            }
            if (namePath.IndexOf('/') < 0)
            {
                return fatherElement;
            }
            var names = namePath.Split(_pathSep);
            var xeFather = fatherElement;
            // Only the first names.Length - 1 segments are walked: "b/c/d" steps into b and then
            // c, and leaves lastName "d".
            for (int i = 0; i < names.Length - 1; i++)
            {
                var name = names[i];
                xeFather = xeFather.Element(name);
                if (xeFather == null)
                {
                    // A missing segment leaves xeFather null, which the callers treat as not
                    // found.
                    break;
                }
            }
            lastName = names[names.Length - 1];
            return xeFather;
        }
        /// <summary>
        /// 选择一个子节点，由路径指出
        /// </summary>
        public IXmlNode SelectSingleNode(string namePath)
        {
            if (_xe == null)
            {
                return null;
            }
            string lastName;
            var xeFather = MoveToLeafElement(_xe, namePath, out lastName);
            if (xeFather == null)
            {
                return null;
            }
            // A child element wins over an attribute of the same name.
            var xResult = xeFather.Element(lastName);
            if (xResult != null)
            {
                return new XmlNodeSystem(xResult);
            }
            var xAttr = xeFather.Attribute(lastName);
            if (xAttr != null)
            {
                // Attribute results carry only the value string.
                return new XmlNodeSystem(xAttr.Value);
            }
            return null;

        }
        /// <summary>
        /// 选择一组子节点，由路径指出
        /// </summary>
        public List<IXmlNode> SelectNodes(string namePath)
        {
            if (_xe == null)
            {
                return new List<IXmlNode>();
            }
            string lastName;
            var xeFather = MoveToLeafElement(_xe, namePath, out lastName);
            if (xeFather == null)
            {
                return new List<IXmlNode>();
            }
            // Only elements are collected here; attributes are not matched, unlike in
            // SelectSingleNode.
            var eles = xeFather.Elements(lastName);
            var list = new List<IXmlNode>();
            foreach (XElement ele in eles)
            {
                list.Add(new XmlNodeSystem(ele));
            }
            return list;
        }
        /// <summary>
        /// 获取该节点一个属性的值
        /// </summary>
        public string GetAttribute(string attrName)
        {
            if (_xe == null)
            {
                return "";
            }
            // Returns the first matching attribute's value, or an empty string when there is none.
            foreach (XAttribute attr in _xe.Attributes(attrName))
            {
                if (attr.Name == attrName)
                {
                    return attr.Value;
                }
            }
            return "";
        }
        /// <summary>
        /// 转化成Xml字符串
        /// </summary>
        public string ToXml()
        {
            string s = "";
            if (_xe != null)
            {
                s = _xe.ToString();
            }
            else
            {
                s = _attrValue;
            }
            // Either kind of content is returned inside a mexml element; an attribute-only node
            // puts its raw value inside that wrapper.
            return "<mexml>" + s + "</mexml>";
        }
    }
}
