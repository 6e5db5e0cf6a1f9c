/*
 * Callback-based counterpart of user management: every method returns void and hands its outcome
 * to the delegate passed last. Login and the three enumerations deliver typed results through
 * TypedEventArgs, while logout, rights checks and all edits report through OperationEventArgs.
 * Calls carry a UserLogin object instead of the int handle used by the synchronous interface, and
 * enumerations deliver arrays instead of lists.
 */
using Ralrarix.Kernel;
using Ralrarix.Kernel.Security;
using System;


namespace Ralrarix.AppService
{
    /// <summary>
    /// 用户管理服务接口(异步)
    /// </summary>
    public interface IUserManageServiceAsync
    {
        /// <summary>
        /// The only call without a UserLogin argument; its callback yields a UserLogin, the same
        /// type every other method here takes.
        /// </summary>
        void LoginAsync(string userName, string password, EventHandler<TypedEventArgs<UserLogin>> loginCompleted);
        void LogoutAsync(UserLogin userLogin, EventHandler<OperationEventArgs> logoutCompleted);
        /// <summary>
        /// The rights answer comes back through OperationEventArgs, not a typed bool result.
        /// </summary>
        void HasRightAsync(UserLogin userLogin, string rightName, EventHandler<OperationEventArgs> hasRightCompleted);

        void AddUserAsync(UserLogin userLogin, User user, EventHandler<OperationEventArgs> addUserCompleted);
        void ModifyUserAsync(UserLogin userLogin,string userName, string oldPwd, User user, EventHandler<OperationEventArgs> modifyUserCompleted);
        void ModifyUserPwdAsync(UserLogin userLogin, string userName, string oldPwd, string newPwd, EventHandler<OperationEventArgs> modifyUserPwdCompleted);
        void DeleteUserAsync(UserLogin userLogin, string userName, EventHandler<OperationEventArgs> deleteUserCompleted);

        void AddUserGroupAsync(UserLogin userLogin, UserGroup userGroup, EventHandler<OperationEventArgs> addUserGroupCompleted);
        void ModifyUserGroupAsync(UserLogin userLogin, string groupName, UserGroup userGroup, EventHandler<OperationEventArgs> modifyUserGroupCompleted);
        void DeleteUserGroupAsync(UserLogin userLogin, string groupName, EventHandler<OperationEventArgs> deleteUserGroupCompleted);

        void AddRightAsync(UserLogin userLogin, UserRight right, EventHandler<OperationEventArgs> addRightCompleted);
        void ModifyRightAsync(UserLogin userLogin, string rightName, UserRight right, EventHandler<OperationEventArgs> modifyRightCompleted);
        void DeleteRightAsync(UserLogin userLogin, string rightName, EventHandler<OperationEventArgs> deleteRightCompleted);

        void EnumUsersAsync(UserLogin userLogin, EventHandler<TypedEventArgs<User[]>> enumUsersCompleted);
        void EnumUserGroupsAsync(UserLogin userLogin, EventHandler<TypedEventArgs<UserGroup[]>> enumUserGroupsCompleted);
        void EnumRightsAsync(UserLogin userLogin, EventHandler<TypedEventArgs<UserRight[]>> enumRightsCompleted);
    }
}
