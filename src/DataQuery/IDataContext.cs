/*
 * Supplies database access pieces: a logger, new connections, and a helper that attaches a named
 * parameter to a command.
 */
using PellaRa.LineGene.Commons.Log;
using System.Data.Common;

namespace PellaRa.LineGene.Services.DataQuery
{
    public interface IDataContext
    {
        ILogger GetLogger();
        DbParameter AddDbParameter(DbCommand command, string parameterName, object value);
        DbConnection NewConnection();
    }
}
