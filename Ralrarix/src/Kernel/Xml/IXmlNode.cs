using System.Collections.Generic;

namespace Ralrarix.Kernel.Xml
{
    /// <summary>
    /// XML节点（System.Xml.Linq解析的节点和简单解析器的节点共用）
    /// </summary>
    public interface IXmlNode
    {
        /// <summary>
        /// 节点的文本值
        /// </summary>
        string Value { get; }

        /// <summary>
        /// 按路径（"a/b/c"）查找第一个子节点，没有时为null
        /// </summary>
        IXmlNode SelectSingleNode(string namePath);

        /// <summary>
        /// 按路径查找所有匹配的子节点
        /// </summary>
        List<IXmlNode> SelectNodes(string namePath);

        /// <summary>
        /// 取属性值
        /// </summary>
        string GetAttribute(string attrName);

        /// <summary>
        /// 节点的XML文本
        /// </summary>
        string ToXml();
    }
}
