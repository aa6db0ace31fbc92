/*
 * Mutable struct for a file's temporary id, name, path, bytes and temporary URL. Copies of the
 * struct share the FileBytes array.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans;

public struct FileInfo
{
    public int TempId { get; set; }
    public string? Name { get; set; }
    public string? AbsolutePath { get; set; }
    public byte[]? FileBytes { get; set; }

    public string? TempUrl { get; set; }
}
