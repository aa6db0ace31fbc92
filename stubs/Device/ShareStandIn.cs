// Stand-in for MAUI Share: the phone's share sheet, which hands a file to another app; each request
// it is handed is kept (its title and the file's path) and announced, so that the device host shows
// the shared file the way it shows a toast.
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Streamline.Device;

public sealed class ShareStandIn : IShare
{
    private readonly List<(string Title, string File)> _shared = [];

    /// <summary>
    /// Raised with each request the sheet is handed.
    /// </summary>
    public event EventHandler<(string Title, string File)> Shared;

    /// <summary>
    /// The requests handed to the sheet, in order.
    /// </summary>
    public IReadOnlyList<(string Title, string File)> Requests
    {
        get
        {
            lock (_shared)
                return _shared.ToList();
        }
    }

    public Task RequestAsync(ShareFileRequest request)
    {
        var shared = (request.Title, request.File.FullPath);
        lock (_shared)
            _shared.Add(shared);
        Shared?.Invoke(this, shared);
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareTextRequest request) => throw new NotSupportedException("The app shares only files.");

    public Task RequestAsync(ShareMultipleFilesRequest request) => throw new NotSupportedException("The app shares only files.");
}
