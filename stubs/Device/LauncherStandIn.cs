// Stand-in for MAUI Launcher: the phone opens files and links with the app made for them; each one
// opened is kept (the file's title and path, or the link), for tests to see.
using Microsoft.Maui.ApplicationModel;

namespace Streamline.Device;

public sealed class LauncherStandIn : ILauncher
{
    private readonly List<string> _opened = [];

    /// <summary>
    /// The files (their paths) and links opened, in order.
    /// </summary>
    public IReadOnlyList<string> Opened
    {
        get
        {
            lock (_opened)
                return _opened.ToList();
        }
    }

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());

    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);

    public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());

    private Task<bool> Open(string target)
    {
        lock (_opened)
            _opened.Add(target);
        return Task.FromResult(true);
    }
}
