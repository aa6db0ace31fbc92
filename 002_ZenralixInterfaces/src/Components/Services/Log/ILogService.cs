/*
 * Checks for log requests, with a default check period that can be read and set.
 */
namespace Zenralix.Interfaces.Components.Services.Log;

public interface ILogService {
    int DefaultCheckPeriod { get; set; }

    void CheckLogRequests();
}
