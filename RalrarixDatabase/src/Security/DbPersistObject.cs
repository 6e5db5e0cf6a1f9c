/*
 * Maps the security objects User, UserGroup and UserRight to database rows. SysTableNames gives
 * the table names, and the field classes give the column names. DbUser, DbUserGroup and
 * DbUserRight implement IDbRowPersist with the object's Name as the key: Save writes properties
 * into a row and Load reads them back. A user's groups and a group's rights are each stored as one
 * string through StringArrayFormater. Loading a user also resolves its rights through the
 * SecurityCenter, so the groups it names must be available to that center at that point.
 */
namespace Ralrarix.Database.Security
{
    using Ralrarix.Kernel.Security;

    internal class SysTableNames
    {
        public static string User = "_security_user";
        public static string UserGroup = "_security_usergroup";
        public static string Right = "_security_right";
    }

    internal class RightTableFields
    {
        public static string Name = "名称";
        public static string Description = "描述";
    }

    internal class UserTableFields
    {
        public static string Name = "名称";
        public static string RealName = "真实姓名";
        public static string Password = "口令";
        public static string Description = "描述";
        public static string AllGroups = "所有用户组";
    }

    internal class UserGroupTableFields
    {
        public static string Name = "名称";
        public static string Rights = "权利";
        public static string Description = "描述";
    }

    internal class DbUser : User, IDbRowPersist
    {
        /// <summary>
        /// Used only to look up groups when rights are resolved.
        /// </summary>
        private SecurityCenter m_securityCenter;

        public DbUser(SecurityCenter securityCenter)
        {
            m_securityCenter = securityCenter;
        }

        public DbUser(SecurityCenter securityCenter, User user) :
            base(user)
        {
            m_securityCenter = securityCenter;
        }

        /// <summary>
        /// Merges the rights of every listed group into _rights. Each right name becomes a key with
        /// value 0, so a right shared by several groups ends up as one entry. Groups the center
        /// cannot find are skipped, and entries already in _rights are kept.
        /// </summary>
        internal void RetriveAllRights()
        {
            int i;
            if (_groupNames != null)
            {
                for (i = 0; i < _groupNames.Count; i++)
                {
                    string groupName = _groupNames[i];
                    DbUserGroup group = m_securityCenter.GetUserGroup(groupName);
                    if (group != null)
                    {
                        foreach (string right in group.EnumRights())
                        {
                            _rights[right] = 0;
                        }
                    }
                }
            }
        }

        public object GetKeyValue()
        {
            return Name;
        }

        /// <summary>
        /// The name column is written only when the row has no name yet, so saving over an existing
        /// row keeps its key; all other columns are always overwritten.
        /// </summary>
        public bool Save(IDbRow dbRow)
        {
            if ((dbRow[UserTableFields.Name] == null) || string.IsNullOrEmpty(dbRow[UserTableFields.Name].ToString()))
            {
                dbRow[UserTableFields.Name] = Name;
            }
            dbRow[UserTableFields.RealName] = RealName;
            dbRow[UserTableFields.Password] = Password;
            dbRow[UserTableFields.Description] = Description;
            dbRow[UserTableFields.AllGroups] = StringArrayFormater.ArrayToString(_groupNames);
            return true;
        }

        /// <summary>
        /// A blank real name falls back to the user name. Rights are resolved right after the group
        /// list is read, so they reflect the groups as they are at load time.
        /// </summary>
        public bool Load(IDbRow dbRow)
        {
            Name = dbRow[UserTableFields.Name].ToString();
            RealName = dbRow[UserTableFields.RealName].ToString();
            if (string.IsNullOrEmpty(RealName))
            {
                RealName = Name;
            }
            Password = dbRow[UserTableFields.Password].ToString();
            Description = dbRow[UserTableFields.Description].ToString();
            _groupNames = StringArrayFormater.StringToArray(dbRow[UserTableFields.AllGroups].ToString());
            RetriveAllRights();
            return true;
        }
    }

    internal class DbUserGroup : UserGroup, IDbRowPersist
    {
        public DbUserGroup()
        {
        }

        public DbUserGroup(UserGroup group) :
            base(group)
        {
        }

        public object GetKeyValue()
        {
            return Name;
        }

        /// <summary>
        /// Same key rule as DbUser.Save: the name is set only on a row that has none.
        /// </summary>
        public bool Save(IDbRow dbRow)
        {
            if ((dbRow[UserGroupTableFields.Name] == null) || string.IsNullOrEmpty(dbRow[UserGroupTableFields.Name].ToString()))
            {
                dbRow[UserGroupTableFields.Name] = Name;
            }
            dbRow[UserGroupTableFields.Description] = Description;
            dbRow[UserGroupTableFields.Rights] = StringArrayFormater.ArrayToString(_rights);
            return true;
        }

        /// <summary>
        /// The rights list is read back from its single-string form.
        /// </summary>
        public bool Load(IDbRow dbRow)
        {
            Name = dbRow[UserGroupTableFields.Name].ToString();
            Description = dbRow[UserGroupTableFields.Description].ToString();
            _rights = StringArrayFormater.StringToArray(dbRow[UserGroupTableFields.Rights].ToString());
            return true;
        }
    }

    internal class DbUserRight : UserRight, IDbRowPersist
    {
        public DbUserRight()
        {
        }

        public DbUserRight(UserRight right) :
            base(right)
        {
        }

        public object GetKeyValue()
        {
            return Name;
        }

        /// <summary>
        /// Same key rule as the other Save methods: the name is written only into a row that has
        /// none.
        /// </summary>
        public bool Save(IDbRow dbRow)
        {
            if ((dbRow[RightTableFields.Name] == null) || string.IsNullOrEmpty(dbRow[RightTableFields.Name].ToString()))
            {
                dbRow[RightTableFields.Name] = Name;
            }
            dbRow[RightTableFields.Description] = Description;
            return true;
        }

        public bool Load(IDbRow dbRow)
        {
            Name = dbRow[RightTableFields.Name].ToString();
            Description = dbRow[RightTableFields.Description].ToString();
            return true;
        }
    }
}
