using System;
using System.Globalization;
using System.IO ;
using System.Text;
using System.Xml;
using System.Windows.Media;
using System.Windows;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Storage
{	
	/// <summary>Dom格式XML文件编码器类
	/// <para>XML用来存储比较复杂的数据，它是一种主从关系之间的数据存储。它
	/// 可以存储空间结构特征，系统设置，单元符号到文件之前的数据转移都可以通过 XML
	/// 格式文件来完成。</para>
	/// </summary>
	/// <remarks>
	/// <para> XML通常被设计成通用的编码器，可扩展的，有结构的文件格式，可以在网络上传输
	/// 数据，其文件扩展名为 `.xml'。XML的编码器设计可以遵从 DTD-XML（Document
	/// Type Definition-XML Fromat）标准。
	/// </para>
	/// <para>GML (geography markup language) is a xml international standard, created by OpenGIS
	/// consortium. This library doesn't support gml format. This library uses another xml document to store the private
	/// data.
	/// </para>
	/// <para>推荐使用Stream流来处理文件事物，这样可以吧文件内存缓冲和实际文件操作分开，提高效率。</para>
	/// </remarks>
	/// <code>
	/// XmlDataWriter writer=new XmlDataWriter();
	/// writer.WriteSubNode( "book", "soccer" , null );
	/// writer.WriteSubNode( "page", 90 ,null);
	/// writer.WriteSubNode( "pagewidth", 210.5 ,null);
	/// writer.WriteSubNode( "colorstatus", true ,null);
	/// </code>
	public class XmlDataWriter:IDisposable
	{
        private XmlDocument _document;
        /// <summary>
        /// 创建编码器类
        /// </summary>
        public XmlDataWriter()
        {
            _document = new XmlDocument();
            // The default root element is mexml; writes without a parent attach under it.
            _document.LoadXml("<mexml></mexml>");
        }

        /// <summary>
        /// 创建编码器类
        /// </summary>
        /// <param name="pDomDocument">装载XMl的文件节点</param>
        public XmlDataWriter( XmlDocument pDomDocument )
		{
            // The given document is used as is; if it has no root element, writes without a parent
            // throw.
            _document = pDomDocument;
		}
        /// <summary>
        /// 释放文档引用
        /// </summary>
        public void Dispose()
        {
            // Only drops the reference; later calls on this writer throw.
            _document = null;
        }

        /// <summary>
        /// 获取Document
        /// </summary>
        public XmlDocument Document
		{
            get { return _document; }
		}
		
		/// <summary>
		/// 返回XML的字符串
		/// </summary>
		/// <returns>xml的字符串</returns>
		public override string ToString()
		{
            return _document.OuterXml;						
		}
		#region 写函数
		/// <summary>
		/// 向子节点写数据
		/// </summary>
		/// <param name="subNodeName">节点名称</param>
		/// <param name="val">子节点的值</param>
		/// <param name="fatherNode">父节点，如果为空，则为根节点</param>
		/// <returns>子节点</returns>
		/// <example>将文件类型的数据作为节点名称存入父节点
		/// <code>
		/// XmlDataWriter writer=new XmlDataWriter();
		/// writer.WriteSubNode( "book", "soccer", null);
		/// </code>
		/// <para>将文本类型的数据作为子节点加入父节点</para>
        /// </example>
        public XmlNode WriteSubNode(string subNodeName, string val, XmlNode fatherNode)
        {
            string nodeName = subNodeName;
            // Null is treated like an empty string, and an empty value creates an element with no
            // text child.
            if (val == null)
                val = "";
            nodeName.ToLower();
            // The element name is used exactly as passed.
            XmlElement pExtraNode = _document.CreateElement(nodeName);
            if (val != "")
            {
                XmlText strNode = _document.CreateTextNode(val);
                pExtraNode.AppendChild(strNode);
            }
            XmlElement pDocumentElem = _document.DocumentElement;
            if (fatherNode != null)
            {
                fatherNode.AppendChild(pExtraNode);
            }
            else
            {
                pDocumentElem.AppendChild(pExtraNode);
            }
            return pExtraNode;
        }
		/// <summary>写子节点Int值</summary>
		/// <param name="subNodeName">子节点名</param>
		/// <param name="val">子节点值</param>
		/// <param name="fatherNode">父节点</param>
		/// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, int val, XmlNode fatherNode)
        {
            return WriteSubNode(subNodeName, val.ToString(), fatherNode);

        }
/// <summary>写子节点Long值</summary>
/// <param name="subNodeName">子节点名</param>
/// <param name="val">子节点值</param>
/// <param name="fatherNode">父节点</param>
/// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, long val, XmlNode fatherNode)
        {
            return WriteSubNode(subNodeName, val.ToString(), fatherNode);

        }
        /// <summary>写子节点Short值</summary>
        /// <param name="subNodeName">子节点名</param>
        /// <param name="val">子节点值</param>
        /// <param name="fatherNode">父节点</param>
        /// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, short val, XmlNode fatherNode)
        {
            return WriteSubNode(subNodeName, val.ToString(), fatherNode);

        }
        /// <summary>写子节点Float值</summary>
        /// <param name="subNodeName">子节点名</param>
        /// <param name="val">子节点值</param>
        /// <param name="fatherNode">父节点</param>
        /// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, float val, XmlNode fatherNode)
        {
            // Float and double are written with the invariant culture, so the decimal separator
            // is always a dot.
            return WriteSubNode(subNodeName, val.ToString(CultureInfo.InvariantCulture), fatherNode);

        }
        /// <summary>写子节点Double值</summary>
        /// <param name="subNodeName">子节点名</param>
        /// <param name="val">子节点值</param>
        /// <param name="fatherNode">父节点</param>
        /// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, double val, XmlNode fatherNode)
        {
            return WriteSubNode(subNodeName, val.ToString(CultureInfo.InvariantCulture), fatherNode);

        }
        /// <summary>写子节点Byte值</summary>
        /// <param name="subNodeName">子节点名</param>
        /// <param name="val">子节点值</param>
        /// <param name="fatherNode">父节点</param>
        /// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, byte val, XmlNode fatherNode)
        {
            return WriteSubNode(subNodeName, val.ToString(), fatherNode);
        }
        /// <summary>写子节点Ushort值</summary>
        /// <param name="subNodeName">子节点名</param>
        /// <param name="val">子节点值</param>
        /// <param name="fatherNode">父节点</param>
        /// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, ushort val, XmlNode fatherNode)
        {
            return WriteSubNode(subNodeName, val.ToString(), fatherNode);
        }
        /// <summary>写子节点Uint值</summary>
        /// <param name="subNodeName">子节点名</param>
        /// <param name="val">子节点值</param>
        /// <param name="fatherNode">父节点</param>
        /// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, uint val, XmlNode fatherNode)
        {
            return WriteSubNode(subNodeName, val.ToString(), fatherNode);
        }
        Color ReverseColor(Color color)
        {
            // Swaps red and blue and forces alpha to 255. Example: R=10, G=20, B=30 becomes R=30,
            // G=20, B=10, fully opaque.
            return Color.FromArgb(255, color.B, color.G, color.R);
        }
        /// <summary>写子节点Color值</summary>
        /// <param name="subNodeName">子节点名</param>
        /// <param name="val">子节点值</param>
        /// <param name="fatherNode">父节点</param>
        /// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, Color val, XmlNode fatherNode)
        {
            Color  cl= this.ReverseColor(val);
            // The stored integer comes from the swapped colour, so readers must swap red and blue
            // back.
            return WriteSubNode(subNodeName,ColorHelper.ColorToInt(cl).ToString(), fatherNode);
        }
        /// <summary>写子节点boolean值</summary>
        /// <param name="subNodeName">子节点标识符</param>
        /// <param name="val">子节点值</param>
        /// <param name="fatherNode">父节点，如果为空，则为根节点</param>
        /// <returns>XmlNode：子节点</returns>
        public XmlNode WriteSubNode(string subNodeName, bool val, XmlNode fatherNode)
        {
            if (val)
            {
                // Booleans are stored as 1 or 0.
                return WriteSubNode(subNodeName, "1", fatherNode);
            }
            else
            {
                return WriteSubNode(subNodeName, "0", fatherNode);

            }

        }
        /// <summary>设置属性值</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
		/// <example>设置节点的属性值，比如设置一个节点为蓝色，可以在节点后面添加节点属性
		/// <code>
		/// XmlDataWriter writer=new XmlDataWriter();
		/// writer.SetAttribute("color", "blue", node);
		/// </code>
		/// </example>
        public bool SetAttribute(string key, string val, XmlNode node)
        {
            // Null or empty values are not written and return false; the node must be an
            // XmlElement or the cast throws.
            if (node == null || val == null || string.IsNullOrEmpty(val))
                return false;
            ((XmlElement)node).SetAttribute(key, val);
            return true;
        }
		/// <summary>设置节点属性</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">整数类型属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, int val, XmlNode node)
        {
            return SetAttribute(key, val.ToString(), node);
        }
		/// <summary>设置节点属性</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">长整类型属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, long val, XmlNode node)
        {
            return SetAttribute(key, val.ToString(), node);
        }
		/// <summary>设置节点属性</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">短整类型属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, short val, XmlNode node)
        {
            return SetAttribute(key, val.ToString(), node);
        }

		/// <summary>设置节点属性</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">浮点类型属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, float val, XmlNode node)
        {
            return SetAttribute(key, val.ToString(CultureInfo.InvariantCulture), node);
        }
		/// <summary>设置节点属性</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">双精度浮点类型属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, double val, XmlNode node)
        {
            return SetAttribute(key, val.ToString(CultureInfo.InvariantCulture), node);
        }
		/// <summary>设置节点属性</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">字节类型属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, byte val, XmlNode node)
        {
            return SetAttribute(key, val.ToString(), node);
        }
		/// <summary>设置节点属性</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">布尔类型属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, bool val, XmlNode node)
        {
            if (val)
            {
                // Always returns true, whatever the inner call returns.
                SetAttribute(key, 1, node);
            }
            else
            {
                SetAttribute(key, 0, node);
            }
            return true;

        }
		/// <summary>设置属性值</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, ushort val, XmlNode node)
        {
            return SetAttribute(key, val.ToString(), node);
        }
		/// <summary>设置属性值</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, uint val, XmlNode node)
        {
            return SetAttribute(key, val.ToString(), node);
        }
		/// <summary>设置属性值</summary>
		/// <param name="key">属性名</param>
		/// <param name="val">属性值</param>
		/// <param name="node">节点</param>
		/// <returns>成功则返回true，否则返回false</returns>
        public bool SetAttribute(string key, Color val, XmlNode node)
        {
            Color cl= this.ReverseColor(val);
            return SetAttribute(key, ColorHelper.ColorToInt(cl).ToString(), node);
        }
		/// <summary>从整型数组中写子节点</summary>
		/// <param name="subNodeName">子节点名</param>
		/// <param name="keys">键数列</param>
		/// <param name="values">值数列</param>
		/// <param name="fatherNode">父节点</param>
		/// <returns>XmlNode：子节点</returns>
        public XmlNode WriteMapping(string subNodeName, int[] keys, int[] values, XmlNode fatherNode)
        {
            // Mismatched lengths or empty arrays yield null and create no node.
            if (keys.Length != values.Length)
                return null;
            int nCount = keys.Length;
            if (nCount <= 0)
                return null;
            StringBuilder str = new StringBuilder();

            // The first pair is absolute, the rest are differences from the previous pair.
            // Example: keys 10, 15, 30 and values 1, 1, 4 give "10 1 5 0 15 3 ".
            str.AppendFormat("{0} {1} ", keys[0], values[0]);
            for (int i = 1; i < nCount; i++)
            {
                str.AppendFormat("{0} {1} ", keys[i] - keys[i - 1], values[i] - values[i - 1]);
            }
            XmlNode childNode = WriteSubNode(subNodeName, str.ToString(), fatherNode);
            // count holds the number of pairs, so a reader knows how many to decode.
            SetAttribute("count", nCount, childNode);
            return childNode;
        }
		/// <summary>从整型数列中写子节点</summary>
		/// <param name="subNodeName">子节点名</param>
		/// <param name="keys">键数列</param>
		/// <param name="fatherNode">父节点</param>
		/// <returns>XmlNode：子节点</returns>
        public XmlNode WriteArray(string subNodeName, int[] keys, XmlNode fatherNode)
        {
            int nCount = keys.Length;
            if (nCount <= 0)
                return null;
            StringBuilder str = new StringBuilder();
            // Delta coded as in WriteMapping. Example: 5, 7, 12 gives "5 2 5 ". A null array
            // throws.
            str.AppendFormat("{0} ", keys[0]);
            for (int i = 1; i < nCount; i++)
            {
                str.AppendFormat("{0} ", keys[i] - keys[i - 1]);
            }
            XmlNode childNode = WriteSubNode(subNodeName, str.ToString(), fatherNode);
            SetAttribute("count", nCount, childNode);
            return childNode;
        }
		/// <summary>写矩形数据</summary>
		/// <param name="nodeName">节点名</param>
		/// <param name="rect">矩形</param>
		/// <param name="fatherNode">父节点</param>
		/// <returns>XmlNode：创建的子节点</returns>
		public XmlNode WriteRect( string nodeName , Rect rect ,XmlNode fatherNode)
		{
            XmlNode pRectNode;
			if( String.IsNullOrEmpty( nodeName) )
			{
				pRectNode=WriteSubNode( "rect", "" ,fatherNode);
			}
			else
			{
				pRectNode=WriteSubNode( nodeName, "" ,fatherNode);
			}
            // Stored as double attributes left, top, right and bottom.
            SetAttribute("left", rect.Left, pRectNode);
            SetAttribute("top", rect.Top, pRectNode);
            SetAttribute("right", rect.Right, pRectNode);
            SetAttribute("bottom", rect.Bottom, pRectNode);
			return pRectNode;
		}
		/// <summary>写点列数组</summary>
		/// <param name="nodeName">节点名</param>
		/// <param name="llx">左下x坐标</param>
		/// <param name="lly">左下y坐标</param>
		/// <param name="dfRatio">压缩比</param>
		/// <param name="points">点列数组</param>
		/// <param name="fatherNode">父节点</param>
		/// <returns>XmlNode：创建的子节点</returns>
		public XmlNode WritePointArray(string nodeName, double llx , double lly,double dfRatio ,Point[] points,XmlNode fatherNode)
		{
            XmlNode pPointsNode = null;
            if (points != null)
            {
                StringBuilder str = new StringBuilder();
                int[] Point = new int[points.Length * 2];
                for (int j = 0; j < points.Length; j++)
                {
                    // Each point is shifted by the origin, divided by dfRatio and truncated toward
                    // zero, then delta coded. Example: llx 100, ratio 0.5 and x 101.3 give 1.3 /
                    // 0.5 = 2.6, stored as 2.
                    Point[2 * j] = (int)((points[j].X - llx) / dfRatio);
                    Point[2 * j + 1] = (int)((points[j].Y - lly) / dfRatio);
                    if (j == 0)
                    {
                        str.AppendFormat("{0} {1} ", Point[2 * j], Point[2 * j + 1]);
                    }
                    else
                    {
                        str.AppendFormat("{0} {1} ", Point[2 * j] - Point[2 * (j - 1)], Point[2 * j + 1] - Point[2 * (j - 1) + 1]);
                    }
                }
                pPointsNode = WriteSubNode(nodeName, str.ToString(), fatherNode);
                SetAttribute("count", points.Length, pPointsNode);
            }
            else
            {
                // Null points still create the node, with count 0 and no text.
                pPointsNode = WriteSubNode(nodeName, "", fatherNode);
                SetAttribute("count", 0, pPointsNode);
            }			
			return pPointsNode;
		}
		#endregion
		/// <summary>
		/// 保存到流文件
		/// </summary>
		/// <param name="stream">二进制的字节流</param>
        public void Save(Stream stream)
        {
            // Encoding.Default is the system code page, so readers must use the same one. Closing
            // the writer also closes the given stream.
            StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.Default);
            writer.Write(_document.OuterXml);
            writer.Flush();
            writer.Close();
        }
	}
}
