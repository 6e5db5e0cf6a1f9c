/*
 * Splits leading tokens off a text buffer that is passed by ref. Each call splits on spaces, tabs,
 * parentheses, commas, semicolons and double quotes, and takes the first piece. It then cuts that
 * piece and one following character off the buffer, so repeated calls walk the text token by
 * token. The string and number variants trim the buffer first. The number variants give 0 for an
 * empty token and still return true.
 */
namespace Ralrarix.GeoData.Exchange
{
    using System;
    using System.Globalization;
    using System.Linq;

    public class StringParserRoot
    {
        /// <summary>
        /// Separator set shared by every extractor; a character added here ends tokens in all of
        /// them.
        /// </summary>
        protected static char[] m_seperator = new char[] { ' ', '\t', '(', ')', ',', ';', '\"' };


        /// <summary>
        /// Does not trim, so a buffer that starts with a separator yields an empty token and loses
        /// just that one character. For example, "(1 2)" gives "" and leaves "1 2)". Always returns
        /// true, and str must not be null.
        /// </summary>
        public static bool ExtractDelimiterChars(ref string str, out string strDest)
        {
            string[] strSplit = str.Split(m_seperator);
            strDest = "";
            if (strSplit != null)
            {
                strDest = strSplit[0];
                str = SubtractString(str, strDest);
            }

            return true;
        }

        /// <summary>
        /// Returns false for a blank buffer or an empty first token. The leading character is still
        /// consumed in that case: "(abc" gives an empty token and leaves "abc" for the next call.
        /// </summary>
        public static bool ExtractStringAllowSpace(ref string str, out string strDest)
        {
            strDest = "";
            str = str.Trim();
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }
            string[] strSplit = str.Split(m_seperator);

            if (strSplit != null)
            {
                strDest = strSplit[0];
                str = SubtractString(str, strDest);
                strDest = strDest.Trim();
            }

            if (string.IsNullOrEmpty(strDest))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same steps and results as ExtractStringAllowSpace above.
        /// </summary>
        public static bool ExtractString(ref string str, out string strDest)
        {
            strDest = "";
            str = str.Trim();
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }
            string[] strSplit = str.Split(m_seperator);

            if (strSplit != null)
            {
                strDest = strSplit[0];
                str = SubtractString(str, strDest);
                strDest = strDest.Trim();
            }

            if (string.IsNullOrEmpty(strDest))
            {
                return false;
            }
            
           
            return true;
        }

        public static bool ExtractDouble(ref string str, out double dDest)
        {
            string strDest = "";
            str = str.Trim();
            string[] strSplit = str.Split(m_seperator);

            if (strSplit != null)
            {
                strDest = strSplit[0];
                str = SubtractString(str, strDest);
                strDest = strDest.Trim();
            }

            if (string.IsNullOrEmpty(strDest))
            {
                dDest = 0;
            }
            else
            {
                // Throws FormatException on non-numeric text and parses with the invariant culture,
                // so the decimal mark is always a dot.
                dDest = double.Parse(strDest, CultureInfo.InvariantCulture);
            }
            return true;
        }

        /// <summary>
        /// Parses with the current culture and throws FormatException or OverflowException on bad
        /// text. For "  7,8" it yields 7 and leaves "8" in the buffer.
        /// </summary>
        public static bool ExtractInt(ref string str, out int nDest)
        {
            string strDest = "";
            str = str.Trim();
            string[] strSplit = str.Split(m_seperator);

            if (strSplit != null)
            {
                strDest = strSplit[0];
                str = SubtractString(str, strDest);
                strDest = strDest.Trim();
            }

            if (string.IsNullOrEmpty(strDest))
            {
                nDest = 0;
            }
            else
            {
                nDest = int.Parse(strDest);
            }
            return true;
        }
        /// <summary>
        /// Only counts characters: it drops subString's length plus one separator from the front,
        /// and srcString is never compared with subString. The cut is clamped, so "abc" minus "abc"
        /// is "". subString must not be null.
        /// </summary>
        public static string SubtractString(string srcString, string subString)
        {
            if (string.IsNullOrEmpty(srcString))
            {
                return "";
            }
            else
            {
                return srcString.Substring(Math.Min(subString.Length + 1, srcString.Length));          
            }

        }
    }
}
