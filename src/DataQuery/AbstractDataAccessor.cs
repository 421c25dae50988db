/*
 * Gives data accessors one shared data context: each AbstractDataAccessor subclass reads the
 * context once when constructed and forwards parameter, logger and connection calls to it, while
 * ActiveDataAccessor builds a SQLite-backed context on first use from the configured database
 * path.
 */
using System.Data.Common;
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Services.DataQuery
{
    public abstract class AbstractDataAccessor
    {
        /// <summary>
        /// Captured at construction, so an instance keeps the context that ActiveDataAccessor held
        /// at that moment.
        /// </summary>
        protected IDataContext Context { get; private set; }

        public AbstractDataAccessor()
        {
            Context = ActiveDataAccessor.DataContext;
        }

        public DbParameter AddDbParameter(DbCommand command, string parameterName, object value)
        {
            return Context.AddDbParameter(command, parameterName, value); 
        }

        public ILogger GetLogger()
        {
            return Context.GetLogger();
        }

        public DbConnection NewConnection()
        {
            return Context.NewConnection();
        }
    }

    public static class ActiveDataAccessor
    {
        static IDataContext _dataContext;

        public static IDataContext DataContext
        {
            get
            {
                // Created on the first read; every later read returns the same instance.
                if (_dataContext == null)
                {
                    string dbPath = AppHelper.Config.GetDatabaseFilePath();
                    // Tables the context creates when it first makes the database file.
                    string[] tableNames = new string[] { "Experiment", "Template" };
                    _dataContext = new SQLiteDataContext(dbPath, tableNames, null);
                }

                return _dataContext;
            }
        }
    }
}
