using System;
using System.Diagnostics;

namespace UTrace
{
    /// <summary>
    /// The one tracing class of the program: writes info and error lines through System.Diagnostics.Trace.
    /// A message given without arguments is written as is (it may hold braces).
    /// </summary>
    public static class TraceOut
    {
        public static void Info(String format, params object[] args)
        {
            Write("Info", format, args);
        }

        public static void Error(String format, params object[] args)
        {
            Write("Error", format, args);
        }

        public static void Error(Exception ex)
        {
            Write("Error", ex.ToString(), null);
        }

        private static void Write(String category, String format, object[] args)
        {
            String message = (args == null || args.Length == 0) ? format : String.Format(format, args);
            Trace.WriteLine(String.Format("{0:HH:mm:ss.fff} {1}", DateTime.Now, message), category);
        }
    }
}
