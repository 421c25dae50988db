/*
 * Tests the user manager and the operator log through their shared singletons,
 * UserManager.Instance and OperatorLogManager.Instance, whose login session and stored rows carry
 * over from one test to the next. The assembly attribute turns off parallel test runs, so no two
 * tests switch the single session at the same time. The constructor sets up the work root and the
 * default admin before every test. New user and entry names get a random suffix from
 * TestEnvironment.NewName, so they never clash with rows left by other tests.
 */
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PellaRa.LineGene.Services.Tests
{
    public class UserAndLogTests
    {
        public UserAndLogTests()
        {
            // Reading WorkRoot through Ensure runs the static initializer, which calls
            // AppHelper.Initialize on a fresh temporary root and installs the recording message
            // box, before any manager is touched.
            TestEnvironment.Ensure();
            // The tests rely on an admin with password "123456"; the test further down expects a
            // second call to still leave only one admin row.
            UserManager.Instance.DefaultAdmin();
        }

        /// <summary>
        /// Adds the user directly through AddUserR and reads it back by name; Single throws if the
        /// name matches no row or several rows.
        /// </summary>
        private static AppUser AddUser(string name, bool disabled = false, int userType = 2, string permission = "Experiment")
        {
            UserManager.Instance.AddUserR(new AppUser { UserName = name, PassWord = "pw", IsDisabled = disabled, UserType = userType, Permission = permission });
            return UserManager.Instance.QueryUser(new AppUserCondQuery { UserName = name, HasCondition = true }).Single();
        }

        [Fact]
        public void Login_and_logout_raise_events_remember_the_user_and_write_the_audit_log()
        {
            var users = UserManager.Instance;
            AppUser loggedIn = null, loggedOut = null;
            users.UserLoginChanged += (s, e) => loggedIn = e.Value;
            users.UserLogoutChanged += (s, e) => loggedOut = e.Value;

            // Passing true is expected to set IsRemembered on the stored row, and the login is
            // expected to write a LoginTime.
            Assert.Equal(LoginResult.SUCCESS, users.Login("admin", "123456", true));
            Assert.True(users.IsLogin);
            Assert.Equal("admin", loggedIn.UserName);
            var stored = users.QueryUser(new AppUserCondQuery { UserName = "admin", HasCondition = true }).Single();
            Assert.True(stored.IsRemembered);
            Assert.NotNull(stored.LoginTime);

            users.Logout();
            Assert.False(users.IsLogin);
            Assert.Equal("admin", loggedOut.UserName);
            // LastUser is expected to keep the logged-out user even after IsLogin has turned
            // false.
            Assert.Equal("admin", users.LastUser.UserName);

            var logs = OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { UserName = "admin", HasCondition = true });
            Assert.Contains(logs, l => l.OperatorType == (int)OperatorType.UserLogin);
            Assert.Contains(logs, l => l.OperatorType == (int)OperatorType.UserLogout);
        }

        [Fact]
        public void Login_fails_on_a_wrong_password_and_a_disabled_user()
        {
            var name = TestEnvironment.NewName("off");
            AddUser(name, disabled: true);
            Assert.Equal(LoginResult.FAIL, UserManager.Instance.Login("admin", "wrong"));
            Assert.False(UserManager.Instance.IsLogin);
            Assert.Equal(LoginResult.DISABLED, UserManager.Instance.Login(name, "pw"));
            Assert.False(UserManager.Instance.IsLogin);

            // A disabled user does not take over the session of the one logged in.
            UserManager.Instance.Login("admin", "123456");
            Assert.Equal(LoginResult.DISABLED, UserManager.Instance.Login(name, "pw"));
            Assert.Equal("admin", UserManager.Instance.LoginUser.UserName);
        }

        [Fact]
        public void HasPermission_follows_the_user_type_and_granted_items()
        {
            var users = UserManager.Instance;
            // Logs out first because an earlier test may have left a session open on the
            // singleton; with no user logged in, no permission is granted.
            users.Logout();
            Assert.False(users.HasPermission(PermissionItems.Experiment));

            // The root user's password is not fixed here but read from the MaintenancePassword
            // setting of the configuration.
            users.Login("root", AppHelper.Config.Setting.Properties.Get("MaintenancePassword"));
            Assert.True(users.HasPermission(PermissionItems.System));

            users.Login("admin", "123456");
            Assert.True(users.HasPermission(PermissionItems.Log));

            var name = TestEnvironment.NewName("norm");
            // Permission is stored as the flags enum's ToString text, such as "Experiment,
            // DataExport", and only those items are expected to be granted.
            AddUser(name, permission: (PermissionItems.Experiment | PermissionItems.DataExport).ToString());
            users.Login(name, "pw");
            Assert.True(users.HasPermission(PermissionItems.DataExport));
            Assert.False(users.HasPermission(PermissionItems.System));
        }

        [Fact]
        public void Users_are_added_with_the_role_of_their_creator_updated_and_deleted()
        {
            var users = UserManager.Instance;
            Assert.True(users.IsExistAdmin());
            users.DefaultAdmin();
            Assert.Single(users.QueryUser(new AppUserCondQuery { UserName = "admin", HasCondition = true }));

            users.Login("admin", "123456");
            var name = TestEnvironment.NewName("made");
            // RootUser is requested, yet the stored UserType is expected to be 2, so the role
            // passed in by the caller is not the one kept.
            users.AddUser(new AppUser { UserName = name, PassWord = "pw", UserType = (int)UserType.RootUser, Permission = "Experiment" });
            Assert.True(users.IsExistUserName(name));
            var user = users.QueryUser(new AppUserCondQuery { UserName = name, HasCondition = true }).Single();
            Assert.Equal(2, user.UserType);

            user.PassWord = "new";
            users.UpdateUser(user);
            Assert.Equal(LoginResult.SUCCESS, users.Login(name, "new"));

            users.DeleteUser(user.Id);
            Assert.False(users.IsExistUserName(name));
        }

        [Fact]
        public void Logout_time_defaults_to_one_and_a_new_value_is_stored_and_announced()
        {
            var users = UserManager.Instance;
            int announced = 0;
            users.UserLogoutTimeChanged += (s, e) => announced = e.Value;
            // Only a lower bound is checked, because the constructor does not reset the stored
            // logout time.
            Assert.True(users.LogoutTime() >= 1);
            users.SetLogoutTime("15");
            Assert.Equal(15, announced);
            Assert.Equal(15, users.LogoutTime());
            // A value that does not parse as a number is expected to leave the stored 15 in place.
            users.SetLogoutTime("soon");
            Assert.Equal(15, users.LogoutTime());
        }

        [Fact]
        public void Experiment_entries_are_logged_queried_updated_and_deleted()
        {
            var logs = OperatorLogManager.Instance;
            UserManager.Instance.Login("admin", "123456");
            var name = TestEnvironment.NewName("exp");
            logs.AddPrcCreateLog(name);
            logs.AddPrcSaveLog(name);
            logs.AddPrcExportLog(name);
            logs.AddSystemLog(name);
            logs.AddPrcRunLog(name);
            // Read right after AddPrcRunLog, so it is expected to be the Id of that run entry,
            // whose EndTime UpdatePrcRunLog then fills.
            var runId = logs.QueryLastRawId();
            logs.UpdatePrcRunLog();

            // The unique name prefix picks out this test's five entries from the login and logout
            // entries; ordering by Id is expected to follow the order of the calls above.
            var mine = logs.QueryLog().Where(l => l.OperatorItem.StartsWith(name)).ToList();
            Assert.Equal(new[] { OperatorType.ExperCreate, OperatorType.ExperSave, OperatorType.DataExport, OperatorType.System, OperatorType.ExperRun }.Select(t => (int)t),
                mine.OrderBy(l => l.Id).Select(l => l.OperatorType));
            var run = mine.Single(l => l.Id == runId);
            Assert.False(string.IsNullOrEmpty(run.EndTime));

            var byType = logs.QueryLog(new OperatorLogCondQuery { OperatorType = (int)OperatorType.ExperSave, HasCondition = true });
            Assert.Contains(byType, l => l.OperatorItem.StartsWith(name));

            run.OperatorItem = name + "-renamed";
            logs.UpdateLog(run);
            Assert.Contains(logs.QueryLog(), l => l.OperatorItem == name + "-renamed");
            logs.DeleteLog(run.Id);
            Assert.DoesNotContain(logs.QueryLog(), l => l.Id == run.Id);
        }
    }
}
