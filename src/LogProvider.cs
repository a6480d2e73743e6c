/*
 * Base class for loggers. Every public Debug through Fatal call, with or without an exception or
 * format arguments, goes through a private _Log. That method drops the message if it is below
 * Level and otherwise calls the subclass's abstract Log. Static helpers build the fixed-width
 * level tag and the zero-padded timestamp used for prefixes.
 */
using System;

namespace VALMEBEX
{
    public abstract class LogProvider
    {
        public LogLevel Level { get; set; }

        /// <summary>
        /// Starts at None; which messages that lets through depends on where None falls among the
        /// LogLevel values, because IsEnabled compares them numerically.
        /// </summary>
        public LogProvider()
        {
            Level = LogLevel.None;
        }

        /// <summary>
        /// A message passes when its level's numeric value is at least Level's, so raising Level
        /// silences the lower levels.
        /// </summary>
        protected bool IsEnabled(LogLevel level)
        {
            return level >= Level;
        }

        /// <summary>
        /// Effectively read-only, since the private setters ignore their value; each getter checks
        /// again against the current Level, so later changes to Level show up here.
        /// </summary>
        public bool IsDebugEnabled { get { return IsEnabled(LogLevel.Debug); } private set { } }
        public bool IsInfoEnabled { get { return IsEnabled(LogLevel.Info); } private set { } }
        public bool IsWarnEnabled { get { return IsEnabled(LogLevel.Warn); } private set { } }
        public bool IsErrorEnabled { get { return IsEnabled(LogLevel.Error); } private set { } }
        public bool IsFatalEnabled { get { return IsEnabled(LogLevel.Fatal); } private set { } }

        /// <summary>
        /// Both _Log overloads are the single gate between the public methods and the subclass, and
        /// nothing reaches Log unless IsEnabled agrees.
        /// </summary>
        private void _Log(LogLevel level, string message)
        {
            if (IsEnabled(level))
            {
                Log(level, message);
            }
        }

        private void _Log(LogLevel level, string message, Exception ex)
        {
            if (IsEnabled(level))
            {
                Log(level, message, ex);
            }
        }

        /// <summary>
        /// Subclasses implement these; _Log calls them only after its level check passes.
        /// </summary>
        protected abstract void Log(LogLevel level, string message);
        protected abstract void Log(LogLevel level, string message, Exception ex);

        public void Debug(string message)
        {
            _Log(LogLevel.Debug, message);
        }

        public void Info(string message)
        {
            _Log(LogLevel.Info, message);
        }

        public void Warn(string message)
        {
            _Log(LogLevel.Warn, message);
        }

        public void Error(string message)
        {
            _Log(LogLevel.Error, message);
        }

        public void Fatal(string message)
        {
            _Log(LogLevel.Fatal, message);
        }

        public void Debug(string message, Exception ex)
        {
            _Log(LogLevel.Debug, message, ex);
        }

        public void Info(string message, Exception ex)
        {
            _Log(LogLevel.Info, message, ex);
        }

        public void Warn(string message, Exception ex)
        {
            _Log(LogLevel.Warn, message, ex);
        }

        public void Error(string message, Exception ex)
        {
            _Log(LogLevel.Error, message, ex);
        }

        public void Fatal(string message, Exception ex)
        {
            _Log(LogLevel.Fatal, message, ex);
        }

        /// <summary>
        /// The string is formatted before the level check in _Log, so it is built even when the
        /// message is then dropped; only string arguments are accepted.
        /// </summary>
        public void DebugFormat(string format, params string[] args)
        {
            Debug(string.Format(format, args));
        }

        public void InfoFormat(string format, params string[] args)
        {
            Info(string.Format(format, args));
        }

        public void WarnFormat(string format, params string[] args)
        {
            Warn(string.Format(format, args));
        }

        public void ErrorFormat(string format, params string[] args)
        {
            Error(string.Format(format, args));
        }

        public void FatalFormat(string format, params string[] args)
        {
            Fatal(string.Format(format, args));
        }

        public static string GetPrefix(LogLevel level, bool includeTimestamp)
        {
            var result = GetPrefixLevel(level);
            if (includeTimestamp)
            {
                // The timestamp is always taken from the current UTC time, not local time.
                result = string.Format("{0} {1}", result, GetPrefixTimestamp(DateTime.UtcNow));
            }
            return result;
        }

        /// <summary>
        /// Each tag is five characters wide so that messages line up; unknown values give "?????".
        /// </summary>
        public static string GetPrefixLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.None: return "NONE ";
                case LogLevel.Debug: return "DEBUG";
                case LogLevel.Info: return "INFO ";
                case LogLevel.Warn: return "WARN ";
                case LogLevel.Error: return "ERROR";
                case LogLevel.Fatal: return "FATAL";

                default: return "?????";
            }
        }

        public static string GetPrefixTimestamp(DateTime timestamp)
        {
            // Each part is left-padded with zeros, so month 3 becomes "03" and year 987 becomes
            // "0987"; Hour is 0..23.
            string year = timestamp.Year.ToString();
            string month = timestamp.Month.ToString();
            string day = timestamp.Day.ToString();
            string hour = timestamp.Hour.ToString();
            string minute = timestamp.Minute.ToString();
            string second = timestamp.Second.ToString();

            while (year.Length < 4) year = "0" + year;
            while (month.Length < 2) month = "0" + month;
            while (day.Length < 2) day = "0" + day;
            while (hour.Length < 2) hour = "0" + hour;
            while (minute.Length < 2) minute = "0" + minute;
            while (second.Length < 2) second = "0" + second;

            // Produces the shape yyyy/MM/dd-HH:mm:ss.
            return string.Format("{0}/{1}/{2}-{3}:{4}:{5}", year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Formats the text and passes it to the subclass's WriteLine, skipping the level check and
        /// the prefix.
        /// </summary>
        public void WriteLine(string format, params string[] args)
        {
            WriteLine(string.Format(format, args));
        }
        public abstract void WriteLine(string text);
    }
}
