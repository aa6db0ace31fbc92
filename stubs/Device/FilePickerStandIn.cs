// Stand-in for MAUI FilePicker: the phone's file chooser, which hands over the file the user
// chooses; the choice is made in advance (Choose) and used by the next pick. With no file chosen
// the chooser is cancelled (null).
using Microsoft.Maui.Storage;

namespace Streamline.Device;

public sealed class FilePickerStandIn : IFilePicker
{
    private readonly Queue<string> _chosen = new();

    /// <summary>
    /// The file the next pick gives.
    /// </summary>
    public void Choose(string path)
    {
        lock (_chosen)
            _chosen.Enqueue(path);
    }

    public Task<FileResult> PickAsync(PickOptions options = null)
    {
        lock (_chosen)
            return Task.FromResult(_chosen.TryDequeue(out var path) ? new FileResult(path) : null);
    }

    public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
    {
        var file = await PickAsync(options);
        return file == null ? [] : [file];
    }
}
