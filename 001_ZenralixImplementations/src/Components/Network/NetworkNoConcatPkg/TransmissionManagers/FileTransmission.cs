using System;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.TransmissionManagers
{
    /// <summary>
    /// One file of FileTransmissionManager's upload queue; its values are saved by SaveState.
    /// </summary>
    [DataContract]
    public class FileTransmission : IFileTransmission
    {
        public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

        /// <summary>
        /// Id is renumbered on restore, so a saved id does not carry over.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; internal set; }

        [DataMember(Name = "file_name")]
        public string FileName { get; internal set; }

        [DataMember(Name = "info")]
        public string Info { get; internal set; }

        [DataMember(Name = "type")]
        public string Type { get; internal set; }

        [DataMember(Name = "parent_id")]
        public int ParentId { get; internal set; }

        [DataMember(Name = "size")]
        public long Size { get; internal set; }

        /// <summary>
        /// Progress and ErrorMessage have no DataMember, so SaveState does not keep them. A
        /// restored entry starts with 0 and null.
        /// </summary>
        public double Progress { get; internal set; }

        [DataMember(Name = "status")]
        public TransmissionStatuses Status { get; internal set; } = TransmissionStatuses.Waiting;

        public string ErrorMessage { get; internal set; }

        internal void RaiseResourceItemAccessStatusChangeEvent(StatusesResourceItemAccessEventArgs args)
        {
            ResourceItemAccessStatusChangeEvent?.Invoke(this, args);
        }
    }
}
