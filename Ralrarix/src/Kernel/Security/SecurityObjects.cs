/*
 * Plain data types for login results, rights and user groups. A group keeps its right names in a
 * list that AddRight keeps free of duplicates, and callers only ever get copies of that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel;

namespace Ralrarix.Kernel.Security
{
    public class UserLogin
    {
        public int Handle; // login succeed if > 0, login failed when 0
        public bool IsValid() { return Handle > 0; }

        public string Name = "";
        public string RealName = "";
        public List<string> Rights = new List<string>();
        public string Pwd = "";
    }
    public class UserRight : SecurityObjectBase 
    {  
        public UserRight() { }
        public UserRight(UserRight right)
        {
            Name = right.Name;
            Description = right.Description;
        }
    }

    public class UserGroup : SecurityObjectBase 
    {
        protected List<string> _rights = new List<string>();

        public UserGroup() { }
        public UserGroup(UserGroup group)
        {
            Name = group.Name;
            Description = group.Description;
            // The copy gets its own list, so later changes to either group do not affect the
            // other.
            _rights = new List<string>(group._rights);
        }

        /// <summary>
        /// Returns a copy, so edits by the caller do not reach the group.
        /// </summary>
        public List<string> EnumRights() { return new List<string>(_rights); }

        public bool AddRight(string rightName)
        {
            if (_rights.Contains(rightName) == false)
            {
                _rights.Add(rightName);
            }
            // Returns true whether or not the right was already present.
            return true;
        }

        public bool DeleteRight(string rightName)
        {
            if (_rights.Contains(rightName))
            {
                _rights.Remove(rightName);
            }
            // Also returns true when the right was not present.
            return true;
        }

        public bool ClearRights()
        {
            _rights = new List<string>();
            return true;

        }

        public bool HasRight(string rightName)
        {
            return _rights.Contains(rightName);
        }
    }
}
