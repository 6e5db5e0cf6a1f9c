/*
 * Keeps users, user groups and rights in three database tables keyed by name, and checks logins
 * against them. The constructor stores the database system and table prefix, then InitSysTables
 * makes sure the tables exist, opens a keyed table object for each, and adds the admin user if it
 * is missing. Public methods take a UserLogin, check it again by name and password through
 * VerifyUser or VerifyAdminUser, and only then call an internal method of the same name that reads
 * or writes a row. Table keys are lowercased before each lookup, insert, update and removal, so
 * names match whatever their case. Deleting a group also updates every loadable user, and deleting
 * a right updates every loadable group.
 */
using System;
using System.Collections.Generic;

using Ralrarix.Kernel.Security;

namespace Ralrarix.Database.Security
{
	/// <summary>
	/// 1. table prefix
	/// </summary>
	public class SecurityCenter
	{
		/// <summary>
		/// Database connection used by DbTableHelper and the three keyed tables, and handed to
		/// other classes through DbSystem.
		/// </summary>
		private IDbSystem m_dbSystem;
		/// <summary>
		/// Put in front of each system table name by GetFullTableName, so instances with different
		/// prefixes use different tables in one database.
		/// </summary>
		private string m_tablePrefix = "";

		public SecurityCenter(IDbSystem dbSystem, string tablePrefix)
		{
			m_dbSystem = dbSystem;
			m_tablePrefix = tablePrefix;
			// Runs after both fields are set because it needs them, and it creates the table
			// objects that the other methods read and write.
			InitSysTables();
		}

		#region verify datas

