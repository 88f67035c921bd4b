using System;
using System.IO;

namespace Core
{
    /// <summary>
    /// Appends one line per message to a file: the time, the level, the tag and the message.
    /// </summary>
    public class FileLogger : IDebugLoggerHandler
    {
        private readonly string mPath;
        private readonly object mLock = new object();

        public FileLogger(string aPath)
        {
            mPath = aPath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(aPath)));
        }

        /// <summary>
        /// The message is a format that the arguments fill.
        /// </summary>
        public void Log(string aTag, string aMessage, DebugLogger.ELogLevel aLogLevel, params object[] aArgs)
        {
            OnLog("[" + aTag + "] " + (aArgs == null || aArgs.Length == 0 ? aMessage : string.Format(aMessage, aArgs)), aLogLevel);
        }

        public void OnLog(String aMessage, DebugLogger.ELogLevel aLogLevel)
        {
            lock (mLock)
                File.AppendAllText(mPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + aLogLevel + " " + aMessage + Environment.NewLine);
        }
    }
}
