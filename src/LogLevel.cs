/*
 * Declares the log severity flags and the log output destinations.
 */
using System;

namespace UltraViewEVP.Vos
{
    [Flags]
    public enum LogMessageLevel
    {
        /// <summary>
        /// Each value is a single bit, so levels combine; for example, ERROR | WARNING is 10, and
        /// OFF means no bits set.
        /// </summary>
        OFF       = 0,
        CRITICAL  = 1,
        ERROR     = 2,
        EXCEPTION = 4,
        WARNING   = 8,
        DEBUG     = 16,
        TRACE     = 32,
        INFO      = 64
    };

    public enum LogType
    {
        FILE,
        CONSOLE,
        SYSLOG,
        TELNET
    };
}
