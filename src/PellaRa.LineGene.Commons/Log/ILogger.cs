/*
 * The logging calls of one source, at four levels. Messages are format strings with their
 * arguments, and IsDebugEnabled lets callers skip building debug text.
 */
using System;

namespace PellaRa.LineGene.Commons.Log
{
    /// <summary>
    /// Writes log lines of one source.
    /// </summary>
    public interface ILogger
    {
        bool IsDebugEnabled { get; }

        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        void Error(string format, params object[] args);

        void Error(Exception ex);
    }
}
