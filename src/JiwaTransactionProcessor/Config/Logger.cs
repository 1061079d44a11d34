/*
 * Hands out log4net loggers configured from the file named by AppSettings.LogConfigFileName. On
 * first use, a default rolling-file configuration is written there if the file is absent. It also
 * writes messages to the Windows event log under the product name.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using Newtonsoft.Json;

namespace JiwaTransactionProcessor.Config
{
    public static class Logger
    {
        /// <summary>
        /// Default log4net XML; the %%LOGFILENAME%% placeholder is replaced with
        /// AppSettings.LogFileName before it is written out, and the root logger sends DEBUG and
        /// above to the rolling file appender.
        /// </summary>
        private const string defaultConfiguration = @"

        <log4net>
            <!-- A1 is set to be a ConsoleAppender -->
            <appender name=""A1"" type=""log4net.Appender.ConsoleAppender"">

                <!-- A1 uses PatternLayout -->
                <layout type=""log4net.Layout.PatternLayout"">
                    <conversionPattern value=""%-4timestamp [%thread] %-5level %logger %ndc - %message%newline"" />
                </layout>
            </appender>

	        <appender name=""RollingFile"" type=""log4net.Appender.RollingFileAppender"">
                <file value=""%%LOGFILENAME%%"" />
                <appendToFile value=""true"" />
                <lockingModel type=""log4net.Appender.FileAppender+MinimalLock"" />
                <maximumFileSize value=""10000KB"" />
                <maxSizeRollBackups value=""2"" />
                <layout type=""log4net.Layout.PatternLayout"">
                    <conversionPattern value=""%date [%thread] %-5level %logger [%ndc] - %message%newline"" />
                </layout>
            </appender>

            <configSections>
          <section name=""log4net"" type=""log4net.Config.Log4NetConfigurationSectionHandler,Log4net""/>
        </configSections>


            <!-- Set root logger level to DEBUG and its only appender to A1 -->
            <root>
                <level value=""DEBUG"" />
		        <appender-ref ref=""RollingFile"" />
            </root>
        </log4net>
        ";

        /// <summary>
        /// Configuration runs once per process, on the first GetLogger call.
        /// </summary>
        private static bool _configured = false;
        public static ILog GetLogger(object o)
        {
            return GetLogger(o.GetType());
        }

        public static ILog GetLogger(Type t)
        {
            if (!_configured)
            {
                // An existing configuration file is used as it is, so edits to it persist across
                // restarts.
                if (!File.Exists(AppSettings.LogConfigFileName))
                {
                    var config = defaultConfiguration.Replace("%%LOGFILENAME%%", AppSettings.LogFileName);
                    File.WriteAllText(AppSettings.LogConfigFileName, config);
                }

                XmlConfigurator.Configure(new FileInfo(AppSettings.LogConfigFileName));

                _configured = true;
            }

            return LogManager.GetLogger(t);
        }

        /// <summary>
        /// Logs the exception's full ToString text, stack trace included, as an error entry.
        /// </summary>
        public static void AddEvent(Exception message)
        {
            AddEvent(message.ToString(), System.Diagnostics.EventLogEntryType.Error);
        }

        /// <summary>
        /// Any exception while creating or writing the entry is swallowed, so this never throws to
        /// its caller; the event log object is disposed either way.
        /// </summary>
        public static void AddEvent(string message, System.Diagnostics.EventLogEntryType type = System.Diagnostics.EventLogEntryType.Error)
        {
            System.Diagnostics.EventLog eventLogger = null;
            try
            {
                eventLogger = new System.Diagnostics.EventLog();
                eventLogger.Source = AppInfo.Product;
                eventLogger.WriteEntry(message, type);
            }
            catch (Exception)
            {
            }
            finally
            {
                eventLogger?.Dispose();
            }
        }

    }

}
