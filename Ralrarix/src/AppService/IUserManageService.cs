/*
 * Declares user, group and right administration. Login takes a name and password and returns a
 * UserLogin. Every other member takes an int userLoginHandle as its first argument. Add, modify
 * and delete calls return an OperationReturn rather than throwing or returning bool. The three
 * Enum calls return full lists.
 */
using Ralrarix.Kernel;
using Ralrarix.Kernel.Security;
using System.Collections.Generic;


namespace Ralrarix.AppService
{
    /// <summary>
    /// 用户管理服务接口
    /// </summary>
    public interface IUserManageService
    {
        UserLogin Login(string userName, string password);
        bool Logout(int userLoginHandle);
        bool HasRight(int userLoginHandle, string rightName);

        OperationReturn AddUser(int userLoginHandle, User user);
        /// <summary>
        /// Takes the user name and old password besides the replacement User, and ModifyUserPwd
        /// does the same with a plain new password.
        /// </summary>
        OperationReturn ModifyUser(int userLoginHandle, string userName, string oldPwd, User user);
        OperationReturn ModifyUserPwd(int userLoginHandle, string userName, string oldPwd, string newPwd);
        OperationReturn DeleteUser(int userLoginHandle, string userName);

        OperationReturn AddUserGroup(int userLoginHandle, UserGroup userGroup);
        OperationReturn ModifyUserGroup(int userLoginHandle, string groupName, UserGroup userGroup);
        OperationReturn DeleteUserGroup(int userLoginHandle, string groupName);

        OperationReturn AddRight(int userLoginHandle, UserRight right);
        OperationReturn ModifyRight(int userLoginHandle, string rightName, UserRight right);
        OperationReturn DeleteRight(int userLoginHandle, string rightName);

        List<User> EnumUsers(int userLoginHandle);
        List<UserGroup> EnumUserGroups(int userLoginHandle);
        List<UserRight> EnumRights(int userLoginHandle);
    }
}
