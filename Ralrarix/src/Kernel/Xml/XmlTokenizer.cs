/*
 * Splits XML text into a flat sequence of tokens for the simple parser. Each NextElement call
 * returns one raw tag, comment or declaration, or one trimmed run of text, and advances a shared
 * cursor. A tag ends at the first '>' outside quotes and a comment at the next '-->'; an
 * unterminated one runs to the end of the text. Nothing is validated or unescaped. Callers can use
 * GetCurPos and GetCharBase to see where a token ended in the original characters.
 */
namespace Ralrarix.Kernel.Xml
{
    /// <summary>
    /// 简单XML解析器使用的分词器：每次取出一个标签（&lt;...&gt;，包括&lt;?...?&gt;、&lt;!--...--&gt;、
    /// &lt;/x&gt;、&lt;x/&gt;）或者一段文本
    /// </summary>
    class XmlTokenizer
    {
        private const string startComment = "<!--";
        private const string endComment = "-->";

        private char[] _chars;
        private int _curPos;

        /// <summary>
        /// 构造
        /// </summary>
        public XmlTokenizer(string text)
        {
            // A null text behaves like an empty one, so the first NextElement call returns "".
            _chars = (text == null) ? new char[0] : text.ToCharArray();
            _curPos = 0;
        }

        /// <summary>
        /// 取全部字符
        /// </summary>
        public char[] GetCharBase()
        {
            return _chars;
        }

        /// <summary>
        /// 当前位置（上一个元素之后）
        /// </summary>
        public int GetCurPos()
        {
            return _curPos;
        }

        /// <summary>
        /// 取下一个元素，标签原样返回，文本去掉首尾空白；全是空白的文本跳过；结束时返回""
        /// </summary>
        public void NextElement(out string element)
        {
            int count = _chars.Length;
            while (_curPos < count)
            {
                int start = _curPos;
                if (_chars[start] == '<')
                {
                    int end;
                    if (IsAt(start, startComment))
                    {
                        //注释，找到 -->
                        end = IndexOf(endComment, start + startComment.Length);
                        // An unclosed comment takes in the rest of the input, and the cursor moves
                        // to the end.
                        end = (end < 0) ? count : end + endComment.Length;
                    }
                    else
                    {
                        //标签，找到引号外的 >
                        end = FindTagEnd(start + 1);
                    }
                    _curPos = end;
                    element = new string(_chars, start, end - start);
                    return;
                }
                //文本，到下一个 < 为止
                int textEnd = start;
                while (textEnd < count && _chars[textEnd] != '<')
                {
                    textEnd++;
                }
                _curPos = textEnd;
                // Entities are not unescaped. A run of only whitespace loops again, so "<a>  <b>"
                // yields "<a>" and then "<b>".
                string text = new string(_chars, start, textEnd - start).Trim();
                if (text.Length > 0)
                {
                    element = text;
                    return;
                }
            }
            // The empty string marks the end; a text token can never be empty, because
            // whitespace-only runs are skipped.
            element = "";
        }

        /// <summary>
        /// Returns the index just past the first '&gt;' that is not inside a single- or
        /// double-quoted value, so &lt;a t="x&gt;y"&gt; ends after its last '&gt;'. A quote left
        /// open, or a missing '&gt;', runs to the end of the text.
        /// </summary>
        private int FindTagEnd(int pos)
        {
            int count = _chars.Length;
            char quote = '\0';
            for (int i = pos; i < count; i++)
            {
                char c = _chars[i];
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == '>')
                {
                    return i + 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns false when s would run past the end of the characters, so callers need no bounds
        /// check of their own.
        /// </summary>
        private bool IsAt(int pos, string s)
        {
            if (pos + s.Length > _chars.Length)
            {
                return false;
            }
            for (int i = 0; i < s.Length; i++)
            {
                if (_chars[pos + i] != s[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A linear search for s starting at pos; returns -1 when s does not occur there or later.
        /// </summary>
        private int IndexOf(string s, int pos)
        {
            for (int i = pos; i + s.Length <= _chars.Length; i++)
            {
                if (IsAt(i, s))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
