/*
 * Stores operator activity records in a SQLite table named AppLog and exposes them through a
 * singleton manager. OperatorLog is the row model. OperatorLogAccessor turns each call into a
 * parameterized SQL statement on a fresh connection, and OperatorLogCondQuery carries optional
 * filters for reads. OperatorLogManager builds records for logins, logouts and experiment actions;
 * it catches accessor exceptions, logs them and shows them in a message box. An experiment run
 * spans two calls: AddPrcRunLog inserts a row and remembers its Id, and UpdatePrcRunLog later
 * stamps that row's end time and clears the Id.
 */
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Services
{

    /// <summary>
    /// One row of AppLog; StartTime and EndTime hold the text read back from SQLite, in the form
    /// yyyy-MM-dd HH:mm:ss when written by the table default or by UpdatePrcRunLog.
    /// </summary>
    [Serializable]
    public class OperatorLog : ICesModel<OperatorLog>, ISerializable
    {
        private const int schema = 1;

        public int Id { get; set; }

        public string UserName { get; set; }

        public string OperatorItem { get; set; }

        public int OperatorType { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }


        public OperatorLog()
        {
        }

        /// <summary>
        /// Copies every stored column into a new instance; all members are integers or strings, so
        /// the copy shares nothing mutable with the source.
        /// </summary>
        public OperatorLog DeepClone()
        {

            return new OperatorLog()
            {
                Id = this.Id,
                UserName = this.UserName,
                OperatorItem = this.OperatorItem,
                OperatorType = this.OperatorType,
                StartTime = this.StartTime,
                EndTime = this.EndTime,
            };
        }

        /// <summary>
        /// Two records count as equal when their database Ids match, whatever their other fields
        /// hold; a null argument throws.
        /// </summary>
        public bool AreEqual(OperatorLog other)
        {
            return this.Id == other.Id;
        }

        #region Serialize
        protected OperatorLog(SerializationInfo info, StreamingContext context)
        {
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
        #endregion
    }

    /// <summary>
    /// Each public method opens its own connection through NewConnection and disposes it before
    /// returning, so no connection is held between calls; only the path and connection string are
    /// kept.
    /// </summary>
    public class OperatorLogAccessor
    {
        protected static ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Insert supplies neither time column, so StartTime takes the local-time default at insert
        /// and EndTime stays null until Update sets it. The column order here fixes the ordinal
        /// indexes 0 to 5 that the readers use with select *.
        /// </summary>
        static private readonly string CREATE_TABLE = "create table AppLog" +
                    "(Id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                        "UserName varchar(100)," +
                        "OperatorItem varchar(100), " +
                        "OperatorType INTEGER, " +
                        "StartTime TIMESTAMP default (datetime('now', 'localtime')), " +
                        "EndTime TIMESTAMP)";


        /// <summary>
        /// The always-true 1=1 lets Query append each filter with a leading " and" without tracking
        /// whether a where clause has already started.
        /// </summary>
        static private readonly string SQL_QUERY = "select * from AppLog where 1=1";

        static private readonly string SQL_INSERT = "insert into AppLog(UserName, OperatorItem, OperatorType) " +
                                                    "values(@UserName, @OperatorItem, @OperatorType)";

        /// <summary>
        /// With an INTEGER PRIMARY KEY column, rowid is the Id itself, so this yields the largest
        /// Id, which is the most recently inserted row.
        /// </summary>
        static private readonly string SQL_ID = "select max(rowid) from AppLog";


        static private readonly string SQL_QUERY_BY_ID = "select * from AppLog where Id=@Id";

        static private readonly string SQL_DELETE = "delete from AppLog where Id = @Id";

        /// <summary>
        /// Rewrites only UserName, OperatorItem and EndTime; OperatorType and StartTime keep the
        /// values set at insert.
        /// </summary>
        static private readonly string SQL_UPDATE = "update AppLog set UserName=@UserName,OperatorItem=@OperatorItem,EndTime=@EndTime where Id=@Id";

        public readonly string DataPath;
        private readonly string ConnectionString;

        /// <summary>
        /// The connection string is assigned before CreateDbFileIfNotExists because that method
        /// opens a connection with it. A null or empty password leaves the connection string
        /// without one.
        /// </summary>
        public OperatorLogAccessor(string dbPath, string password = null)
        {
            DataPath = dbPath;
            SQLiteConnectionStringBuilder connectionString = new SQLiteConnectionStringBuilder();
            connectionString.DataSource = dbPath;
            if (!string.IsNullOrEmpty(password))
            {
                connectionString.Password = password;
            }
            this.ConnectionString = connectionString.ToString();
            this.CreateDbFileIfNotExists(dbPath);
        }


        /// <summary>
        /// 日志表查询
        /// </summary>
        public System.Collections.Generic.List<OperatorLog> Query(OperatorLogCondQuery condQuery = null)
        {
            // Filters apply only when condQuery is non-null and HasCondition is set. Each field
            // then adds a clause only when it is non-empty, or for OperatorType greater than zero,
            // so 0 means any type. Both time bounds compare against the StartTime column as text:
            // a row is kept when it started at or after the given start and strictly before the
            // given end.
            System.Collections.Generic.List<OperatorLog> logItemList = new System.Collections.Generic.List<OperatorLog>();
            using (DbConnection conn = this.NewConnection())
            {

                using (DbCommand command = conn.CreateCommand())
                {
                    command.Parameters.Clear();

                    string where = SQL_QUERY;

                    if (null != condQuery && condQuery.HasCondition)
                    {
                        if (!string.IsNullOrEmpty(condQuery.UserName))
                        {
                            where += " and (UserName = @UserName)";
                            this.AddDbParameter(command, "@UserName", condQuery.UserName);
                        }
                        if (condQuery.OperatorType > 0)
                        {
                            where += " and (OperatorType = @OperatorType)";
                            this.AddDbParameter(command, "@OperatorType", condQuery.OperatorType);
                        }

                        if (!string.IsNullOrEmpty(condQuery.StartTime))
                        {
                            where += " and (StartTime >= @StartTime)";
                            this.AddDbParameter(command, "@StartTime", condQuery.StartTime);
                        }

                        if (!string.IsNullOrEmpty(condQuery.EndTime))
                        {
                            where += " and (StartTime < @EndTime)";
                            this.AddDbParameter(command, "@EndTime", condQuery.EndTime);
                        }

                    }

                    where += " order by StartTime desc";

                    // Results come back newest first by start time.
                    command.CommandText = where;

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position in CREATE_TABLE order; text columns map
                            // NULL to null, while Id and OperatorType are read as integers
                            // directly.
                            OperatorLog log = new OperatorLog();
                            log.Id = reader.GetInt32(0);
                            log.UserName = reader.IsDBNull(1) ? null : reader.GetString(1);
                            log.OperatorItem = reader.IsDBNull(2) ? null : reader.GetString(2);
                            log.OperatorType = reader.GetInt32(3);
                            log.StartTime = reader.IsDBNull(4) ? null : reader.GetString(4);
                            log.EndTime = reader.IsDBNull(5) ? null : reader.GetString(5);

                            logItemList.Add(log);
                        }
                    }
                }
            }

            return logItemList;
        }


        /// <summary>
        /// 日志表指定Id查询
        /// </summary>
        public OperatorLog QuerybyId(int Id)
        {
            // Reads the same way as Query but filters by Id. Because Id is the primary key there
            // is at most one row, and null is returned when none exists.
            System.Collections.Generic.List<OperatorLog> logItemList = new System.Collections.Generic.List<OperatorLog>();
            using (DbConnection conn = this.NewConnection())
            {

                using (DbCommand command = conn.CreateCommand())
                {
                    command.Parameters.Clear();

                    string where = SQL_QUERY_BY_ID;

                    this.AddDbParameter(command, "@Id", Id);

                    command.CommandText = where;

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            OperatorLog log = new OperatorLog();
                            log.Id = reader.GetInt32(0);
                            log.UserName = reader.IsDBNull(1) ? null : reader.GetString(1);
                            log.OperatorItem = reader.IsDBNull(2) ? null : reader.GetString(2);
                            log.OperatorType = reader.GetInt32(3);
                            log.StartTime = reader.IsDBNull(4) ? null : reader.GetString(4);
                            log.EndTime = reader.IsDBNull(5) ? null : reader.GetString(5);

                            logItemList.Add(log);
                        }
                    }
                }
            }

            if (logItemList.Count > 0)
            {
                return logItemList[0];
            }
            
            return null;
        }

        /// <summary>
        /// 日志插入
        /// </summary>
        public void Insert(OperatorLog log)
        {
            // The insert runs in its own transaction on a new connection; an exception before
            // Commit leaves nothing written. Values go through AddDbParameter, so a null or empty
            // UserName or OperatorItem is stored as NULL.
            using (DbConnection conn = this.NewConnection())
            using (DbTransaction trans = conn.BeginTransaction())
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.Transaction = trans;
                    command.CommandText = SQL_INSERT;
                    command.Parameters.Clear();

                    this.AddDbParameter(command, "@UserName", log.UserName);
                    this.AddDbParameter(command, "@OperatorItem", log.OperatorItem);
                    this.AddDbParameter(command, "@OperatorType", log.OperatorType);
                 
                    command.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// 查询日志Id
        /// </summary>
        public int QueryId()
        {
            // Returns the max(rowid) value from the first result row, or -1 if the reader yields
            // no row.
            using (DbConnection conn = this.NewConnection())
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.CommandText = SQL_ID;
                    command.Parameters.Clear();

                    command.ExecuteNonQuery();

                    int id = -1;
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            id = reader.GetInt32(0);
                            return id;
                        }
                    }

                    return id;
                }
            }
        }

        /// <summary>
        /// 删除日志
        /// </summary>
        public void Delete(System.Collections.Generic.List<int> ids)
        {
            // All ids are deleted in one transaction, each with its own command. Commit runs only
            // after every delete succeeds, so a failure partway writes none of the deletes. An
            // empty list commits without changes, and an id with no row deletes nothing.
            using (DbConnection conn = this.NewConnection())
            using (DbTransaction trans = conn.BeginTransaction())
            {

                foreach (int id in ids)
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.Transaction = trans;
                        command.CommandText = SQL_DELETE;
                        command.Parameters.Clear();

                        this.AddDbParameter(command, "@Id", id);

                        command.ExecuteNonQuery();
                    }
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// 日志更新
        /// </summary>
        public void Update(OperatorLog log)
        {
            // Matches the row by log.Id; if no row has that Id the statement changes nothing and
            // no error is raised.
            using (DbConnection conn = this.NewConnection())
            using (DbTransaction trans = conn.BeginTransaction())
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.Transaction = trans;
                    command.CommandText = SQL_UPDATE;
                    command.Parameters.Clear();

                    this.AddDbParameter(command, "@UserName", log.UserName);
                    this.AddDbParameter(command, "@OperatorItem", log.OperatorItem);
                    this.AddDbParameter(command, "@EndTime", log.EndTime);
                    this.AddDbParameter(command, "@Id", log.Id);

                    command.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }

        private void DefaultHandle()
        {
        }

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose; each
        /// accessor method wraps it in a using block.
        /// </summary>
        private DbConnection NewConnection()
        {
            DbConnection conn = new SQLiteConnection(this.ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Null and any value whose ToString() is empty are sent as DBNull, so an empty string is
        /// stored as NULL rather than as ''. Numbers such as 0 have non-empty text and are kept,
        /// which is why an OperatorType of 0 is stored as 0.
        /// </summary>
        private DbParameter AddDbParameter(DbCommand command, string parameterName, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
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
        /// 创建日志数据文件
        /// </summary>
        private void CreateDbFileIfNotExists(string dbPath)
        {
            // Runs only when the file is missing: it creates an empty file and then the AppLog
            // table. If table creation throws, the error is logged and the new file is removed, so
            // the next accessor built with this path tries again instead of finding a file without
            // the table. An existing file is used as it is, with no check that the table exists.
            if (!File.Exists(dbPath))
            {
                SQLiteConnection.CreateFile(dbPath);

                try
                {
                    using (SQLiteConnection conn = (SQLiteConnection)this.NewConnection())
                    {
                        using (DbCommand command = conn.CreateCommand())
                        {
                            command.CommandText = CREATE_TABLE;
                            command.ExecuteNonQuery();
                        }
                    }

                    this.DefaultHandle();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    FileHelper.Delete(DataPath);
                }
            }
        }


    }

    /// <summary>
    /// 日志的条目查询
    /// </summary>
    public class OperatorLogCondQuery
    {

        /// <summary>
        /// UserName must match exactly. StartTime and EndTime are compared as text against the
        /// stored start time, so they order correctly only in the same yyyy-MM-dd HH:mm:ss layout.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// A value of zero or below turns this filter off in Query.
        /// </summary>
        public int OperatorType { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }


        /// <summary>
        /// 是否开启条件
        /// </summary>
        public bool HasCondition { get; set; }
    }

    /// <summary>
    /// 操作日志管理
    /// </summary>
    public class OperatorLogManager
    {
        /// <summary>
        /// Id of the run row opened by AddPrcRunLog, or -1 when no run is open; UpdatePrcRunLog
        /// reads it and resets it to -1.
        /// </summary>
        private int _RunLogId = -1;

        #region Constructers                
        /// <summary>
        /// Private, so instances come only from Instance. The database path comes from the
        /// application config and no password is used.
        /// </summary>
        private OperatorLogManager()
        {
            string appLogDbPath = AppHelper.Config.GetAppLogDbFilePath();
            this.logAccessor = new OperatorLogAccessor(appLogDbPath, null);
        }
        #endregion

        #region ManagerEvents
        public event EventHandler<EventArgs> ManagerInitialized;
        #endregion        

        private OperatorLogAccessor logAccessor;

        #region provider-level methods
        //查询日志
        public System.Collections.Generic.List<OperatorLog> QueryLog(OperatorLogCondQuery condQuery = null)
        {
            // Errors never reach the caller: they are logged, shown in an error box, and an empty
            // list is returned. An empty result can therefore mean either no rows or a failure.
            try
            {
                return this.logAccessor.Query(condQuery);                
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
                return new System.Collections.Generic.List<OperatorLog>();
            }
        }

        /// <summary>
        /// Login and logout take the user explicitly, while the experiment methods below read the
        /// current login user from UserManager.
        /// </summary>
        public void AddLoginLog(AppUser user)
        {
            OperatorLog log = new OperatorLog();
            log.OperatorType = (int)OperatorType.UserLogin;
            log.OperatorItem = I18nHelper.GetEnumText(OperatorType.UserLogin);
            log.UserName = user.UserName;
            this.AddLog(log);
        }

        public void AddLogoutLog(AppUser user)
        {
            OperatorLog log = new OperatorLog();
            log.OperatorType = (int)OperatorType.UserLogout;
            log.OperatorItem = I18nHelper.GetEnumText(OperatorType.UserLogout);
            log.UserName = user.UserName;
            this.AddLog(log);
        }

        /// <summary>
        /// OperatorItem is the experiment name followed by the localized experiment suffix text;
        /// the run, save and export methods build it the same way.
        /// </summary>
        public void AddPrcCreateLog(string name)
        {
            AppUser user = UserManager.Instance.LoginUser;
            OperatorLog log = new OperatorLog();
            log.OperatorType = (int)OperatorType.ExperCreate;
            log.OperatorItem = name+ I18nHelper.GetMessage("PcrFileExt.Experiment");
            log.UserName = user.UserName;
            this.AddLog(log);
        }

        public void AddPrcRunLog(string name)
        {
            AppUser user = UserManager.Instance.LoginUser;
            OperatorLog log = new OperatorLog();
            log.OperatorType = (int)OperatorType.ExperRun;
            log.OperatorItem = name + I18nHelper.GetMessage("PcrFileExt.Experiment");
            log.UserName = user.UserName;
            // Records the new row's Id so UpdatePrcRunLog can stamp its end time. It relies on
            // max(rowid) still being this row when it is read; a failed insert records none.
            this._RunLogId = this.AddLog(log) ? QueryLastRawId() : -1;
        }

        /// <summary>
        /// Closes the run opened by AddPrcRunLog. It reloads the row by Id, sets EndTime to local
        /// now in the same yyyy-MM-dd HH:mm:ss layout as the StartTime default, and writes it back.
        /// With no open run, or if the row is gone, it only logs an error. Once UpdateLog returns,
        /// even after it has shown an error, the Id is cleared, so a second call without a new run
        /// only logs.
        /// </summary>
        public void UpdatePrcRunLog()
        {
            if (this._RunLogId < 0)
            {
                AppHelper.Logger.Error("No Running Log");
                return;
            }

            AppUser user = UserManager.Instance.LoginUser??UserManager.Instance.LastUser;
            OperatorLog log = this.logAccessor.QuerybyId(this._RunLogId);
            if(null == log)
            {
                AppHelper.Logger.Error("No Running Log");
                return;
            }
            log.EndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            this.UpdateLog(log);

            this._RunLogId = -1;
        }

        public void AddPrcSaveLog(string name)
        {
            AppUser user = UserManager.Instance.LoginUser;
            OperatorLog log = new OperatorLog();
            log.OperatorType = (int)OperatorType.ExperSave;
            log.OperatorItem = name + I18nHelper.GetMessage("PcrFileExt.Experiment");
            log.UserName = user.UserName;
            this.AddLog(log);
        }

        public void AddPrcExportLog(string name)
        {
            AppUser user = UserManager.Instance.LoginUser;
            OperatorLog log = new OperatorLog();
            log.OperatorType = (int)OperatorType.DataExport;
            log.OperatorItem = name + I18nHelper.GetMessage("PcrFileExt.Experiment");
            log.UserName = user.UserName;
            this.AddLog(log);
        }

        /// <summary>
        /// Stores name as OperatorItem unchanged, without the experiment suffix.
        /// </summary>
        public void AddSystemLog(string name)
        {
            AppUser user = UserManager.Instance.LoginUser;
            OperatorLog log = new OperatorLog();
            log.OperatorType = (int)OperatorType.System;
            log.OperatorItem = name;
            log.UserName = user.UserName;
            this.AddLog(log);
        }
        #endregion

        #region DbConnection-level methods

        /// <summary>
        /// 添加一条全新日志
        /// </summary>
        private bool AddLog(OperatorLog log)
        {
            // Returns false instead of throwing, after logging and showing the error; AddPrcRunLog
            // uses this result to decide whether to look up the new Id.
            try
            {
                this.logAccessor.Insert(log);                
                return true;
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// 删除日志
        /// </summary>
        public void DeleteLog(int id)
        {
            // Wraps the single id in a list so that the accessor's transactional batch delete is
            // reused.
            try
            {
                this.logAccessor.Delete(new System.Collections.Generic.List<int> { id });
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// 修改日志
        /// </summary>
        public void UpdateLog(OperatorLog log)
        {
            try
            {
                this.logAccessor.Update(log);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// 查询日志Id
        /// </summary>
        public int QueryLastRawId()
        {
            // Returns -1 on failure, the same value that UpdatePrcRunLog treats as no open run.
            try
            {
                return this.logAccessor.QueryId();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
                return -1;
            }
        }
        #endregion


        #region Instance
        private static OperatorLogManager _instance = null;       
        private static readonly object lockInstance = new object();

        /// <summary>
        /// Lazily creates the single manager with double-checked locking. The outer null test skips
        /// the lock once the instance exists, and the inner test under lockInstance keeps two
        /// threads that both saw null from each creating one.
        /// </summary>
        public static OperatorLogManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockInstance)
                    {
                        if (_instance == null)
                        {
                            _instance = new OperatorLogManager();
                        }
                    }
                }
                return _instance;
            }
        }


        #endregion
    }
}
