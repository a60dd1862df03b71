using System;
using System.Diagnostics;

namespace LANBENEX.Framework.Common.Helper
{
    /// <summary>
    /// Ghi log qua System.Diagnostics.Trace, chương trình gọi chọn nơi ghi (listener)
    /// </summary>
    public static class LoggerManager
    {
        public enum Level
        {
            DEBUG,
            Info,
            Error,
            FATAL
        }

        public static void Write(Level level, string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message));
        }

        public static void Write(Level level, Exception ex)
        {
            Write(level, ex.ToString());
        }
    }
}
