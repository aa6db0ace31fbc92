/*
 * Collects the settings for an INetConnection: method, content type, body, binary body or file
 * stream, address, parser, priority, headers and status texts. Build then creates the connection,
 * and its nullable return type allows null.
 */
using System.Net;
using System.Collections.Generic;
using System.IO;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Interfaces.Components.Network.Connection;

public interface INetConnectionBuilder
{
    /// <summary>
    /// The only member here that can be read back. All other settings are write-only.
    /// </summary>
    NetConnectionType ConnectionType { get; set; }

    string? Method { set; }
    string? ContentType { set; }
    byte[]? Body { set; }
    byte[]? BodyBinary { set; }
    string? Address { set; }
    IParser? RequestParser { set; }
    RequestPriority Priority { set; }
    string? VersionData { set; }
    WebHeaderCollection? Headers { set; }
    Dictionary<int, string>? NetworkStatuses { set; }
    /// <summary>
    /// Same names and types as the two members of INetworkSettings.
    /// </summary>
    int PortionSize { set; }
    bool HeaderPackageInfo { set; }
    FileStream? BodyBinaryStream { set; }

    INetConnection? Build();
}
