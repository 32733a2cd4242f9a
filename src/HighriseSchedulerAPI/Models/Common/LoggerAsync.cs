using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace HighriseWinSchedulerAPI.Models.Common
{
    public enum LogType
    {
        Info
    }

    /// <summary>
    /// Appends timestamped lines to Logs/yyyy-MM-dd.log under the application's folder. Callers
    /// need not await LogAsync; writes are taken one at a time.
    /// </summary>
    public sealed class LoggerAsync
    {
        private static readonly LoggerAsync instance = new LoggerAsync();
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);

        private LoggerAsync()
        {
        }

        public static LoggerAsync GetInstance => instance;

        public async Task LogAsync(LogType type, string message)
        {
            DateTime now = DateTime.Now;
            string folder = Path.Combine(AppContext.BaseDirectory, "Logs");
            string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + type + "] " + message + Environment.NewLine;
            await writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                Directory.CreateDirectory(folder);
                await File.AppendAllTextAsync(Path.Combine(folder, now.ToString("yyyy-MM-dd") + ".log"), line).ConfigureAwait(false);
            }
            finally
            {
                writeLock.Release();
            }
        }
    }
}
