/*
 * Holds shared string constants for the security code: the built-in administrator account name and
 * the column names used for user, group and right lookups.
 */
namespace Ralrarix.Database.Security
{
    internal class ConstInfo
    {
        public static string USER_ADMIN = "admin";
        public static string FIELD_USERPROPERTY_NAME = "名称";
        public static string FIELD_USERGROUPPROPERTY_NAME = "名称";
        public static string FIELD_USERGROUPRIGHT_NAME = "名称";
        public static string FIELD_USERGROUPRIGHT_KEY = "关键字";
    }
}
