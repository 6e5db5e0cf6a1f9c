/*
 * Converts between ';'-separated name strings and lists, dropping empty entries. For example,
 * "a;;b;" splits into "a", "", "b", "", which becomes the list a, b. ArrayToString on that list
 * gives "a;b;", with a trailing separator. Spaces are kept, so " p2" stays " p2".
 */
using System;
using System.Collections.Generic;

namespace Ralrarix.Database.Security
{
	/// <summary>
	/// format the group and rights,,...
	/// </summary>
	class StringArrayFormater
	{
		public const char Seperator = ';';

		/// <summary>
		/// " pop1 ; p2; p2;p3; " length is 20
		/// </summary>
		/// <param name="nameString"></param>
		internal static List<string> StringToArray(string nameString)
		{
			string[] strings = nameString.Split(';');

			if (strings == null || strings.Length == 0)
			{
				return null;
			}

			List<string> names = new List<string>();

			string strForJuge = "";
			for (int i = 0; i<strings.Length; i++)
			{
				strForJuge = strings[i];
				if (strForJuge != "")
				{
					names.Add(strForJuge);
				}
			}

			return names;
		}

		internal static string ArrayToString(List<string> nameArray)
		{
			string ss = "";

			foreach (string name in nameArray)
			{
				if (name != "")
				{
					// Every kept name is followed by a separator, including the last one, which
					// StringToArray later discards as an empty entry.
					ss = ss + name + ";";
				}
			}

			return ss;
		}
	}
}
