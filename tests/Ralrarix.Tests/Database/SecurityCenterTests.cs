/*
 * Runs the security center against the shared ODBC test database. Each test drops one prefixed
 * system table first, so the center starts from freshly created tables that hold only the built-in
 * admin, who logs in with an empty password. With that admin login the tests create rights, groups
 * and users. They then log in as those users and check which rights reach them through their
 * groups, and which administrative calls are refused to a non-admin or forged login.
 */
using System.Data.Odbc;
using Ralrarix.Database;
using Ralrarix.Database.Security;
using Ralrarix.Kernel.Security;
using Xunit;

namespace Ralrarix.Tests.Database
{
    /// <summary>
    /// 005 job 4: SecurityCenter — system tables, users, groups, rights, logins.
    /// </summary>
    [Collection(DatabaseCollection.Name)]
    public class SecurityCenterTests
    {
        /// <summary>
        /// Every system table name is this prefix plus an underscore, so these tests work only on
        /// t9_security_user, t9_security_usergroup and t9_security_right.
        /// </summary>
        private const string Prefix = "t9";

        private static SecurityCenter NewCenter(OdbcConnection conn)
        {
            // This separate DbDatabase on the same connection exists only to drop the table before
            // the center opens.
            DbDatabase db = new DbDatabase(new OdbcDbSystem(conn));
            // a missing system table makes the constructor recreate all three
            db.DropTable(Prefix + "_security_user");
            return new SecurityCenter(new OdbcDbSystem(conn), Prefix);
        }

        [Fact]
        public void UsersGroupsRightsAndLogins()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                SecurityCenter center = NewCenter(conn);
                DbDatabase db = new DbDatabase(new OdbcDbSystem(conn));
                // The user table was dropped just before, so finding the group and right tables
                // shows the constructor created them again as well.
                Assert.True(db.IsTableExists(Prefix + "_security_usergroup"));
                Assert.True(db.IsTableExists(Prefix + "_security_right"));

                UserLogin admin;
                // Right after creation the admin account exists with an empty password, and its
                // login is what every later call passes to act as admin.
                Assert.True(center.VerifyUser("admin", "", out admin));
                // names are stored in lowercase and found by the name as given
                Assert.True(center.CreateRight(admin, "Edit"));
                Assert.True(center.CreateRight(admin, "view"));
                Assert.True(center.CreateUserGroup(admin, "Editors"));
                Assert.True(center.AddUserGroupRight(admin, "Editors", "Edit"));
                User bob = new User { Name = "bob", RealName = "Bob B" };
                // The group was created as Editors and is named here in lowercase, so the group
                // lookup ignores case.
                bob.AddUserGroup("editors");
                Assert.True(center.AddUser(admin, bob, "pw"));
                Assert.True(center.AddUser(admin, new User { Name = "carl" }, "pw2"));
                // Three users: the built-in admin plus bob and carl.
                Assert.Equal(3, center.EnumUsers(admin).Count);
                Assert.Equal(2, center.EnumRights(admin).Count);

                UserLogin login;
                Assert.True(center.VerifyUser("Bob", "pw", out login));
                Assert.Equal("Bob B", login.RealName);
                // Bob holds no right directly: Edit reaches him only through the Editors group,
                // and view, granted to no group, is absent.
                Assert.Equal(new[] { "Edit" }, login.Rights.ToArray());
                Assert.True(center.HasRight(login, "Edit"));
                Assert.False(center.HasRight(login, "view"));
                Assert.False(center.VerifyUser("bob", "wrong", out login));
                Assert.False(center.VerifyUser("nobody", "pw", out login));
            }
        }

        [Fact]
        public void OnlyAdminAdministersAndAdminStays()
        {
            using (OdbcConnection conn = TestDb.Open())
            {
                SecurityCenter center = NewCenter(conn);
                UserLogin admin;
                center.VerifyUser("admin", "", out admin);
                Assert.True(center.AddUser(admin, new User { Name = "dan" }, "pw"));
                UserLogin dan;
                Assert.True(center.VerifyUser("dan", "pw", out dan));
                Assert.False(center.CreateRight(dan, "edit"));
                Assert.False(center.AddUser(dan, new User { Name = "eve" }, "x"));
                // A login built by hand with the admin name but a wrong password is refused, so
                // the name alone carries no authority.
                Assert.False(center.CreateRight(new UserLogin { Name = "admin", Pwd = "guess" }, "edit"));
                // The admin account cannot be deleted, even by admin.
                Assert.False(center.DeleteUser(admin, "admin"));

                // a user changes his own password with the old one; the old one stops working
                Assert.False(center.ModifyUserPwd(dan, "dan", "bad", "new"));
                Assert.True(center.ModifyUserPwd(dan, "dan", "pw", "new"));
                Assert.False(center.VerifyUser("dan", "pw", out dan));

                // opening again keeps the existing tables and users
                SecurityCenter again = new SecurityCenter(new OdbcDbSystem(conn), Prefix);
                Assert.True(again.VerifyUser("dan", "new", out dan));
                // The admin login obtained from the first center is still accepted by the second
                // one, since both read the same tables.
                Assert.True(again.DeleteUser(admin, "dan"));
                Assert.False(again.VerifyUser("dan", "new", out dan));
            }
        }
    }
}
