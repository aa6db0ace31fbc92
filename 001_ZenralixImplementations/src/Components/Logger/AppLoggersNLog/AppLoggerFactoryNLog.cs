/*
 * Sets up NLog for the whole process at construction, through the static LogManager, then hands
 * out IAppLogger wrappers over named NLog loggers. The configuration comes from one embedded
 * NLog.config when the assembly has it. Otherwise it is built in code: a debugger target plus a
 * daily file target, archived by size, whose lines pass through the Encrypt renderer.
 * CurrentLogFileName and CopyLogFileTo look up the target named "logfile", so they find a file
 * only if the active configuration defines a FileTarget under that name.
 */
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;
using NLog.LayoutRenderers.Wrappers;
using NLog.Targets;
using Zenralix.Implementations.Components.Logger.AppLoggersNLog.Encryptor;
using Zenralix.Interfaces.Components.Logger;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LogLevel = NLog.LogLevel;

namespace Zenralix.Implementations.Components.Logger.AppLoggersNLog
{
    public class AppLoggerFactoryNLog : IAppLoggerFactory
    {
        private const string FileTargetName = "logfile";
        private const string DirectoryName = "MetroLogs";
        private const string ConsoleTargetName = "logconsole";

        private const int Mb = 1048576;

        private const string DateFormat = "yyyy-MM-dd'T'HH:mm:sszzz";

        private readonly ILoggerSettings _loggerSettings;

        public AppLoggerFactoryNLog
        (
            ILoggerSettings loggerSettings,
            string pathUnderAppData = null,
            LogLevel minLevel = null
        )
        {
            _loggerSettings = loggerSettings;
            // Registered before either configuration is assigned, so ${Encrypt:...} in their
            // layouts resolves to EncryptLayoutRendererWrapper.
            LogManager.Setup().SetupExtensions(s =>
            {
                s.RegisterLayoutRenderer<EncryptLayoutRendererWrapper>("Encrypt");
            });
            var assembly = GetType().Assembly;
            // Null unless exactly one manifest resource name ends with NLog.config; with none or
            // several, the configuration is built in code instead.
            var embeddedResource = GetEmbeddedResourceStream(assembly, "NLog.config");
            if (embeddedResource is not null)
            {
                // XmlLoggingConfiguration is given a path, so the resource is first written to
                // NLog.config in the temp folder, replacing any earlier copy.
                string tempPath = Path.Combine(Path.GetTempPath(), "NLog.config");
                using (FileStream fileStream = File.Create(tempPath))
                {
                     embeddedResource.CopyTo(fileStream);
                }

                LogManager.Configuration = new XmlLoggingConfiguration(tempPath);
            }
            else
            {
                var logfile = new FileTarget(FileTargetName);
                
                if (pathUnderAppData is not null && !string.IsNullOrEmpty(pathUnderAppData))
                {
                    string absolutePath = Path.Combine(pathUnderAppData, DirectoryName);
                    // The doubled braces leave a literal ${date:format=yyyyMMdd} in the string, so
                    // NLog renders the date per event and starts a new file each day.
                    string logFileName = $"Log - ${{date:format=yyyyMMdd}}{LogFileExtension}";
                    logfile.FileName = Path.Combine(absolutePath ,logFileName);
                    // Encrypt wraps the whole line, so every field, exception text included, goes
                    // through LogEncryptor.
                    logfile.Layout = @"${Encrypt:${sequenceid} | ${date:format=yyyy-MM-dd HH\:mm\:ss zzz} | ${level:format=FirstCharacter} | ${threadid} | ${logger} | ${message}${onexception:inner= --> }${exception:format=toString}}";
                    // 5 × 1048576 × 20 = 104857600 bytes, so the file is archived past 100 MiB
                    // under a name stamped to the second.
                    logfile.ArchiveAboveSize = 5 * Mb * 20;
                    string logfileArchive = $"Log - ${{date:format=yyyyMMdd_HHmmss}}{LogFileExtension}";
                    logfile.ArchiveFileName = Path.Combine(absolutePath, logfileArchive);
                    // Because the file stays open, CopyLogFileToUnsafe opens it with
                    // FileShare.ReadWrite.
                    logfile.KeepFileOpen = true;
                }
                
                var logconsole = new DebuggerTarget(ConsoleTargetName);
                var loggingConfiguration = new LoggingConfiguration();
                // The debugger target takes every level; minLevel narrows only the file rule.
                loggingConfiguration.AddRule(LogLevel.Trace, LogLevel.Fatal, logconsole);
                loggingConfiguration.AddRule(minLevel ?? LogLevel.Trace, LogLevel.Fatal, logfile);
                LogManager.Configuration = loggingConfiguration;
            }
        }

        /// <summary>
        /// Получение имени файла логирования. Если файла нет, то вернет null.
        /// </summary>
        public string CurrentLogFileName
        {
            get
            {
                var logfile = LogManager.Configuration?.FindTargetByName(FileTargetName) as FileTarget;
                if (logfile?.FileName is null)
                {
                    return null;
                }
                var logEventInfo = new LogEventInfo {TimeStamp = DateTime.Now};
                var fileName = logfile.FileName.Render(logEventInfo);
                return File.Exists(fileName) ? fileName : null;
            }
        }

        public string LogFileExtension => ".log";

        public IAppLogger GetLogger<T>()
        {
            // Loggers are named by the type's short Name, so same-named types in different
            // namespaces share one NLog logger.
            var logger = LogManager.GetLogger(typeof(T).Name);
            return new AppLoggerNLog(_loggerSettings, logger);
        }

        public IAppLogger GetLogger(Type type)
        {
            var logger = LogManager.GetLogger(type.Name);
            return new AppLoggerNLog(_loggerSettings, logger);
        }
        
        /// <summary>
        /// Копирование текущего файла лога в заданное место
        /// </summary>
        public void CopyLogFileTo(string destination)
        {
            try
            {
                CopyLogFileToUnsafe(destination);
            }
            catch (Exception e)
            {
                // Failures go to the console and are not rethrown.
                Console.WriteLine(e);
            }
            finally
            {
                // If CopyLogFileToUnsafe threw after DisableLogging, its EnableLogging never ran;
                // this resumes logging in that case.
                if (!LogManager.IsLoggingEnabled())
                {
                    LogManager.ResumeLogging();
                }
            }
        }
        
        private Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            var resources = assembly.GetManifestResourceNames()
                .Where(x => x.EndsWith( resourceFileName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            return resources.Count == 1
                ? assembly.GetManifestResourceStream(resources.Single())
                : null;
        }

        private void CopyLogFileToUnsafe(string destination)
        {
            var currentFileName = CurrentLogFileName;
            if (currentFileName is null)
            {
                return;
            }

            // Suspends logging so nothing is written to the file while it is read.
            LogManager.DisableLogging();
            byte[] bytes;
            using (var stream = new FileStream(currentFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                bytes = memory.ToArray();
            }
            File.WriteAllBytes(destination, bytes);
            // The buffer is zeroed after File.WriteAllBytes creates or overwrites destination.
            Array.Clear(bytes, 0, bytes.Length);
            LogManager.EnableLogging();
        }
    }
}
