using System.IO.Compression;
using Microsoft.Maui.Storage;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Logger;

namespace Streamline.Infrastructure.Storage;

/// <summary>
/// Files of the app under its data folder (MAUI FileSystem.AppDataDirectory). A name is relative
/// to that folder, and sub-folders in it (files/original/…) are created on write; an absolute path
/// is used as it is.
/// </summary>
public class StorageManager : IStorageManager
{
    private const string DatabaseExtension = ".db3";
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<StorageManager>();
    private readonly string _appDataPath = FileSystem.AppDataDirectory;

    /// <summary>
    /// Bytes of the app's databases, which the database manager keeps in the documents folder.
    /// </summary>
    public long DatabaseSize
    {
        get
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Directory.Exists(documentsPath)
                ? Directory.GetFiles(documentsPath, "*" + DatabaseExtension).Sum(f => new FileInfo(f).Length)
                : 0;
        }
    }

    public string GetPathUnderAppData() => _appDataPath;

    public string GetAbsolutePath(string fileName) => Path.Combine(_appDataPath, fileName);

    /// <summary>
    /// The absolute path of the name, with its folder created.
    /// </summary>
    public string CreatePath(string fileName)
    {
        var path = GetAbsolutePath(fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        return path;
    }

    public string GetFolderPath(string folder)
    {
        var path = GetAbsolutePath(folder);
        Directory.CreateDirectory(path);
        return path;
    }

    public void CreateFile(string fileName)
    {
        File.Create(CreatePath(fileName)).Dispose();
    }

    public void DeleteFile(string fileName)
    {
        var path = GetAbsolutePath(fileName);
        if (File.Exists(path))
            File.Delete(path);
    }

    public void DeleteFolder(string path)
    {
        var folder = GetAbsolutePath(path);
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    /// <summary>
    /// The extension may be given with or without its dot; case is ignored.
    /// </summary>
    public void DeleteFilesWithExtension(string path, string fileExtension)
    {
        var folder = GetAbsolutePath(path);
        if (!Directory.Exists(folder))
            return;
        var extension = fileExtension.StartsWith('.') ? fileExtension : "." + fileExtension;
        foreach (var file in Directory.GetFiles(folder))
        {
            if (string.Equals(Path.GetExtension(file), extension, StringComparison.OrdinalIgnoreCase))
                File.Delete(file);
        }
    }

    public void WriteFile(string fileName, byte[] data)
    {
        File.WriteAllBytes(CreatePath(fileName), data);
    }

    /// <summary>
    /// Stores a copy of the file at absolutePath under the name.
    /// </summary>
    public void WriteFile(string fileName, string absolutePath)
    {
        File.Copy(absolutePath, CreatePath(fileName), true);
    }

    /// <summary>
    /// Stores a copy of the file at absolutePath under its own name.
    /// </summary>
    public void WriteFile(string absolutePath)
    {
        WriteFile(Path.GetFileName(absolutePath), absolutePath);
    }

    /// <summary>
    /// Null when there is no such file.
    /// </summary>
    public byte[] ReadFile(string fileName)
    {
        var path = GetAbsolutePath(fileName);
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    public FileStream ReadFileStream(string fileName) => File.OpenRead(GetAbsolutePath(fileName));

    /// <summary>
    /// Returns the bytes copied, or -1 when the copy failed (callers keep the source then).
    /// </summary>
    public long CopyFile(string fileName, string copyFileName)
    {
        try
        {
            var destination = CreatePath(copyFileName);
            File.Copy(GetAbsolutePath(fileName), destination, true);
            return new FileInfo(destination).Length;
        }
        catch (Exception ex)
        {
            Logger.Error($"Copy {fileName} to {copyFileName} failed: {ex.Message}", ex);
            return -1;
        }
    }

    public void MoveFile(string sourceFile, string destinationFileName)
    {
        File.Move(GetAbsolutePath(sourceFile), CreatePath(destinationFileName), true);
    }

    /// <summary>
    /// A bare new name keeps the file in its folder.
    /// </summary>
    public void RenameFile(string sourceFile, string destinationFile)
    {
        var destination = string.IsNullOrEmpty(Path.GetDirectoryName(destinationFile))
            ? Path.Combine(Path.GetDirectoryName(sourceFile) ?? string.Empty, destinationFile)
            : destinationFile;
        MoveFile(sourceFile, destination);
    }

    /// <summary>
    /// 0 when there is no such file.
    /// </summary>
    public long GetFileSize(string fileName)
    {
        var file = new FileInfo(GetAbsolutePath(fileName));
        return file.Exists ? file.Length : 0;
    }

    public void AppendToFile(string fileName, byte[] data)
    {
        using var stream = new FileStream(CreatePath(fileName), FileMode.Append, FileAccess.Write);
        stream.Write(data, 0, data.Length);
    }

    public bool IsFileExist(string fileName) => File.Exists(GetAbsolutePath(fileName));

    /// <summary>
    /// Names of the files in the folder; empty when there is no such folder.
    /// </summary>
    public IList<string> GetDirectoryFiles(string path)
    {
        var folder = GetAbsolutePath(path);
        return Directory.Exists(folder)
            ? Directory.GetFiles(folder).Select(Path.GetFileName).ToList()!
            : new List<string>();
    }

    public DateTime GetFileCreatedAt(string fileName) => File.GetCreationTimeUtc(GetAbsolutePath(fileName));

    public long GetEmptyInternalStorageSize() => new DriveInfo(_appDataPath).AvailableFreeSpace;

    /// <summary>
    /// The device has one disk, so external storage has the same free space as internal.
    /// </summary>
    public long GetEmptyExternalStorageSize() => GetEmptyInternalStorageSize();

    /// <summary>
    /// Adds the file to the zip (created if missing) under its own name, replacing an entry of
    /// that name. The file itself stays.
    /// </summary>
    public void CompressFile(string originalPath, string destinationZipPath)
    {
        var source = GetAbsolutePath(originalPath);
        var zipPath = CreatePath(destinationZipPath);
        var entryName = Path.GetFileName(source);
        using var archive = ZipFile.Open(zipPath, ZipArchiveMode.Update);
        archive.GetEntry(entryName)?.Delete();
        archive.CreateEntryFromFile(source, entryName);
    }

    public void DecompressFile(string zipPath, string destinationPath)
    {
        ZipFile.ExtractToDirectory(GetAbsolutePath(zipPath), GetFolderPath(destinationPath), true);
    }
}
