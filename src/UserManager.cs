/*
 * Tracks the logged-in user for the whole application and wraps UserAccessor with error handling.
 * A single lazily created instance holds LoginUser and IsLogin: Login sets them, Logout moves the
 * user to LastUser, and HasPermission reads them. Login, logout and logout-time changes are
 * announced through events. The user-management methods log and display any exception instead of
 * passing it on, returning an empty list or false where a value is expected.
 */
using System;
using System.Collections.Generic;


using PellaRa.LineGene.Models;
using System.Windows.Forms;
using PellaRa.LineGene.Commons;

using PellaRa.LineGene.Services.Configs;
namespace PellaRa.LineGene.Services
{
    public class UserManager
    {
        private UserAccessor userAccessor;

        //登录的判断
        private bool _IsLogin;

        public bool IsLogin
        {
            get { return _IsLogin; }
            set { _IsLogin = value; }
        }


        #region event
        public event EventHandler<CustomEventArgs<AppUser>> UserLoginChanged;
        public event EventHandler<CustomEventArgs<AppUser>> UserLogoutChanged;
        public event EventHandler<CustomEventArgs<int>> UserLogoutTimeChanged;
        #endregion


        #region interface login/logout
        /// <summary>
        /// Login application
        /// </summary>
        /// <param name="userName">login user name</param>
        /// <param name="password">login password</param>
        /// <returns>login result, success or fail</returns>
        public LoginResult Login(string userName, string password, bool isRemember = false)
        {
            // Succeeds only when exactly one row matches both name and password; no match or
            // several matches give FAIL. A disabled match returns DISABLED before LoginUser or
            // IsLogin are touched. On success, the login time and remember flag are written back
            // through UpdateUser, a login log is recorded, and UserLoginChanged fires, in that
            // order.
            LoginResult result = LoginResult.NONE;

            AppUserCondQuery condQuery = new AppUserCondQuery()
            {
                UserName = userName,
                PassWord = password,
                HasCondition = true
            };

            List<AppUser> lstUser = QueryUser(condQuery);

            if (lstUser.Count == 1)
            {
                if (lstUser[0].IsDisabled) { result = LoginResult.DISABLED; return result; }

                LoginUser = lstUser[0];

                IsLogin = true;
                result = LoginResult.SUCCESS;

                // record login time
                LoginUser.LoginTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                LoginUser.IsRemembered = isRemember;
                UpdateUser(LoginUser);

                // record login log
                OperatorLogManager.Instance.AddLoginLog(LoginUser);

                if (null != UserLoginChanged)
                {
                    UserLoginChanged.Invoke(this, new CustomEventArgs<AppUser>(LoginUser));
                }
            }
            else
            {
                IsLogin = false;
                result = LoginResult.FAIL;
            }

            return result;
        }

        /// <summary>
        /// Logout application
        /// </summary>
        public void Logout()
        {
            // LoginUser is cloned into LastUser before being cleared, so the logout log and
            // UserLogoutChanged handlers still receive the user who just left.
            LastUser = LoginUser.DeepClone();

            IsLogin = false;
            LoginUser = null;

            OperatorLogManager.Instance.AddLogoutLog(LastUser);

            if (null != UserLogoutChanged)
            {
                UserLogoutChanged.Invoke(this, new CustomEventArgs<AppUser>(LastUser));
            }
        }

        /// <summary>
        /// Returns false when no one is logged in and true for the root user whatever its stored
        /// permissions. For other users, the Permission text, in the comma-separated flag-name form
        /// that enum ToString produces, is parsed back into PermissionItems. The check passes only
        /// if every bit of p is set.
        /// </summary>
        public bool HasPermission(PermissionItems p)
        {
            if (!IsLogin) return false;

            if (LoginUser.UserType == (int)UserType.RootUser) return true;

            var permission = (PermissionItems)Enum.Parse(typeof(PermissionItems), LoginUser.Permission);

            return permission.HasFlag(p);
        }

