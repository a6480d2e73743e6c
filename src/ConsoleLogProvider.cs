/*
 * Writes log lines to the console, each prefixed with its level and a UTC timestamp from
 * LogProvider.GetPrefix and coloured by level unless Colorize is off. The base class drops
 * messages below the threshold before these Log overrides run, and the parameterless constructor
 * sets that threshold to Warn.
 */
using System;

namespace VALMEBEX
{
    public class ConsoleLogProvider : LogProvider
    {
        public ConsoleLogProvider()
            : this(LogLevel.Warn)
        {
        }

        /// <summary>
        /// Keeps the set-colours, write, reset sequence together for threads that share this
        /// provider, so one line's colours don't spill onto another thread's line.
        /// </summary>
        private object ConsoleLock = new object();

        private bool _Colorize = true;
        public bool Colorize
        {
            get
            {
                return _Colorize;
            }
            set
            {
                _Colorize = value;
            }
        }
        public ConsoleLogProvider(LogLevel level) : base()
        {
            Level = level;
        }

        public override void WriteLine(string text)
        {
            Console.WriteLine(text);
        }

        protected override void Log(LogLevel level, string message, Exception ex)
        {
            // Puts the exception's ToString text on a new line, then routes through the
            // two-argument Log so exception messages get the same prefix and colours.
            Log(level, string.Format("{0}\n{1}", message, ex));
        }

        protected override void Log(LogLevel level, string message)
        {
            var text = string.Format("{0} {1}", GetPrefix(level, true), message);

            if (Colorize)
            {
                lock (ConsoleLock)
                {
                    Console.BackgroundColor = GetBackgroundColor(level);
                    Console.ForegroundColor = GetForegroundColor(level);
                    WriteLine(text);
                    // Restores the console's default colours so later output isn't left coloured.
                    Console.ResetColor();
                }
            }
            else
            {
                WriteLine(text);
            }
        }

        private ConsoleColor GetBackgroundColor(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug: return ConsoleColor.Black;
                case LogLevel.Info:  return ConsoleColor.Black;
                case LogLevel.Warn:  return ConsoleColor.Black;
                case LogLevel.Error: return ConsoleColor.Black;
                // Fatal is the only level with a non-black background, giving white text on red.
                case LogLevel.Fatal: return ConsoleColor.Red;

                default: return ConsoleColor.Black;
            }
        }

        private ConsoleColor GetForegroundColor(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug: return ConsoleColor.Green;
                case LogLevel.Info:  return ConsoleColor.White;
                case LogLevel.Warn:  return ConsoleColor.Yellow;
                case LogLevel.Error: return ConsoleColor.Red;
                case LogLevel.Fatal: return ConsoleColor.White;

                // Levels not listed fall back to white on black.
                default: return ConsoleColor.White;
            }
        }
    }
}
