/*
 * Builds NLog's configuration in code and installs it globally in place of any earlier one. Debug
 * and above go to the console, and Info and above go to logs/BriveRa.log under the local
 * application data folder, both in the same line format.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace BriveRa.Common.NLogSetup
{
    /// <summary>
    /// Logging set up in code: the console, and a file in the local application data folder.
    /// </summary>
    public static class NlogSetup
    {
        public static void SetupConfiguration()
        {
            // ${exception:format=tostring} appends the full exception, including its stack trace,
            // and is empty when nothing was logged with the message.
            var layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}";
            var config = new LoggingConfiguration();
            var console = new ConsoleTarget("console") { Layout = layout };
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "logs", "BriveRa.log"),
                Layout = layout
            };
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, console);
            config.AddRule(LogLevel.Info, LogLevel.Fatal, file);
            // Assigning Configuration activates the targets and reconfigures loggers that were
            // already created.
            LogManager.Configuration = config;
        }
    }
}
