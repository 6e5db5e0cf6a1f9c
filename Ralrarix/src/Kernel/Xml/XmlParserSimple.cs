/*
 * Parses XML text into a tree of XmlNodeSimple objects with a hand-written scanner. ParseText
 * pulls tokens from XmlTokenizer and skips processing instructions and comments. It sends tags to
 * NewElement and gives text to the node on top of the stack. NewElement classifies each tag as
 * open, close or self-closing, pushes and pops nodes on _stackNode, and splits attributes out of
 * the tag text by tracking quotes and '='. Start positions on _stackPos move in step with
 * _stackNode, so PopElement can copy each node's source text into InnerXml. Nodes and attributes
 * are allocated into lists of 512 entries that the parser keeps.
 */
using System;
using System.Collections.Generic;

namespace Ralrarix.Kernel.Xml
{
    /// <summary>
    /// Declared in this namespace, so it is used here instead of
    /// System.Collections.Generic.Stack&lt;T&gt;; Pop on an empty stack does nothing and Peek on
    /// one returns default(T).
    /// </summary>
    class Stack<T> : List<T>
    {
        public Stack()
        {
        }
        internal void Push(T p)
        {
            this.Add(p);
        }
        internal void Pop()
        {
            if (this.Count > 0)
            {
                this.RemoveAt(this.Count - 1);
            }
        }
        internal T Peek()
        {
            if (this.Count > 0)
            {
                return this[this.Count - 1];
            }
            // PopElement relies on this: popping the root makes Peek return null, which clears
            // _topNode.
            return default(T);
        }
    }
    /// <summary>
    /// 简单的XML解析器
    /// </summary>
    class XmlParserSimple
    {
        private const int OPEN_TAG = 0;
        private const int CLOSE_TAG = 1;
        private const int OPEN_CLOSE_TAG = 2;

        /// <summary>
        /// Chunk size for the node and attribute lists; a new list is started once the current one
        /// holds this many.
        /// </summary>
        private const int Alloc_ArraySize = 512;

        private const string openCloseEndBracket = "/>";
        private const string closeBeginBracket = "</";
        private const string startQuote = "<?";
        private const string endQuote = "?>";
        private const string startComment = "<!--";
        private const string endComment = "-->";

        private XmlNodeSimple _topNode;
        private XmlNodeSimple _rootNode;
        private Stack<XmlNodeSimple> _stackNode = new Stack<XmlNodeSimple>();
        private Stack<int> _stackPos = new Stack<int>();
        private List<NodeAttrUnitArray> _attrArrays = new List<NodeAttrUnitArray>();
        private List<XmlNodeArraySimple> _nodeArrays = new List<XmlNodeArraySimple>();
        private NodeAttrUnitArray _curAttrArray;
        private XmlNodeArraySimple _curNodeArray;
        private XmlTokenizer _tokenizer;
        private int _nodeStartPos;


