// Stand-in for MAUI SecureStorage (Android's keystore-backed storage): values kept in memory for
// the run.
using System.Collections.Concurrent;
using Microsoft.Maui.Storage;

namespace Streamline.Device;

public sealed class SecureStorageStandIn : ISecureStorage
{
    private readonly ConcurrentDictionary<string, string> _values = new();

    public Task<string> GetAsync(string key) => Task.FromResult(_values.TryGetValue(key, out var value) ? value : null);

    public Task SetAsync(string key, string value)
    {
        _values[key] = value;
        return Task.CompletedTask;
    }

    public bool Remove(string key) => _values.TryRemove(key, out _);

    public void RemoveAll() => _values.Clear();
}
