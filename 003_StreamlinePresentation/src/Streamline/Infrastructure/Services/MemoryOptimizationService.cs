/*
 * Keeps the log folder under the user's Documents directory bounded. Each pass deletes loose log
 * files older than the configured retention and drops equally old entries from the zip archive in
 * that folder. It then moves every remaining log file, except the one the logger is currently
 * writing, into that archive. The folder is created synchronously, but the cleanup steps run in
 * order on a background task, so the caller does not wait for them. A file's age is judged only
 * from its name, compared with a name built for the cutoff day.
 */
using System.IO.Compression;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.MemoryOptimization;

namespace Streamline.Infrastructure.Services;

public class MemoryOptimizationService : IMemoryOptimizationService
{
    private const string LogsDirectoryName = "MetroLogs";
    private const string LogsZipFileName = "logs.zip";
    private readonly ILoggerSettings _loggerSettings;
    private readonly string AppDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MemoryOptimizationService>();

    public MemoryOptimizationService(ILoggerSettings loggerSettings)
    {
        this._loggerSettings = loggerSettings;
    }

    public void OptimizeLogsDirectory()
    {
        var logsDir = Path.Combine(AppDocumentsPath, LogsDirectoryName);
        CreateDirectoryIfNeed(logsDir);
        // The task starts and the method returns immediately. Errors from file listing, deletion
        // and archive work are caught and logged inside the individual steps rather than reaching
        // the caller.
        Task.Factory.StartNew(() =>
        {
            // Pruning loose files before compressing keeps outdated logs out of the archive.
            var allowableFileName = GetAllowableLogFileName();
            RemoveOldLogFiles(logsDir, allowableFileName);
            RemoveOldLogFilesFromArchive(logsDir, allowableFileName);
            CompressFiles(logsDir);
        });
    }

    private void CreateDirectoryIfNeed(string logsDir)
    {
        if (Path.GetDirectoryName(logsDir) != string.Empty)
        {
            Directory.CreateDirectory(logsDir);
        }
    }

    private string GetAllowableLogFileName()
    {
        var allowableDate = GetAllowableLogDate();
        // The cutoff name follows the log file pattern; with KeepLogDays 7 it names the file for
        // seven days before now. Because the date is fixed-width year-month-day, ordinal name
        // order matches date order.
        return $"Log - {allowableDate:yyyyMMdd}.log";
    }

    private DateTime GetAllowableLogDate()
    {
        var keepLogDays = this._loggerSettings.KeepLogDays;
        return DateTime.Now.AddDays(-keepLogDays);
    }

    private void RemoveOldLogFiles(string logsDir, string allowableFileName)
    {
        var logFiles = GetLogFiles(logsDir);
        foreach(var logFile in logFiles)
        {
            if (IsLogFileOutdated(allowableFileName, logFile))
            {
                DeleteLogFile(logsDir, logFile);
            }
        }
    }

    private void RemoveOldLogFilesFromArchive(string logsDir, string allowableFileName)
    {
        var path = Path.Combine(logsDir, LogsZipFileName);
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            using ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Update);

            // Matching entries are copied to a list first, so deleting entries does not change the
            // collection being enumerated.
            var logEntries = archive.Entries.Where(x => this.IsLogFile(x.Name)).ToList();
            foreach(var item in logEntries)
            {
                if (this.IsLogFile(item.Name) && this.IsLogFileOutdated(allowableFileName, item.Name))
                {
                    item.Delete();
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e.Message + " " + e.StackTrace, e);
        }
    }

    private bool IsLogFileOutdated(string allowedLogFile, string logFile)
    {
        // A name is outdated only when it sorts strictly before the cutoff name, so the cutoff
        // day's own file is kept.
        return String.Compare(logFile, allowedLogFile, StringComparison.Ordinal) < 0;
    }

    private void DeleteLogFile(string logsDir, string fileName)
    {
        try
        {
            File.Delete(Path.Combine(logsDir, fileName));
        }
        catch(Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
    }

    private void CompressFiles(string logsDir)
    {
        try
        {
            string zipPath = Path.Combine(logsDir, LogsZipFileName);
            bool logArchiveExist = File.Exists(zipPath);
            using ZipArchive archive = ZipFile.Open(zipPath, logArchiveExist ? ZipArchiveMode.Update : ZipArchiveMode.Create);
            var logFiles = GetLogFiles(logsDir);
            foreach (var logFile in logFiles)
            {
                // The logger's current file is skipped, so the active log is neither archived
                // mid-write nor deleted. Every other log file is added under its bare name and
                // then removed from disk.
                if (!string.IsNullOrEmpty(logFile) && !Equals(logFile, Path.GetFileName(LoggerFactoryWrapper.LoggerFactory.CurrentLogFileName)))
                {
                    var fileFullPath = Path.Combine(logsDir, logFile);
                    archive.CreateEntryFromFile(fileFullPath, logFile);
                    File.Delete(fileFullPath);
                }

            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
    }

    private IList<string> GetLogFiles(string logsDir)
    {
        var directoryFiles = this.GetDirectoryFiles(logsDir);
        var logFiles = directoryFiles.Where(this.IsLogFile).ToList();
        return logFiles;
    }

    private IList<string> GetDirectoryFiles(string path)
    {
        // Returns bare file names, not paths. A missing folder or a listing error gives an empty
        // list, so callers simply do nothing.
        if (!Directory.Exists(path))
            return new List<string>();
        try
        {
            var directoryFiles = Directory.GetFiles(path).ToList();
            return directoryFiles.Select(Path.GetFileName).ToList()!;
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }

        return new List<string>();
    }

    /// <summary>
    /// The extension must exactly match the logger's configured extension; the comparison is
    /// case-sensitive.
    /// </summary>
    private bool IsLogFile(string file) => Path.GetExtension(file) == LoggerFactoryWrapper.LoggerFactory.LogFileExtension;
}
