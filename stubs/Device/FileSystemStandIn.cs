// Stand-in for MAUI FileSystem: the app's data and cache folders inside the device folder, and the
// files packaged with the app, which are those next to the program.
using Microsoft.Maui.Storage;

namespace Streamline.Device;

public sealed class FileSystemStandIn : IFileSystem
{
    public FileSystemStandIn(string appDataDirectory, string cacheDirectory)
    {
        AppDataDirectory = appDataDirectory;
        CacheDirectory = cacheDirectory;
        Directory.CreateDirectory(appDataDirectory);
        Directory.CreateDirectory(cacheDirectory);
    }

    public string AppDataDirectory { get; }

    public string CacheDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
