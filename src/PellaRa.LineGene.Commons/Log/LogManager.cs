/*
 * Each logger keeps only its source name, the full name of a type, and every line goes through the
 * shared Write, which stamps it with the local time, the level and the source. The file path and
 * the debug switch are static and are read on each write, so a change to them reaches loggers
 * already handed out. Writes to the file go through one lock shared by all loggers.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PellaRa.LineGene.Commons.Log
{
    /// <summary>
    /// Hands out loggers that append to one log file (LogFilePath); while no file is set, lines go
    /// to System.Diagnostics.Trace.
    /// </summary>
    public class LogManager
    {
        private static readonly object fileLock = new object();

        public static readonly LogManager Default = new LogManager();

        /// <summary>
        /// The file that every logger appends to.
        /// </summary>
        public static string LogFilePath { get; set; }

        public static bool IsDebugEnabled { get; set; }

        public static ILogger GetCurrentClassLogger()
        {
            // Frame 1 is the caller, so the logger is named after the type whose method calls
            // this.
            return Default.GetLogger(new StackFrame(1, false).GetMethod().DeclaringType);
        }

        public ILogger GetLogger(Type type)
        {
            return new FileLogger(type == null ? "" : type.FullName);
        }

        private static void Write(string source, string level, string message)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, source, message);
            var path = LogFilePath;
            if (string.IsNullOrEmpty(path))
            {
                Trace.WriteLine(line);
                return;
            }
            lock (fileLock)
            {
                // The folder of the log file is created if it is missing, on every write, before
                // the line is appended.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                // AppendAllText opens and closes the file for each line.
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }

        private class FileLogger : ILogger
        {
            private readonly string _source;

            public FileLogger(string source)
            {
                _source = source;
            }

            public bool IsDebugEnabled
            {
                get { return LogManager.IsDebugEnabled; }
            }

            public void Debug(string format, params object[] args)
            {
                // Debug lines are dropped unless the static switch is on; the other levels always
                // write.
                if (IsDebugEnabled)
                {
                    Write(_source, "DEBUG", Format(format, args));
                }
            }

            public void Info(string format, params object[] args)
            {
                Write(_source, "INFO", Format(format, args));
            }

            public void Warn(string format, params object[] args)
            {
                Write(_source, "WARN", Format(format, args));
            }

            public void Error(string format, params object[] args)
            {
                Write(_source, "ERROR", Format(format, args));
            }

            public void Error(Exception ex)
            {
                Write(_source, "ERROR", ex.ToString());
            }

            private static string Format(string format, object[] args)
            {
                // Without arguments the text is written as it stands, so braces in it need no
                // escaping. With arguments, string.Format applies and a stray brace throws a
                // FormatException.
                return args == null || args.Length == 0 ? format : string.Format(format, args);
            }
        }
    }
}