		/// <summary>
		/// verify the user by name and pass
		/// </summary>
		/// <param name="userName">user's name</param>
		/// <param name="strPass">user's password</param>
		/// <param name="userLogin">the login information</param>
		public bool VerifyUser(string userName, string strPass, out UserLogin userLogin)
		{
			// Set before any check because an out parameter must be assigned on every path; on
			// failure the caller gets an empty login.
			userLogin = new UserLogin();

			if (string.IsNullOrEmpty(userName))
			{
				return false;
			}

			// GetUser lowercases the name, so a login typed in any case finds the stored row.
			DbUser dbUser = GetUser(userName);

			if (dbUser != null)
			{
				// The stored password text is compared directly with the given one, and the login
				// is filled only on an exact match.
				if (dbUser.Password == strPass)
				{
					userLogin.Name = userName;
					userLogin.RealName = dbUser.RealName;
					userLogin.Pwd = strPass;
					// Rights are loaded into the user first so EnumRights can list them for the
					// returned login.
					dbUser.RetriveAllRights();
					userLogin.Rights = dbUser.EnumRights();

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true only when the right exists in the right table, the login passes VerifyUser
		/// again, and the user is either the admin or holds the right; any failed step gives false.
		/// </summary>
		public bool HasRight(UserLogin userLogin, string rightName)
		{
			if (GetRight(rightName) == null)
			{
				return false;
			}

			//the login is not provided? 
			if (null == userLogin || string.IsNullOrEmpty(userLogin.Name))
			{
				return false;
			}

			//verify the login is true name and password
			UserLogin ulVerified;

			// The password kept in the login is checked again, so a login made before a password
			// change no longer passes.
			if (!VerifyUser(userLogin.Name, userLogin.Pwd, out ulVerified))
			{
				return false;
			}

			//get the db user.
			User user = GetUser(userLogin.Name);

			//if found the user and is admin..
			if (user != null)
			{
				// The admin is granted every existing right without it being assigned.
				if (user.Name.ToLower() == AdminName)
				{
					return true;
				}

				//if actually have the right...
				if (user.HasRight(rightName))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Guards every admin-only operation: the name must equal AdminName exactly, with no
		/// lowercasing, and the password must still match the stored one.
		/// </summary>
		private bool VerifyAdminUser(UserLogin userLogin)
		{
			if (userLogin == null)
			{
				return false;
			}

			//1. verify the admin login!
			if (userLogin.Name != AdminName)
			{
				return false;
			}

			UserLogin ulVerified;

			if (!VerifyUser(userLogin.Name, userLogin.Pwd, out ulVerified))
			{
				return false;
			}

			return true;
		}

		#endregion

		#region right security ops

		/// <summary>
		/// Builds a right holding only a name and stores it; AddRight lowercases the name, and the
		/// result is false if the admin check or the insert fails.
		/// </summary>
		public bool CreateRight(UserLogin userLogin, string rightName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			UserRight dbRight = new UserRight();
			dbRight.Name = rightName;
			return AddRight(dbRight);
		}

		public bool CreateUserGroup(UserLogin userLogin, string groupName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			UserGroup dbGroup = new UserGroup();
			dbGroup.Name = groupName;
			return AddUserGroup(dbGroup);
		}

		/// <summary>
		/// Loads the group, adds the right and writes the whole group back under its old key;
		/// &amp;&amp; skips the write when the group's AddRight returns false.
		/// </summary>
		public bool AddUserGroupRight(UserLogin userLogin, string userGroupName, string rightName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			//1. find the group should be load...
			UserGroup dbUserGroup = GetUserGroup(userGroupName);

			if (dbUserGroup == null)
			{
				return false;
			}

			return dbUserGroup.AddRight(rightName) && ModifyUserGroup(userGroupName, dbUserGroup);
		}

		#endregion

		#region access to table datas for service

		internal IDbSystem DbSystem
		{
			get
			{
				return m_dbSystem;
			}
		}

		/// <summary>
		/// create sys table...
		/// </summary>
		private bool InitSysTables()
		{
			// Set when any one of the three tables is absent; then all three are dropped and
			// rebuilt, which discards the rows of the tables that did exist.
			bool bInvalidTable = false;

			//user table
			if (!DbTableHelper.IsTableExists(m_dbSystem, UserTable))
			{
				bInvalidTable = true;
			}


			if (!DbTableHelper.IsTableExists(m_dbSystem, UserGroupTable))
			{
				bInvalidTable = true;
			}

			if (!DbTableHelper.IsTableExists(m_dbSystem, RightTable))
			{
				bInvalidTable = true;
			}

			if (bInvalidTable)
			{
				DbTableHelper.RemoveTable(m_dbSystem, UserTable);
				DbTableHelper.RemoveTable(m_dbSystem, UserGroupTable);
				DbTableHelper.RemoveTable(m_dbSystem, RightTable);

				string sqlCreate = "";

				// Name is the primary key of each table; AllGroups and Rights are text columns,
				// while the other fields are varchar(255).
				sqlCreate = UserTableFields.Name + " varchar(255) PRIMARY KEY, "
							+ UserTableFields.RealName + " varchar(255), "
							+ UserTableFields.Password + " varchar(255), "
							+ UserTableFields.Description + " varchar(255), "
							+ UserTableFields.AllGroups + " text";

				DbTableHelper.CreateTable(m_dbSystem, UserTable, sqlCreate);

				sqlCreate = UserGroupTableFields.Name + " varchar(255) PRIMARY KEY, "
							+ UserGroupTableFields.Rights + " text,"
							+ UserGroupTableFields.Description + " varchar(255)";

				DbTableHelper.CreateTable(m_dbSystem, UserGroupTable, sqlCreate);


				sqlCreate = RightTableFields.Name + " varchar(255) PRIMARY KEY , "
							+ RightTableFields.Description + " varchar(255)";

				DbTableHelper.CreateTable(m_dbSystem, RightTable, sqlCreate);
			}

			//hold the sys tables...
			m_userTable = new DbTableStringKey(m_dbSystem, UserTable, UserTableFields.Name);
			m_userGroupTable = new DbTableStringKey(m_dbSystem, UserGroupTable, UserGroupTableFields.Name);
			m_rightTable = new DbTableStringKey(m_dbSystem, RightTable, RightTableFields.Name);

			//create admin
			DbUser dbUser = GetUser("admin");

			// Makes sure an admin row exists after a rebuild or on first use; only its name is set
			// here before it is stored.
			if (dbUser == null)
			{
				dbUser = new DbUser(this);
				dbUser.Name = ConstInfo.USER_ADMIN;
				AddUser(dbUser);
			}

			return false;
		}

		internal string AdminName
		{
			get
			{
				return ConstInfo.USER_ADMIN;
			}
		}

		/// <summary>
		/// Lists every key in the user table; EnumUsers and DeleteUserGroup load each user by these
		/// keys.
		/// </summary>
		internal List<string> UserNames
		{
			get
			{
				return m_userTable.EnumKeys();
			}
		}

		/// <summary>
		/// A non-admin login gets an empty list, not null; a key whose row cannot be loaded adds a
		/// null entry.
		/// </summary>
		public List<User> EnumUsers(UserLogin userLogin)
		{
			List<User> users = new List<User>();

			if (!VerifyAdminUser(userLogin))
			{
				return users;
			}

			foreach (string userName in UserNames)
			{
				User user = GetUser(userName);
				users.Add(user);
			}

			return users;
		}

		internal List<string> RightNames
		{
			get
			{
				return m_rightTable.EnumKeys();
			}
		}

		/// <summary>
		/// Same pattern as EnumUsers, applied to the right table.
		/// </summary>
		public List<UserRight> EnumRights(UserLogin userLogin)
		{
			List<UserRight> names = new List<UserRight>();

			if (!VerifyAdminUser(userLogin))
			{
				return names;
			}

			foreach (string rightName in RightNames)
			{
				UserRight right = GetRight(rightName);
				names.Add(right);
			}

			return names;
		}

		internal List<string> GroupNames
		{
			get
			{
				return m_userGroupTable.EnumKeys();
			}
		}

		public List<UserGroup> EnumUserGroups(UserLogin userLogin)
		{
			List<UserGroup> names = new List<UserGroup>();

			if (!VerifyAdminUser(userLogin))
			{
				return names;
			}

			foreach (string groupName in GroupNames)
			{
				UserGroup group = this.GetUserGroup(groupName);
				names.Add(group);
			}

			return names;
		}
		#endregion

		#region utility functions

		/// <summary>
		/// For example, prefix "app_" gives "app_" followed by the base name; an empty prefix
		/// leaves the name unchanged.
		/// </summary>
		private string GetFullTableName(string tableName)
		{
			return m_tablePrefix + tableName;
		}

		#endregion

		#region table names

		internal string UserTable
		{
			get
			{
				return GetFullTableName(SysTableNames.User);
			}
		}

		internal string UserGroupTable
		{
			get
			{
				return GetFullTableName(SysTableNames.UserGroup);
			}
		}

		internal string RightTable
		{
			get
			{
				return GetFullTableName(SysTableNames.Right);
			}
		}

		#endregion

		#region user group operation

		/// <summary>
		/// The wrappers in this region check for an admin login and then delegate to the internal
		/// overloads below with the same name.
		/// </summary>
		internal UserGroup GetUserGroup(UserLogin userLogin, string groupName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return null;
			}

			return GetUserGroup(groupName);
		}

		public bool AddUserGroup(UserLogin userLogin, UserGroup userGroup)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			return AddUserGroup(userGroup);
		}

		public bool ModifyUserGroup(UserLogin userLogin, string groupName, UserGroup userGroup)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			return ModifyUserGroup(groupName, userGroup);
		}

		public bool DeleteUserGroup(UserLogin userLogin, string groupName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			return DeleteUserGroup(groupName);
		}




		/// <summary>
		/// A new row object is filled by LoadRow; null is returned when no row has the lowercased
		/// key.
		/// </summary>
		internal DbUserGroup GetUserGroup(string groupName)
		{
			DbUserGroup dbUserGroup = new DbUserGroup();

			if (m_userGroupTable.LoadRow(groupName.ToLower(), dbUserGroup))
			{
				return dbUserGroup;
			}

			return null;
		}

		internal bool AddUserGroup(UserGroup userGroup)
		{
			// Lowercasing also changes the caller's object, so its Name equals the stored key
			// afterwards.
			userGroup.Name = userGroup.Name.ToLower();

			return m_userGroupTable.AddRow(new DbUserGroup(userGroup));
		}

		internal bool ModifyUserGroup(string groupName, UserGroup userGroup)
		{
			// The key is the old name, so this rewrites that row with the contents of userGroup.
			return m_userGroupTable.ModifyRow(groupName.ToLower(), new DbUserGroup(userGroup));
		}

		/// <summary>
		/// some users are using this group get clear...
		/// </summary>
		/// <param name="groupName"></param>
		internal bool DeleteUserGroup(string groupName)
		{
			// Users are updated only when a row was removed; each one is loaded, has the group
			// taken out and is written back. The result is true either way.
			if (m_userGroupTable.RemoveRow(groupName.ToLower()))
			{
				//update all users...
				foreach (string userName in UserNames)
				{
					User user = GetUser(userName);

					if (user != null)
					{
						user.DeleteUserGroup(groupName);
						this.ModifyUser(user.Name, user.Password, user);
					}
				}
			}

			return true;

		}
		#endregion

		#region user operation

		internal User GetUser(UserLogin userLogin, string userName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return null;
			}

			return GetUser(userName);
		}

		public bool AddUser(UserLogin userLogin, User user, string password)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}
			user.Password = password;
			return AddUser(user);
		}

