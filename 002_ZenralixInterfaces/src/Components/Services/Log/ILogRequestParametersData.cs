/*
 * Log request data whose DataMember attributes give wire names for the id, the status and the file
 * list, which may be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Services.Log;

public interface ILogRequestParametersData {
    [DataMember(Name = "log_request_id")]
    int Id { get; set; }

    [DataMember(Name = "status")]
    string Status { get; set; }

    [DataMember(Name = "log_files")]
    List<string>? Files { get; set; }
}
