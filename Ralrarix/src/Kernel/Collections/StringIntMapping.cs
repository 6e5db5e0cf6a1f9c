/*
 * Interns strings as consecutive numbers from 0. The hashtable maps a string to its number, and
 * the list, indexed by that number, maps it back, so both must grow together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrarix.Kernel.Collections
{
    /// <summary>
    /// 字符串与数值的映射
    /// </summary>
    public class StringIntMapping
    {
        private int _nextNo;
        private Hashtable<string, int> _hashString2No;
        private List<string> _strings = new List<string>();

        public StringIntMapping(int capacity = 100003)
        {
            _hashString2No = new Hashtable<string, int>(capacity);
        }

        /// <summary>
        /// 字符串映射为序号
        /// <remarks>若不存在则自动添加;当字符串为空或长度为0时返回序号为-1</remarks>
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public int String2No(string str, bool autoAdd = true)
        {
            // Null and empty strings map to -1 and are never stored.
            if (string.IsNullOrEmpty(str)) return -1;//空值的不做处理
            if (!_hashString2No.ContainsKey(str))
            {
                // With autoAdd false an unknown string gives -1 and neither table grows.
                if (!autoAdd) return -1;
                // e.g. adding "a" then "b" gives 0 and 1, and _strings becomes ["a","b"].
                _hashString2No[str] = _nextNo;
                _strings.Add(str);
                _nextNo++;
            }

            return _hashString2No[str];
        }

        /// <summary>
        /// 序号映射为字符串
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public string No2String(int no)
        {
            if (no >= 0 && no < _strings.Count)
            {
                return _strings[no];
            }
            // Out-of-range numbers, including -1, give an empty string.
            return "";
        }


    }
}
