using System;
using System.IO;
using System.Threading.Tasks;

namespace HighriseWinSchedulerAPI.Models.Common
{
    public enum LogType
    {
        Info
    }

    /// <summary>
    /// Appends timestamped lines to Logs/yyyy-MM-dd.log under the application's folder. The jobs
    /// do not await LogAsync, so the line is written before it returns (nothing is lost when the
    /// process ends right after a send) and a lock keeps two writes from colliding.
    /// </summary>
    public sealed class LoggerAsync
    {
        private static readonly LoggerAsync instance = new LoggerAsync();
        private readonly object writeLock = new object();

        private LoggerAsync()
        {
        }

        public static LoggerAsync GetInstance => instance;

        public Task LogAsync(LogType type, string message)
        {
            DateTime now = DateTime.Now;
            string folder = Path.Combine(AppContext.BaseDirectory, "Logs");
            lock (writeLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, now.ToString("yyyy-MM-dd") + ".log"), now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + type + "] " + message + Environment.NewLine);
            }
            return Task.CompletedTask;
        }
    }
}