		public bool ModifyUser(UserLogin userLogin, string userName, string oldPwd, User user)
		{
			User dbUser = this.GetUser(userName);

			if (dbUser == null)
			{
				return false;
			}

			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			// The stored password is copied onto user before writing, so this method leaves the
			// password as it was.
			user.Password = dbUser.Password;

			return ModifyUser(userName, oldPwd, user);
		}

		public bool ModifyUserPwd(UserLogin userLogin, string userName, string oldPwd, string newPwd)
		{
			User dbUser = this.GetUser(userName);

			if (dbUser == null)
			{
				return false;
			}

			// Without an admin login the caller must give the current password; an admin can set
			// any user's password without it.
			if (!VerifyAdminUser(userLogin))
			{
				//the user will modify self..
				if (oldPwd != dbUser.Password)
				{
					return false;
				}
			}

			dbUser.Password = newPwd;

			return ModifyUser(userName, oldPwd, dbUser);
		}

		public bool DeleteUser(UserLogin userLogin, string userName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			return DeleteUser(userName);
		}


		/// <summary>
		/// Returns null when no row has the lowercased name.
		/// </summary>
		internal DbUser GetUser(string userName)
		{
			DbUser dbUser = new DbUser(this);

			if (m_userTable.LoadRow(userName.ToLower(), dbUser))
			{
				return dbUser;
			}

			return null;
		}

