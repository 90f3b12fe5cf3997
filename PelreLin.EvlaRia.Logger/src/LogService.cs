/*
 * Routes application log calls through log4net, prefixing each message with a caller-supplied
 * member name as "member - message". Every public call picks a configuration name, either given or
 * taken from the entry assembly's name. It then reconfigures the entry assembly's log4net
 * repository from the matching .config file in the base directory, and logs through a logger of
 * that same name. The last applied name is kept in shared static state, so the file is only
 * reapplied when the name differs from the previous call. A separate default logger is resolved
 * once and cached.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Util;

namespace PelreLin.EvlaRia.Logger
{
    /// <summary>
    /// Wrapper of log4net
    /// </summary>
    public static class LogService
    {
        /// <summary>
        /// Logger field of log4net
        /// </summary>
        private static ILog _logger;

        /// <summary>
        /// Path of config(*.config) files
        /// </summary>
        private static readonly string ConfigFilePath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Current config file name
        /// </summary>
        private static string CurrentConfigFileName = string.Empty;

        /// <summary>
        /// Log file name property in log4net config(*.config) file
        /// </summary>
        private const string LOG_FILE_NAME_PARA = "LogFileName";

        /// <summary>
        /// Default config name
        /// </summary>
        private const string DefaultConfigName = "InstallLog";

        /// <summary>
        /// Config file extension
        /// </summary>
        private const string ConfigFileExtension = ".config";

        /// <summary>
        /// Gets the default logger. Note: Config file name is DefaultConfigName
        /// </summary>
        /// <value>
        /// The default logger.
        /// </value>
        private static ILog DefaultLogger
        {
            get
            {
                // Once cached, the default logger is returned without calling GetLogger, so later
                // reads never switch the configuration back to the default name.
                if (_logger != null)
                {
                    return _logger;
                }

                // Reconfigures from InstallLog.config and makes "InstallLog" the current
                // configuration name.
                var logger = GetLogger(DefaultConfigName);
                // A null result is not cached, so the next read tries again.
                if (logger == null)
                {
                    return null;
                }

                _logger = logger;

                return _logger;
            }
        }

        /// <summary>
        /// Gets the logger by configuration file name.
        /// </summary>
        /// <returns>The logger</returns>
        private static ILog GetLogger(string configName)
        {
            // Null or empty names fall back to "InstallLog", which names both the config file and
            // the logger.
            if (string.IsNullOrEmpty(configName))
            {
                configName = DefaultConfigName;
            }

            // Configuration is applied before the lookup, so the returned logger writes through
            // the setup just loaded for this name.
            ReloadConfiguration(configName);

            // The logger's name equals the config name, e.g. "Setup". Exists returns an existing
            // logger or null, and LogManager.GetLogger creates it otherwise.
            ILog logger = LogManager.Exists(configName);
            if (logger != null)
            {
                return logger;
            }

            return LogManager.GetLogger(configName);
        }

        /// <summary>
        /// Gets the logger by configuration file name. And out the parameters. Set log file name in all configuration.
        /// </summary>
        /// <param name="args">The args including params;default parameters config name</param> 
        /// <param name="parameters">out the parameters after passed logger</param>
        /// <returns>The logger</returns>
        private static ILog GetLogger(object[] args, out object[] parameters)
        {
            // A leading ILog is split off. For example, {logger, "a", 5} returns logger and sets
            // parameters to {"a", 5}.
            if (args.Length != 0)
            {
                if (args[0] is ILog)
                {
                    parameters = new object[args.Length - 1];
                    Array.Copy(args, 1, parameters, 0, args.Length - 1);
                    return args[0] as ILog;
                }

                // Without a leading logger, the whole args array is passed through unchanged and
                // the default logger is used.
                parameters = args;
                return DefaultLogger;
            }

            // Empty input yields a new empty parameters array and the default logger.
            parameters = new object[0];

            return DefaultLogger;
        }

        /// <summary>
        /// Reload the appropriate configuration file for the log according to the configuration file name.
        /// </summary>
        /// <param name="configName">Name of the configuration(*.config).</param>
        private static void ReloadConfiguration(string configName)
        {
            // The comparison is ordinal and case-sensitive, so "Setup" and "setup" each trigger a
            // reload. Alternating names A, B, A reconfigure on every call.
            if (!CurrentConfigFileName.Equals(configName, StringComparison.Ordinal))
            {
                // This is set before configuring, so any setting in the config file that reads the
                // LogFileName global property sees this name.
                GlobalContext.Properties[LOG_FILE_NAME_PARA] = configName;

                // The entry assembly's repository is reconfigured for every config name, so all
                // names share it.
                ILoggerRepository rep = LogManager.GetRepository(Assembly.GetEntryAssembly());

                // For example, the base directory plus "Setup.config".
                var configPath = Path.Combine(ConfigFilePath, configName + ConfigFileExtension);

                // A missing file falls back to InstallLog.config in the same directory. The
                // property and CurrentConfigFileName still take the requested name.
                if (!File.Exists(configPath))
                {
                    configPath = Path.Combine(ConfigFilePath, "InstallLog.config");
                }

                // Applies the file and reapplies it whenever it changes on disk.
                XmlConfigurator.ConfigureAndWatch(rep, new FileInfo(configPath));

                // The name is recorded only after configuring, so if the steps above throw, the
                // previous name stays and the next call tries again.
                CurrentConfigFileName = configName;
            }
        }

        private static string AppendMemberName(string memberName, object message)
        {
            // For example, ("Install", "done") gives "Install - done". A null member name formats
            // as empty, giving " - done".
            return string.Format("{0} - {1}", memberName, message);
        }

        public static void Debug(string memberName, object message)
        {
            // With no config name given, the entry assembly's simple name selects both the config
            // file and the logger. An entry assembly named Setup uses Setup.config, or
            // InstallLog.config if that file is absent.
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Debug(AppendMemberName(memberName, message));
        }

        public static void Debug(string memberName, object message, string configName)
        {
            // A null or empty configName means "InstallLog".
            GetLogger(configName)?.Debug(AppendMemberName(memberName, message));
        }

        public static void Debug(string memberName, object message, Exception exception)
        {
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Debug(AppendMemberName(memberName, message), exception);
        }

        public static void Debug(string memberName, object message, Exception exception, string configName)
        {
            GetLogger(configName)?.Debug(AppendMemberName(memberName, message), exception);
        }

        public static void DebugFormat(string memberName, string format, params object[] args)
        {
            // The member name becomes part of the format string, and args are formatted with the
            // invariant culture. ("Run", "{0} files", 3) logs "Run - 3 files".
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.DebugFormat(CultureInfo.InvariantCulture, AppendMemberName(memberName, format), args);
        }

        public static void Info(string memberName, object message)
        {
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Info(AppendMemberName(memberName, message));
        }

        public static void Info(string memberName, object message, string configName)
        {
            GetLogger(configName)?.Info(AppendMemberName(memberName, message));
        }

        public static void Info(string memberName, object message, Exception exception)
        {
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Info(AppendMemberName(memberName, message), exception);
        }

        public static void Info(string memberName, object message, Exception exception, string configName)
        {
            GetLogger(configName)?.Info(AppendMemberName(memberName, message), exception);
        }

        public static void InfoFormat(string memberName, string format, params object[] args)
        {
            // Same path as DebugFormat, at Info level.
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.InfoFormat(CultureInfo.InvariantCulture, AppendMemberName(memberName, format), args);
        }

        public static void Warn(string memberName, object message)
        {
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Warn(AppendMemberName(memberName, message));
        }

        public static void Warn(string memberName, object message, string configName)
        {
            GetLogger(configName)?.Warn(AppendMemberName(memberName, message));
        }

        public static void Warn(string memberName, object message, Exception exception)
        {
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Warn(AppendMemberName(memberName, message), exception);
        }

        public static void Warn(string memberName, object message, Exception exception, string configName)
        {
            GetLogger(configName)?.Warn(AppendMemberName(memberName, message), exception);
        }

        public static void WarnFormat(string memberName, string format, params object[] args)
        {
            // Same path as DebugFormat, at Warn level.
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.WarnFormat(CultureInfo.InvariantCulture, AppendMemberName(memberName, format), args);
        }

        public static void Error(Exception ex)
        {
            // A null exception is ignored silently.
            if (ex == null)
            {
                return;
            }

            // Only the exception's message is logged, under the name of the method that threw it.
            // The exception object itself is not passed, and a null TargetSite gives an empty
            // member name.
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Error(AppendMemberName(ex.TargetSite?.Name, ex.Message));
        }

        public static void Error(string memberName, object message)
        {
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Error(AppendMemberName(memberName, message));
        }

        public static void Error(string memberName, object message, string configName)
        {
            GetLogger(configName)?.Error(AppendMemberName(memberName, message));
        }

        public static void Error(string memberName, object message, Exception exception)
        {
            // The exception is handed to log4net alongside the prefixed message, so the configured
            // layout decides how it is written.
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Error(AppendMemberName(memberName, message), exception);
        }

        public static void Error(string memberName, object message, Exception exception, string configName)
        {
            GetLogger(configName)?.Error(AppendMemberName(memberName, message), exception);
        }

        public static void ErrorFormat(string memberName, string format, params object[] args)
        {
            // Same path as DebugFormat, at Error level.
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.ErrorFormat(CultureInfo.InvariantCulture, AppendMemberName(memberName, format), args);
        }

        public static void Fatal(string memberName, object message)
        {
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Fatal(AppendMemberName(memberName, message));
        }

        public static void Fatal(string memberName, object message, string configName)
        {
            GetLogger(configName)?.Fatal(AppendMemberName(memberName, message));
        }

        public static void Fatal(string memberName, object message, Exception exception)
        {
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.Fatal(AppendMemberName(memberName, message), exception);
        }

        public static void Fatal(string memberName, object message, Exception exception, string configName)
        {
            GetLogger(configName)?.Fatal(AppendMemberName(memberName, message), exception);
        }

        public static void FatalFormat(string memberName, string format, params object[] args)
        {
            // Same path as DebugFormat, at Fatal level.
            GetLogger(Assembly.GetEntryAssembly().GetName().Name)?.FatalFormat(CultureInfo.InvariantCulture, AppendMemberName(memberName, format), args);
        }
    }
}
