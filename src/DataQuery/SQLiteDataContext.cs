/*
 * Supplies SQLite connections for one database file, with an optional password, and on
 * construction creates that file and the tables named in TableNames when the file is absent. The
 * connection string is built first because CreateDbFileIfNotExists opens connections through
 * NewConnection, and each connection is handed out already open. AddDbParameter binds values by
 * name, storing empty values as NULL.
 */
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Commons.Log;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace PellaRa.LineGene.Services.DataQuery
{
    /// <summary>
    /// 为SQLite数据库提供连接信息的对象。
    /// </summary>
    public class SQLiteDataContext : IDataContext
    {
        private static ILogger logger = LogManager.GetCurrentClassLogger();

        public readonly String DataPath;
        private readonly String ConnectionString;
        protected readonly String[] TableNames;

        public SQLiteDataContext(String dbPath, String[] tableNames, string password = null)
        {
            DataPath = dbPath;
            TableNames = tableNames;

            // FailIfMissing=True makes opening a missing file an error instead of creating an
            // empty one, which is why the file is created explicitly below.
            if (string.IsNullOrEmpty(password))
                ConnectionString = String.Format(@"Data Source={0};FailIfMissing=True",
                        dbPath);
            else
                ConnectionString = String.Format(@"Data Source={0};Password={1};FailIfMissing=True",
                        dbPath, password);
            // Has to run last: it opens a connection with ConnectionString and loops over
            // TableNames, both set above.
            CreateDbFileIfNotExists(dbPath, password);
        }

        public DbConnection NewConnection()
        {
            // Each call opens a new connection that the caller owns and has to dispose.
            DbConnection conn = new SQLiteConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        public DbParameter AddDbParameter(DbCommand command, String parameterName, Object value)
        {
            DbParameter result = command.CreateParameter();
            result.ParameterName = parameterName;
            // Null, and any value whose ToString gives an empty string, is stored as DBNull; 0 and
            // false keep their values.
            if (value == null || value.ToString() == string.Empty)
            {
                result.Value = DBNull.Value;
            }
            else
            {
                result.Value = value;
            }
            command.Parameters.Add(result);
            return result;
        }

        public ILogger GetLogger()
        {
            return logger;
        }

        private void CreateDbFileIfNotExists(String dbPath, string password)
        {
            if (!File.Exists(dbPath))
            {
                // CreateFile leaves an empty database; the tables are then created with one
                // command per name in TableNames, using GetCreateTableScript.
                SQLiteConnection.CreateFile(dbPath);
                try
                {
                    using (SQLiteConnection conn = (SQLiteConnection)NewConnection())
                    using (DbCommand command = conn.CreateCommand())
                        foreach (var tableName in TableNames)
                        {
                            command.CommandText = GetCreateTableScript(tableName);
                            command.ExecuteNonQuery();
                        }
                }
                catch (Exception ex)
                {
                    // On failure the error is only logged and the half-built file is deleted, so
                    // the next construction starts again from a missing file; the constructor does
                    // not throw here.
                    logger.Error(ex);
                    FileHelper.Delete(DataPath);
                }
            }
            else
            {
                // A marker file named dbPath plus .nopwd triggers a single step: the database is
                // copied to dbPath plus .nopwd.db, that copy is opened with the current connection
                // string, password included, and the marker is deleted so the step does not
                // repeat. File.Copy throws if the copy already exists.
                if (File.Exists(dbPath + ".nopwd"))
                {
                    var new_backup_path = dbPath + ".nopwd.db";
                    System.IO.File.Copy(dbPath, new_backup_path);

                    using (var conn = new SQLiteConnection(ConnectionString.Replace(dbPath, new_backup_path)))
                        conn.Open();

                    File.Delete(dbPath + ".nopwd");
                }
            }
        }

        /// <summary>
        /// 因为要兼容旧版本，先检查数据库表是否存在该字段，如果不存在则新建此字段。
        /// </summary>
        private void CreateColumnIfNotExist(SQLiteConnection conn, String tableName, String columnName)
        {
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.CommandText = String.Format(@"select * from {0} limit 1", tableName);
                bool hasColumn;
                using (var sqlReader = command.ExecuteReader())
                    hasColumn = HasColumn(sqlReader, columnName);
                if (!hasColumn)
                {

                    using (SQLiteCommand command2 = conn.CreateCommand())
                    {
                        command2.CommandText = String.Format(@"alter table {0} ADD COLUMN {1}", tableName, columnName);
                        command2.ExecuteNonQuery();
                    }
                }
            }
        }

        private bool HasColumn(IDataReader rd, string column)
        {
            // The match ignores case, so a reader column PlateType matches platetype.
            for (int i = 0; i < rd.FieldCount; i++)
            {
                if (rd.GetName(i).ToLower().Equals(column.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Returns the CREATE TABLE text for Experiment or Template, and an empty string for any
        /// other name. The full-path columns are UNIQUE and PlateType may be NULL, which
        /// ReadTemplateInfo relies on.
        /// </summary>
        private string GetCreateTableScript(String tableName)
        {
            var script = "";
            if (tableName == "Experiment")
            {
                script = "CREATE TABLE Experiment(" +
            "ExperID INTEGER PRIMARY KEY NOT NULL," +
            "ExperType VARCHAR (32) NOT NULL," +
            "ExperName VARCHAR(128)," +
            "ExperFullPath VARCHAR(256) NOT NULL UNIQUE," +
            "Notes VARCHAR(256)," +
            "SerialNo VARCHAR(32)," +
            "StartTime TIMESTAMP," +
            "EndTime TIMESTAMP," +
            "Purpose VARCHAR(128) NOT NULL," +
            "Deleted BOOL NOT NULL," +
            "CreateTime TIMESTAMP NOT NULL," +
            "UpdateTime TIMESTAMP NOT NULL," +
            "PlateType INT" +
")";
            }
            else if (tableName == "Template")
            {
                script = "CREATE TABLE Template (" +
                "TemplateID INTEGER PRIMARY KEY NOT NULL," +
                "TemplateCategory VARCHAR(60) NOT NULL," +
                "TemplateName VARCHAR(60) NOT NULL," +
                "TemplateFullPath VARCHAR(256) NOT NULL UNIQUE," +
                "CreateTime TIMESTAMP NOT NULL," +
                "UpdateTime TIMESTAMP NOT NULL," +
                "PlateType INT" +
                ")";
            }
            return script;
        }
    }
}
