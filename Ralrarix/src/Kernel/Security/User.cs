/*
 * Describes a user as a security object: real name, password text, a list of group names and a
 * table whose keys are the names of granted rights. Group membership is changed through the
 * methods below, and each of them recreates the list if it is null. Rights are only read here, by
 * key. The copy constructor duplicates both collections, so a copy can be changed without
 * affecting its source.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.Kernel.Security
{
    /// <summary>
    /// 用户防护对象
    /// </summary>
    public class User : SecurityObjectBase
    {
        /// <summary>
        /// 真实名称
        /// </summary>
        public string RealName="";
        /// <summary>
        /// 密码
        /// </summary>
        public string  Password="";
        /// <summary>
        /// 用户组列表
        /// </summary>
        protected List<string> _groupNames = new List<string>();
        /// <summary>
        /// Rights 名称列表
        /// </summary>
        protected Hashtable<string, int> _rights = new Hashtable<string, int>();

        /// <summary>
        /// 构造安全对象
        /// </summary>
        public User()
        {
        }
        /// <summary>
        /// copy construct
        /// </summary>
        /// <param name="user"></param>
        public User(User user)
        {
            Name = user.Name;
            RealName = user.RealName;
            Password = user.Password;
            Description = user.Description;
            // New list and new table entries, so later group or right changes on either user are
            // not seen by the other; the strings are shared, which is harmless because strings are
            // immutable.
            _groupNames = new List<string>(user._groupNames);
            foreach(string right in user._rights.Keys)
            {
                _rights[right] = user._rights[right];
            }
        }

        /// <summary>
        /// 检测该用户是否有指定的Right
        /// </summary>
        /// <param name="rightName">权限名称</param>
        /// <returns>有权限返回true，否则返回false</returns>
        public bool HasRight(string rightName)
        {
            // Only the presence of the key counts; the int value stored with it is not consulted.
            return _rights.ContainsKey(rightName);
        }
        /// <summary>
        /// 返回用户的权限名称
        /// </summary>
        /// <returns>权限名列表</returns>
        public List<string> EnumRights()
        {
            // Builds a new list of the keys in the table's enumeration order; changing that list
            // does not change the user's rights.
            List<string> strs = new List<string>();
            foreach (string strKey in _rights.Keys)
            {
                strs.Add(strKey);
            }
            return strs;
        }
        /// <summary>
        /// 返回该用户的用户组名列表
        /// </summary>
        /// <returns>用户组名列表</returns>
        public List<string> EnumGroupNames()
        {
            if (_groupNames==null)
                _groupNames=new List<string>();
            // Returns a copy, so callers cannot add or remove groups through the returned list.
            return new List<string>(_groupNames);
        }

        /// <summary>
        /// 添加用户组
        /// </summary>
        /// <param name="userGroup">新添加的用户组</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool AddUserGroup(string userGroup)
        {
            try
            {
                if (_groupNames == null)
                    _groupNames = new List<string>();
                // A group already present is not added twice and the call still returns true; the
                // comparison is exact, case-sensitive string equality.
                if (_groupNames.Contains(userGroup))
                    return true;
                _groupNames.Add(userGroup);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 删除用户组
        /// </summary>
        /// <param name="userGroup">用户组名</param>
        /// <returns>成功删除返回true，否则返回false</returns>
        public bool DeleteUserGroup(string userGroup)
        {
            try
            {
                if (_groupNames == null)
                    _groupNames = new List<string>();
                // Removes the first matching entry; the method returns true whether or not the
                // group was listed.
                _groupNames.Remove(userGroup);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 清除用户组
        /// </summary>
        /// <returns>成功清除用户列表则返回true</returns>
        public bool ClearUserGroups()
        {
            // A new empty list replaces the old one; lists handed out earlier by EnumGroupNames
            // were copies and keep their contents.
            _groupNames = new List<string>();
            return true;
        }
  

    }
        
}
