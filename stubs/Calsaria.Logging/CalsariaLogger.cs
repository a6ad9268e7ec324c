// Stand-in for Calsaria.Logging, the maker's logging library, which can't be had here: it sets
// Serilog up to write the program's log file, handing on to Serilog.Sinks.File.
using System.Reflection;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Calsaria.Logging
{
    public static class CalsariaLogger
    {
        static readonly LoggingLevelSwitch _level = new LoggingLevelSwitch(LogEventLevel.Information);

        public static LogEventLevel LogLevel
        {
            get => _level.MinimumLevel;
            set => _level.MinimumLevel = value;
        }

        /// <summary>
        /// Logs to Calsaria/&lt;assembly name&gt;/log/&lt;assembly name&gt;.log in the user's local
        /// application data, one file a day, each at most maxFileSizeKb.
        /// </summary>
        public static void InitLogDefault(Assembly assembly, int maxFileSizeKb)
        {
            var name = assembly.GetName().Name;
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calsaria", name, "log", name + ".log");
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(_level)
                .WriteTo.File(file, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: maxFileSizeKb * 1024L, rollOnFileSizeLimit: true)
                .CreateLogger();
        }
    }
}
