/*
 * Logs through NLog to a colored console and to a file under the user's Library/Logs folder, both
 * at Debug and above. Messages can be prefixed with a session id and "; " so that lines from one
 * operation can be grouped.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class SoftwareUpdaterLogger : ISoftwareUpdaterLogger
    {
        /// <summary>
        /// Hands out ids from a ushort counter, counting up from "0" with each call.
        /// </summary>
        public string GetNextSessionId()
        {
            return (_sessionId++).ToString();
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void Info(string sessionId, string message)
        {
            _logger.Info(sessionId + "; " + message);
        }

        /// <summary>
        /// Without a session id, the message still gets a "; " prefix, which keeps the separator in
        /// the same place as on session-tagged lines; Info(string) is the one overload that logs
        /// the message bare.
        /// </summary>
        public void Warning(string message)
        {
            _logger.Warn("; " + message);
        }

        public void Warning(string sessionId, string message)
        {
            _logger.Warn(sessionId + "; " + message);
        }

        public void Debug(string message)
        {
            _logger.Debug("; " + message);
        }

        public void Debug(string sessionId, string message)
        {
            _logger.Debug(sessionId + "; " + message);
        }

        public void Error(string message)
        {
            _logger.Error("; " + message);
        }

        public void Error(string sessionId, string message)
        {
            _logger.Error(sessionId + "; " + message);
        }

        public void Exception(Exception ex)
        {
            _logger.Error(ex.ToString());
        }

        public void Exception(string sessionId, Exception ex)
        {
            _logger.Error(sessionId + "; " + ex.ToString());
        }

        NLog.Logger _logger;
        ushort _sessionId;

        /// <summary>
        /// The configuration must be installed before GetLogger is called; because
        /// LogManager.Configuration is global, every new instance replaces it for the whole
        /// process.
        /// </summary>
        public SoftwareUpdaterLogger()
        {
            InitLoggerConfig();
            _logger = NLog.LogManager.GetLogger("");
        }

        private void InitLoggerConfig()
        {
            LoggingConfiguration config = new LoggingConfiguration();

            // Console target
            var consoleTarget = new ColoredConsoleTarget();
            config.AddTarget("console", consoleTarget);
            consoleTarget.Layout = @"${date:format=HH\:mm\:ss} ${message}";

            // File target

            const long FIVE_GIG = 5524288000;

            // Once the log file grows past FIVE_GIG bytes, it is archived, and at most five
            // archives are kept.
            var fileTarget = new FileTarget
            {
                ArchiveAboveSize = FIVE_GIG,
                EnableFileDelete = true,
                MaxArchiveFiles = 5
            };

            config.AddTarget("file", fileTarget);

            var homeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            fileTarget.FileName = Path.Combine(homeDir, "Library/Logs/SoftwareUpdater.log");
            fileTarget.Layout = @"${date:format=yyyy-MM-dd HH\:mm\:ss\.fff}; ${level}; ${message}";

            var rule1 = new LoggingRule("*", LogLevel.Debug, consoleTarget);
            config.LoggingRules.Add(rule1);

            var rule2 = new LoggingRule("*", LogLevel.Debug, fileTarget);
            config.LoggingRules.Add(rule2);

            LogManager.Configuration = config;
        }
    } 
}