        /// <summary>
        /// 构造
        /// </summary>
        public XmlParserSimple()
        {
            _topNode = null;
            _rootNode = null;
            AllocAttrArray();
            AllocNodeArray();
            // Pre-sizes the stacks for 128 levels of nesting; deeper documents still parse,
            // because the lists grow.
            _stackNode.Capacity = 128;
            _stackPos.Capacity = 128;
            _tokenizer = null;
            _nodeStartPos = 0;
        }
        /// <summary>
        /// 取根节点
        /// </summary>
        public XmlNodeSimple GetRootNode()
        {
            return _rootNode;
        }
        /// <summary>
        /// 解析文本
        /// </summary>
        public bool ParseText(string text)
        {
            // A new tokenizer is made on each call; the node stacks and allocation lists are not
            // reset here.
            _tokenizer = new XmlTokenizer(text);
            _nodeStartPos = 0;
            string s;
            _tokenizer.NextElement(out s);
            // An empty token ends parsing; the method always returns true, even for unbalanced
            // tags.
            while (s.Length > 0)
            {
                if (s[0] == '<')
                {
                    //< ...
                    bool isQuote = false;
                    // A token starting with '<?' or '<!' is skipped only when it is a complete
                    // processing instruction or comment; any other '<!' token, such as a
                    // declaration, is parsed as an element.
                    char c = s[1];
                    if (c == '?' || c == '!')
                    {
                        if (s.StartsWith(startQuote) && s.EndsWith(endQuote))
                        {
                            isQuote = true;
                        }
                        else if (s.StartsWith(startComment) && s.EndsWith(endComment))
                        {
                            isQuote = true;
                        }
                    }
                    if (!isQuote)
                    {
                        NewElement(s);
                    }
                }
                else
                {
                    if (_topNode != null)
                    {
                        // Each text token replaces the top node's Value, so when text is split
                        // around child elements only the last piece is kept.
                        _topNode.Value = s;
                    }
                }
                _tokenizer.NextElement(out s);
            }
            return true;
        }
        /// <summary>
        /// 压入一个节点，开始解析一个节点属性
        /// </summary>
        private void PushElement(XmlNodeSimple node)
        {
            // The first element becomes the root: it is added to its own sub-nodes and given no
            // parent, matching XmlNodeSystem, where a path starting with '/' counts a node as its
            // own child.
            if (_topNode == null)
            {
                _rootNode = node;
                _rootNode.AddSubNode(_rootNode);
                _rootNode.SetParent(null);
            }
            else
            {
                _topNode.AddSubNode(node);
            }
            _stackNode.Push(node);
            // Start positions are pushed together with the nodes, so both stacks always have the
            // same depth.
            _stackPos.Push(_nodeStartPos);
            _topNode = node;
        }
        /// <summary>
        /// 弹出一个节点
        /// </summary>
        private void PopElement()
        {
            if (_topNode != null)
            {
                int nodeStartPos = _stackPos.Peek();
                // InnerXml runs from the node's opening '<' to the end of the current token, so it
                // includes the node's own tags: for "<a><b/></a>", node a gets all 11 characters
                // once "</a>" has been read.
                _topNode.InnerXml = new string(_tokenizer.GetCharBase(), nodeStartPos, _tokenizer.GetCurPos() - nodeStartPos);
            }
            _stackPos.Pop();
            _stackNode.Pop();
            // A close tag with no matching open tag leaves both stacks empty and _topNode null.
            _topNode = _stackNode.Peek();
        }
        /// <summary>
        /// 从解析出的一个元素创建一个节点，解析属性
        /// </summary>
        private void NewElement(string strElement)
        {
            string s;
            string name;
            int tagStyle;
            // Self-closing is tested first, so "<br/>" is not taken for an open tag.
            if (strElement.EndsWith(openCloseEndBracket))
            {
                //开闭白元素
                tagStyle = OPEN_CLOSE_TAG;
                // Strips '<' and '/>': "<br/>" (5 characters) gives Substring(1, 2) = "br".
                s = strElement.Substring(1, strElement.Length - 1 - 2);
                //该节点开始的地方
                _nodeStartPos = _tokenizer.GetCurPos() - strElement.Length;
            }
            else if (strElement.StartsWith(closeBeginBracket))
            {
                //闭标签
                tagStyle = CLOSE_TAG;
                // Strips '</' and '>': "</a>" gives Substring(2, 1) = "a".
                s = strElement.Substring(2, strElement.Length - 2 - 1);
            }
            else
            {
                //开标签
                tagStyle = OPEN_TAG;
                // Strips '<' and '>', leaving the name and any attributes.
                s = strElement.Substring(1, strElement.Length - 1 - 1);
                //该节点开始的地方
                _nodeStartPos = _tokenizer.GetCurPos() - strElement.Length;
            }
            int blankPos = -1;
            // Only a space separates the name from the attributes; tabs and line breaks are not
            // split on, and close tags are never split.
            if (tagStyle != CLOSE_TAG)
            {
                //不是闭标签
                //寻找一个空白(开始节点名称和属性的空白)
                blankPos = s.IndexOf(' ', 0);
            }
            if (blankPos < 0)
            {
                //没有属性
                name = s; //节点名
                //处理开关
                switch (tagStyle)
                {
                    case OPEN_TAG:
                        //开标签
                        PushElement(AllocNode(name));
                        break;
                    case CLOSE_TAG:
                        //闭标签
                        PopElement();
                        break;
                    case OPEN_CLOSE_TAG:
                        //开关白元素
                        PushElement(AllocNode(name));
                        // A self-closing element is pushed and popped at once, so it is attached
                        // to its parent and gets its InnerXml but never becomes the top node for
                        // later text.
                        PopElement();
                        break;
                }
                return;
            }
            //有属性
            //可能闭标签有属性，破坏的XML，忽略不管
            //可能开关白元素没有正确处理，忽略
            XmlNodeSimple element = null;
            name = s.Substring(0, blankPos);//节点名
            //处理开关
            switch (tagStyle)
            {
                case OPEN_TAG:
                    //开标签
                    element = AllocNode(name);
                    PushElement(element);
                    break;
                case OPEN_CLOSE_TAG:
                    //开关白元素
                    element = AllocNode(name);
                    PushElement(element);
                    // Popped before its attributes are parsed; they are still added to the same
                    // node object below.
                    PopElement();
                    break;
            }

            //p3 data part 开始处理属性
            string dataPart = s.Substring(blankPos + 1);
            char[] pDataChars = dataPart.ToCharArray();
            int dataCharCount = dataPart.Length;
            bool withinQuote = false;
            bool atValue = false;
            int valueStart = 0, valueEnd = 0;
            int keyStart = 0, keyEnd = 0;
            string attrKey;
            string attrValue;
            // A single pass over the attribute text. An '=' outside quotes starts a value two
            // characters later, so the quote must follow '=' directly, and a space outside quotes
            // closes the current pair. Example: x="1" y="22" emits x=1 at the space at index 5 and
            // y=22 after the loop.
            for (int i = 0; i < dataCharCount; i++)
            {
                switch (pDataChars[i])
                {
                    case '"':
                        // Quote characters only toggle the flag and never become part of a value,
                        // since valueEnd is not moved for them.
                        withinQuote = !withinQuote;
                        continue;
                    case ' ':
                        // Spaces inside a quoted value are kept by moving valueEnd over them.
                        if (atValue && withinQuote)
                        {
                            valueEnd = i;
                            continue;
                        }
                        if (valueEnd > valueStart)
                        {
                            //一个值结束,创建一个属性
                            attrKey = dataPart.Substring(keyStart, keyEnd - keyStart);
                            attrValue = dataPart.Substring(valueStart, valueEnd - valueStart);
                            element.AddAttribute(AllocAttrUnit(attrKey, attrValue));
                            keyStart = i + 1;
                            atValue = false;
                            // Setting valueStart to valueEnd keeps valueEnd > valueStart false
                            // until the next value is read, so repeated spaces do not create empty
                            // attributes.
                            valueStart = valueEnd;
                            continue;
                        }
                        continue;
                    case '=':
                        // An '=' inside quotes is part of the value.
                        if (withinQuote)
                        {
                            continue;
                        }
                        atValue = true;
                        valueStart = i + 2;//跳过开始引号
                        keyEnd = i;
                        continue;
                }
                if (atValue)
                {
                    valueEnd = i + 1;
                }
            }
            // The last pair has no trailing space, so it is emitted after the loop.
            if (valueEnd > valueStart)
            {
                //一个值结束,创建一个属性
                attrKey = dataPart.Substring(keyStart, keyEnd - keyStart);
                attrValue = dataPart.Substring(valueStart, valueEnd - valueStart);
                element.AddAttribute(AllocAttrUnit(attrKey, attrValue));
            }
        }
        /// <summary>
        /// 处理纯数据块
        /// </summary>
        private void NewData(string s)
        {
            if (_topNode != null)
            {
                _topNode.Value = s;
            }
        }
        //分配一个属性数组
        private void AllocAttrArray()
        {
            _curAttrArray = new NodeAttrUnitArray();
            _curAttrArray.Capacity = Alloc_ArraySize;
            _attrArrays.Add(_curAttrArray);
        }
        //分配一个节点数组
        private void AllocNodeArray()
        {
            _curNodeArray = new XmlNodeArraySimple();
            _curNodeArray.Capacity = Alloc_ArraySize;
            _nodeArrays.Add(_curNodeArray);
        }
        //分配一个节点属性
        private NodeAttrUnit AllocAttrUnit(string name, string value)
        {
            // Once the current list holds 512 units a new list is started, so the 513th attribute
            // goes into the second list.
            if (_curAttrArray.Count >= Alloc_ArraySize)
            {
                AllocAttrArray();
            }
            NodeAttrUnit unitAttr = new NodeAttrUnit();
            unitAttr.Name = name;
            unitAttr.Value = value;
            _curAttrArray.Add(unitAttr);
            return unitAttr;
        }
        //分配一个节点
        private XmlNodeSimple AllocNode(string name)
        {
            // The same chunking applies to nodes; every list stays in _nodeArrays, so the parser
            // holds a reference to each node for as long as it exists.
            if (_curNodeArray.Count >= Alloc_ArraySize)
            {
                AllocNodeArray();
            }
            XmlNodeSimple node = new XmlNodeSimple();
            node.Name = name;
            _curNodeArray.Add(node);
            return node;
        }
    }
}
