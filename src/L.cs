/*
 * Routes the program's log calls to a Serilog logger. Until Initialize runs, _logger is Serilog's
 * silent Logger.None, so earlier calls write nothing. Initialize creates the log folder and swaps
 * in a file sink. Each public level method gets its caller's member, file and line from compiler
 * attributes and hands them, with a tag, to Write, which emits one structured event.
 */
using Serilog;
using Serilog.Events;
using System.IO;
using System.Runtime.CompilerServices;

namespace SydeLix.MultiFamily
{
    /// <summary>
    /// The program's logger: Serilog, writing a daily file under Global.DATA_PATH_PREFIX\log.
    /// </summary>
    public static class L
    {
        /// <summary>
        /// Tag that Write puts in square brackets at the start of each message.
        /// </summary>
        public enum T { APP, API, LS, SQL }

        /// <summary>
        /// Starts as a logger that discards events, so logging before Initialize neither fails nor
        /// writes a file.
        /// </summary>
        static ILogger _logger = Serilog.Core.Logger.None;

        public static string LogFolder => Path.Combine(Global.DATA_PATH_PREFIX, "log");

        public static void Initialize()
        {
            // The folder must exist before the file sink opens it; CreateDirectory does nothing
            // when the folder is already there.
            Directory.CreateDirectory(LogFolder);
            // Serilog inserts the day into the name before the extension of log-.txt and keeps the
            // newest 30 such files. shared: true lets more than one process append to the same
            // file.
            _logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(Path.Combine(LogFolder, "log-.txt"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 30, shared: true,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}")
                .CreateLogger();
        }

        /// <summary>
        /// Only the file name part of the caller's path is logged, so an event reads like "[APP]
        /// Foo.cs:42 Load text".
        /// </summary>
        static void Write(LogEventLevel level, T tag, string msg, string member, string file, int line)
            => _logger.Write(level, "[{Tag}] {File}:{Line} {Member} {Msg}", tag, Path.GetFileName(file), line, member, msg);

        /// <summary>
        /// The compiler fills member, file and line from the call site, so callers pass only the
        /// tag and the message.
        /// </summary>
        public static void Trace(T tag, string msg, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write(LogEventLevel.Verbose, tag, msg, member, file, line);
        public static void Debug(T tag, string msg, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write(LogEventLevel.Debug, tag, msg, member, file, line);
        public static void Info(T tag, string msg, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write(LogEventLevel.Information, tag, msg, member, file, line);
        public static void Warn(T tag, string msg, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write(LogEventLevel.Warning, tag, msg, member, file, line);
        public static void Error(T tag, string msg, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => Write(LogEventLevel.Error, tag, msg, member, file, line);
    }
}