		internal bool AddUser(User user)
		{
			user.Name = user.Name.ToLower();

			return m_userTable.AddRow(new DbUser(this, user));
		}

		internal bool ModifyUser(string userName, string oldPwd, User user)
		{
			return m_userTable.ModifyRow(userName.ToLower(), new DbUser(this, user));
		}

		/// <summary>
		/// admin should denied...
		/// </summary>
		/// <param name="userName"></param>
		internal bool DeleteUser(string userName)
		{
			// The admin row can never be removed; the name is lowercased for both the check and
			// the removal.
			if (userName.ToLower() == ConstInfo.USER_ADMIN)
			{
				return false;
			}

			return m_userTable.RemoveRow(userName.ToLower());
		}
	#endregion

		#region user right operation

		internal UserRight GetRight(UserLogin userLogin, string rightName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return null;
			}

			return GetRight(rightName);
		}

		public bool AddRight(UserLogin userLogin, UserRight right)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			return AddRight(right);
		}

		public bool ModifyRight(UserLogin userLogin, string rightName, UserRight right)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			return ModifyRight(rightName, right);
		}

		public bool DeleteRight(UserLogin userLogin, string rightName)
		{
			if (!VerifyAdminUser(userLogin))
			{
				return false;
			}

			return DeleteRight(rightName);
		}


		/// <summary>
		/// Returns null when no right row has the lowercased name; HasRight uses this to reject
		/// unknown rights.
		/// </summary>
		internal UserRight GetRight(string rightName)
		{
			DbUserRight dbRight = new DbUserRight();

			if (m_rightTable.LoadRow(rightName.ToLower(), dbRight))
			{
				return dbRight;
			}

			return null;
		}

		internal bool AddRight(UserRight right)
		{
			right.Name = right.Name.ToLower();

			return m_rightTable.AddRow(new DbUserRight(right));
		}

		internal bool ModifyRight(string rightName, UserRight right)
		{
			return m_rightTable.ModifyRow(rightName.ToLower(), new DbUserRight(right));
		}

		internal bool DeleteRight(string rightName)
		{
			// When the right row is removed, each group is loaded, has the right taken out and is
			// written back under its own name; the result is true either way.
			if (m_rightTable.RemoveRow(rightName.ToLower()))
			{
				//update groups...
				foreach (string groupName in GroupNames)
				{
					UserGroup ug = GetUserGroup(groupName);

					if (ug != null)
					{
						ug.DeleteRight(rightName);
						ModifyUserGroup(ug.Name, ug);
					}
				}
			}

			return true;
		}
		#endregion

		#region member variants should be saved on database

		/// <summary>
		/// Created in InitSysTables from the prefixed table names, each keyed by its table's Name
		/// field.
		/// </summary>
		private DbTableStringKey m_userTable;
		private DbTableStringKey m_userGroupTable;
		private DbTableStringKey m_rightTable;

		#endregion
	}
}
