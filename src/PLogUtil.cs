/*
 * Writes messages to the System.Diagnostics trace, prefixed with the local date and time to the
 * second or to the millisecond, and optionally with a level in brackets.
 */
using System;
using System.Diagnostics;

namespace WELSATROCommon
{
    /**
     * Writes dated log lines to the trace.
     */
    public static class PLogUtil
    {
        public static void PLog(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
        }

        public static void PDatedLogMs(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }

        public static void PDatedLogWithLevel(int level, string message)
        {
            // Level 5 gives a line such as "2000-01-02 03:04:05.678 [5] message".
            PDatedLogMs("[" + level + "] " + message);
        }
    }
}
