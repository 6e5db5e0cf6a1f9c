/*
 * ToBytes returns the eight bytes BinaryWriter writes for a double, in little-endian order.
 * FilterEmptyString returns a new list, empty for null input, holding the non-null, non-empty
 * strings in their original order.
 */
using System.Collections.Generic;
using System.IO;

namespace Ralrarix.ExtData.Osg
{
    internal class OsgHelper
    {
        #region 方法

        public static byte[] ToBytes(double val)
        {
            var stream1 = new MemoryStream();
            var stream = new BinaryWriter(stream1);

            stream.Write(val);

            return stream1.ToArray();
        }

        public static List<string> FilterEmptyString(List<string> srcItems)
        {
            var list = new List<string>();

            if (srcItems != null)
            {
                for (var n = 0; n < srcItems.Count; n++)
                {
                    var item = srcItems[n];
                    if (!string.IsNullOrEmpty(item))
                    {
                        list.Add(item);
                    }
                }
            }

            return list;
        }

        #endregion
    }
}
