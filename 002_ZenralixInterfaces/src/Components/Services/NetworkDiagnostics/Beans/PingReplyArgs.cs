/*
 * Event arguments carrying a list of ping replies; the list is stored as passed, not copied, and
 * stays settable.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Zenralix.Interfaces.Components.Services.NetworkDiagnostics.Beans;

public class PingReplyArgs : System.EventArgs
{
        public IList<PingReply> Value { get; set; }

        public PingReplyArgs(IList<PingReply> value)
        {
            Value = value;
        }
}
