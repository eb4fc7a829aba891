/*
 * Sends library messages to the trace error channel or a local log file, turns an exception into
 * text with its type, message and stack trace, and keeps the library's error texts.
 */
using System;
using System.Diagnostics;

namespace TeltaZo
{
    /// <summary>The library's log sinks.</summary>
    public static class Debug
    {
        /// <summary>File that File(text) appends to.</summary>
        public static string LogFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TeltaZo.log");

        public static void Error(string text) { Trace.TraceError(text); }

        public static string Format(Exception exception) { return exception.GetType().FullName + ": " + exception.Message + Environment.NewLine + exception.StackTrace; }

        /// <summary>
        /// Each call appends one line, starting with the local time in sortable form. The path is
        /// read from LogFile on every call, so setting LogFile moves all later writes.
        /// </summary>
        public static void File(string text) { System.IO.File.AppendAllText(LogFile, DateTime.Now.ToString("s") + " " + text + Environment.NewLine); }
    }

    /// <summary>Error texts of the library.</summary>
    internal static class Messages
    {
        public const string NegativeExponent = "PowInt: the exponent must not be negative";
    }
}
