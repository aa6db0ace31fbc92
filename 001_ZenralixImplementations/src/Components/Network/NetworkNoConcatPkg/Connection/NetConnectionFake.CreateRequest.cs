/*
 * Overrides request creation to wait 50 ms, report an upload state of 25 on _reply, and return no
 * WebRequest.
 */
using System.Net;
using System.Threading;
using Zenralix.Interfaces.Components.Logger;
using NLog;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection;

public partial class NetConnectionFake : NetConnection
{
    private static int _numOfCalls = 0;
    
    private static readonly int _createdInstanceId = 9;

    protected override WebRequest CreateRequest()
    {
        Thread.Sleep(50);
        _reply.UpdateUploadState(25);
        return null;
    }
}
