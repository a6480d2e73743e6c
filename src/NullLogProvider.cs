/*
 * Discards all output: its WriteLine and both Log overrides of LogProvider have empty bodies.
 */
using System;

namespace VALMEBEX
{
    public class NullLogProvider : LogProvider
    {
        public override void WriteLine(string text)
        {
        }

        protected override void Log(LogLevel level, string message)
        {
        }

        protected override void Log(LogLevel level, string message, Exception ex)
        {
        }
    }
}
