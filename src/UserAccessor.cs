/*
 * Stores application user accounts in one SQLite table and exposes query, insert, update and
 * delete on it. The constructor builds a connection string, optionally with a password, and on
 * first use creates the database file, the table and a root account. Every operation opens its own
 * connection through NewConnection and disposes it when done. Inserts, updates and deletes each
 * run one statement inside a transaction that is then committed. AddDbParameter turns null or
 * empty values into SQL NULL, and Query maps NULL text columns back to null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services;
using PellaRa.LineGene.Services.Configs;
using System.Windows.Forms;


namespace PellaRa.LineGene.Services
{
    public class UserAccessor
    {
        public readonly string DataPath;
        private readonly string ConnectionString;

        protected static ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Column order here fixes the ordinals Query reads by position, 0 for Id through 9 for
        /// UpdateTime, so adding or reordering columns means updating those reads. CreateTime and
        /// UpdateTime default to local time as text.
        /// </summary>
        private static readonly string CREATE_TABLE = "create table AppUser(Id INTEGER PRIMARY KEY AUTOINCREMENT, UserName varchar(100),PassWord varchar(100), IsDisabled INTEGER, IsRemembered INTEGER, UserType INTEGER(10), Permission varchar(100), LoginTime TIMESTAMP, CreateTime TIMESTAMP default (datetime('now', 'localtime')), UpdateTime TIMESTAMP default (datetime('now', 'localtime')))";
        /// <summary>
        /// The always-true "1=1" lets Query append each optional filter as " and (...)" without
        /// tracking whether it is the first.
        /// </summary>
        private static readonly string SQL_QUERY = "select * from AppUser where 1=1";
        private static readonly string SQL_INSERT = "insert into AppUser(UserName, PassWord, IsDisabled, IsRemembered, UserType, Permission) values(@UserName, @PassWord, @IsDisabled, @IsRemembered, @UserType, @Permission)";
        private static readonly string SQL_DELETE = "delete from AppUser where Id = @Id";
        private static readonly string SQL_UPDATE = "update AppUser set UserName=@UserName,PassWord=@PassWord,IsDisabled=@IsDisabled,IsRemembered=@IsRemembered,UserType=@UserType,Permission=@Permission,LoginTime=@LoginTime,UpdateTime=@UpdateTime where Id=@Id";


        /// <summary>
        /// The connection string must be set before CreateDbFileIfNotExists runs, because table
        /// creation opens a connection with it. A null or empty password leaves the connection
        /// string without one.
        /// </summary>
        public UserAccessor(string dbPath, string password = null)
        {
            DataPath = dbPath;

            var cb = new SQLiteConnectionStringBuilder();
            cb.DataSource = dbPath;
            if (!string.IsNullOrEmpty(password))
            {
                cb.Password = password;
            }
            ConnectionString = cb.ToString();

            CreateDbFileIfNotExists(dbPath);
        }

        #region query
        /// <summary>
        /// Filters apply only when HasCondition is true, and each of UserName, PassWord and
        /// UserType only when it is non-empty; with no active filter every row is returned.
        /// </summary>
        public List<AppUser> Query(AppUserCondQuery condQuery = null)
        {
            List<AppUser> lst = new List<AppUser>();

            using (var conn = NewConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.Parameters.Clear();

                string sql = SQL_QUERY;
                if (null != condQuery && condQuery.HasCondition)
                {
                    if (!string.IsNullOrEmpty(condQuery.UserName))
                    {
                        sql += " and (UserName = @UserName)";
                        AddDbParameter(cmd, "@UserName", condQuery.UserName);
                    }
                    if (!string.IsNullOrEmpty(condQuery.PassWord))
                    {
                        sql += " and (PassWord = @PassWord)";
                        AddDbParameter(cmd, "@PassWord", condQuery.PassWord);
                    }
                    if (!string.IsNullOrEmpty(condQuery.UserType))
                    {
                        sql += " and (UserType = @UserType)";
                        AddDbParameter(cmd, "@UserType", condQuery.UserType);
                    }
                }

                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var user = new AppUser();

                        user.Id = reader.GetInt32(0);
                        user.UserName = reader.IsDBNull(1) ? null : reader.GetString(1);
                        user.PassWord = reader.IsDBNull(2) ? null : reader.GetString(2);
                        // The stored integers are compared with the enum values, so any value
                        // other than Disabled or IsRemember reads as false. GetInt32 here expects
                        // these columns to hold a number, not NULL.
                        user.IsDisabled = reader.GetInt32(3) == (int)UserDisabled.Disabled;
                        user.IsRemembered = reader.GetInt32(4) == (int)UserRemembered.IsRemember;
                        user.UserType = reader.GetInt32(5);
                        user.Permission = reader.IsDBNull(6) ? null : reader.GetString(6);
                        // Timestamps are returned as the stored text and are not parsed.
                        user.LoginTime = reader.IsDBNull(7) ? null : reader.GetString(7);
                        user.CreateTime = reader.IsDBNull(8) ? null : reader.GetString(8);
                        user.UpdateTime = reader.IsDBNull(9) ? null : reader.GetString(9);

                        lst.Add(user);
                    }
                }
            }

            return lst;
        }
        #endregion

        #region  add data
        /// <summary>
        /// LoginTime is not written, so a new row has NULL there, while CreateTime and UpdateTime
        /// take the table defaults. If the statement throws, the transaction is disposed without
        /// Commit and rolls back.
        /// </summary>
        public void Insert(AppUser user)
        {
            using (var conn = NewConnection())
            using (var trans = conn.BeginTransaction())
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = trans;
                cmd.CommandText = SQL_INSERT;

                cmd.Parameters.Clear();

                AddDbParameter(cmd, "@UserName", user.UserName);
                AddDbParameter(cmd, "@PassWord", user.PassWord);
                AddDbParameter(cmd, "@IsDisabled", user.IsDisabled ? UserDisabled.Disabled : UserDisabled.UnDisabled);
                AddDbParameter(cmd, "@IsRemembered", user.IsRemembered ? UserRemembered.IsRemember : UserRemembered.UnRemember);
                AddDbParameter(cmd, "@UserType", user.UserType);
                AddDbParameter(cmd, "@Permission", user.Permission);

                cmd.ExecuteNonQuery();

                trans.Commit();
            }
        }
        #endregion

        #region delete data
        /// <summary>
        /// Deleting an Id that does not exist affects no rows and raises no error.
        /// </summary>
        public void Delete(int id)
        {
            using (var conn = NewConnection())
            using (var trans = conn.BeginTransaction())
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = trans;
                cmd.CommandText = SQL_DELETE;

                cmd.Parameters.Clear();

                AddDbParameter(cmd, "@Id", id);

                cmd.ExecuteNonQuery();

                trans.Commit();
            }
        }
        #endregion

        #region update date
        /// <summary>
        /// Every column is overwritten from the given object, so the caller must pass a fully
        /// loaded user, such as one returned by Query; a null or empty field becomes NULL.
        /// UpdateTime is formatted like SQLite's datetime() text, so it matches the column default.
        /// </summary>
        public void Update(AppUser user)
        {
            var updateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            using (var conn = NewConnection())
            using (var trans = conn.BeginTransaction())
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = trans;
                cmd.CommandText = SQL_UPDATE;

                cmd.Parameters.Clear();

                AddDbParameter(cmd, "@UserName", user.UserName);
                AddDbParameter(cmd, "@PassWord", user.PassWord);
                AddDbParameter(cmd, "@IsDisabled", user.IsDisabled ? UserDisabled.Disabled : UserDisabled.UnDisabled);
                AddDbParameter(cmd, "@IsRemembered", user.IsRemembered ? UserRemembered.IsRemember : UserRemembered.UnRemember);
                AddDbParameter(cmd, "@UserType", user.UserType);
                AddDbParameter(cmd, "@Permission", user.Permission);

                AddDbParameter(cmd, "@LoginTime", user.LoginTime);
                AddDbParameter(cmd, "@UpdateTime", updateTime);
                AddDbParameter(cmd, "@Id", user.Id);

                cmd.ExecuteNonQuery();

                trans.Commit();
            }
        }
        #endregion

        /// <summary>
        /// Seeds the root account with the password held in the "MaintenancePassword" setting; only
        /// name, password and user type are set here.
        /// </summary>
        private void DefaultHandle()
        {
            this.Insert(new AppUser()
            {
                UserName = "root",
                PassWord = AppHelper.Config.Setting.Properties.Get("MaintenancePassword"),
                UserType = (int)UserType.RootUser
            });
        }

        /// <summary>
        /// Returns an already opened connection; the caller owns it and must dispose it.
        /// </summary>
        private DbConnection NewConnection()
        {
            var conn = new SQLiteConnection(ConnectionString);
            conn.Open();

            return conn;
        }

        private DbParameter AddDbParameter(DbCommand command, string parameterName, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            // An empty string, or any value whose ToString is empty, is stored as NULL rather than
            // as an empty value.
            if (null == value || value.ToString() == string.Empty)
            {
                parameter.Value = DBNull.Value;
            }
            else
            {
                parameter.Value = value;
            }
            command.Parameters.Add(parameter);

            return parameter;
        }

        /// <summary>
        /// Runs only when the file is absent, so an existing file is not checked for the table. If
        /// creating the table or inserting the root user fails, the error is logged and the file is
        /// deleted, so the next construction repeats the whole setup.
        /// </summary>
        private void CreateDbFileIfNotExists(string dbPath)
        {
            if (!System.IO.File.Exists(dbPath))
            {
                SQLiteConnection.CreateFile(dbPath);
                try
                {
                    using (var conn = NewConnection())
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = CREATE_TABLE;
                        cmd.ExecuteNonQuery();
                    }
                    DefaultHandle();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    FileHelper.Delete(DataPath);
                }
            }
        }
    }
}