        private static UserManager _instance = null;
        private static readonly object lockUser = new object();
        public AppUser LoginUser
        {
            get;
            set;
        }
        public AppUser LastUser { get; set; }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// null check stops two threads that both saw null from creating two managers.
        /// </summary>
        public static UserManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockUser)
                    {
                        if (_instance == null)
                        {
                            _instance = new UserManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// No password is passed, so the user database is opened without one.
        /// </summary>
        private UserManager()
        {
            string userDbPath = AppHelper.Config.GetAppUserDbFilePath();
            string password = null;
            userAccessor = new UserAccessor(userDbPath, password);
        }

        /// <summary>
        ///  修改为单管理员，若存在任何的管理员，则不再创建新管理员
        /// </summary>
        public void DefaultAdmin()
        {
            // ORs every PermissionItems value into one set, then subtracts one from the combined
            // number before storing its text as the admin's Permission, which HasPermission later
            // parses.
            PermissionItems pi = PermissionItems.None;
            foreach (PermissionItems p in Enum.GetValues(typeof(PermissionItems)))
                pi |= p;
            pi = pi - 1;


            AppUser auser = new AppUser()
            {
                UserName = "admin",
                PassWord = "123456",
                UserType = (int)UserType.AdminUser,
                Permission = pi.ToString(),
                IsDisabled = false
            };

            // The admin is added only when no admin account exists; if the check itself fails it
            // returns false and an insert is attempted.
            if (!this.IsExistAdmin())
            { this.AddUserR(auser); }
        }
        #endregion

        #region logout time
        private static int DefaultLogoutTime = 1;
        public int LogoutTime()
        {
            // A missing or non-numeric stored value falls back to DefaultLogoutTime, which is also
            // written back so later reads find a valid number.
            string value = AppHelper.UserConfig.GetValue("logout_time");
            int t;
            if (!int.TryParse(value, out t))
            {
                t = DefaultLogoutTime;
                (AppHelper.UserConfig as GenericUserConfig).Set("logout_time", DefaultLogoutTime.ToString());
            }

            return t;
        }

        public void SetLogoutTime(string t)
        {
            int v;
            // Non-integer input is ignored without error; otherwise the original text is saved and
            // the parsed value is sent to UserLogoutTimeChanged listeners.
            if (int.TryParse(t, out v))
            {
                AppHelper.UserConfig.GetValue("logout_time");
                (AppHelper.UserConfig as GenericUserConfig).Set("logout_time", t);

                if (null != UserLogoutTimeChanged) { UserLogoutTimeChanged.Invoke(this, new CustomEventArgs<int>(v)); }
            }
        }
        #endregion


        #region user manager interface
        /// <summary>
        /// Query user information
        /// </summary>
        /// <param name="condQuery">Query condition</param>
        /// <returns>qerry result</returns>
        public List<AppUser> QueryUser(AppUserCondQuery condQuery = null)
        {
            // Errors are logged, shown in a message box and turned into an empty list, so a failed
            // query reaches callers the same way as one with no matches.
            try
            {
                return userAccessor.Query(condQuery);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
                return new List<AppUser>();
            }
        }


        public bool IsExistAdmin()
        {
            try
            {
                AppUserCondQuery condQuery = new AppUserCondQuery()
                {
                    HasCondition = true
                };
                condQuery.UserType = string.Format("{0}", (int)UserType.AdminUser);

                var user = userAccessor.Query(condQuery);
                return (null != user && user.Count > 0);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
                return false;
            }
        }
        public bool IsExistUserName(string userName)
        {
            try
            {
                // An empty userName adds no name filter, so the check then reports whether any
                // user exists at all.
                AppUserCondQuery condQuery = new AppUserCondQuery()
                {
                    UserName = userName,
                    HasCondition = true
                };
                var user = userAccessor.Query(condQuery);
                return (null != user && user.Count > 0);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// create a new user
        /// </summary>
        /// <param name="user">new user</param>
        public void AddUserR(AppUser user)
        {
            // Inserts the user exactly as given, without the role rules AddUser applies;
            // DefaultAdmin uses it for the initial admin.
            try
            {
                userAccessor.Insert(user);

            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// The new user's type follows the creator: a root user can only create admins, and an
        /// admin only normal users. Any other creator keeps the type already set on user. A
        /// logged-in user is required.
        /// </summary>
        public void AddUser(AppUser user)
        {
            try
            {
                //根据操作人房建额新用户名的权限，admin智能创建管理员，创建者智能创建操作者
                if (LoginUser.UserType == (int)UserType.RootUser)
                    user.UserType = (int)UserType.AdminUser;

                if (LoginUser.UserType == (int)UserType.AdminUser)
                    user.UserType = (int)UserType.NormUser;

                userAccessor.Insert(user);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// delete a exist user
        /// </summary>
        /// <param name="id">delete user id</param>

        public void DeleteUser(int id)
        {
            try
            {
                userAccessor.Delete(id);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// update a exist user
        /// </summary>
        /// <param name="user">update information</param>

        public void UpdateUser(AppUser user)
        {
            // Exceptions from the accessor are logged and shown but not rethrown, so Login goes on
            // to report SUCCESS even when this write does not happen.
            try
            {
                userAccessor.Update(user);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);

                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        #endregion
    }
}
