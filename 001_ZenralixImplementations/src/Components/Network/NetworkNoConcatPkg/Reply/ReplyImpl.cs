using System;
using System.Text;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Reply
{
    /// <summary>
    /// Reply of one connection. The connection fills State, Status, ErrorMessage, Data and Parser
    /// and then calls Finishing; Data is the "response" part of the server envelope as JSON text.
    /// </summary>
    public class ReplyImpl : IReply
    {
        public event EventHandler<StatusesNetOperationEventArgs> FinishedEvent;

        public event EventHandler<DoubleEventArgs> UpdateUploadEvent;

        public States.Reply State { get; set; }

        public NetOperation Status { get; set; }

        public int StatusCode { get; set; }

        public string ErrorMessage { get; set; }

        public int ResourceId { get; set; }

        public int Id { get; set; }

        public string Data { get; set; }

        public IParser Parser { get; set; }

        public T GetParsData<T>() where T : class, new()
        {
            return Parser.Pars<T>(Encoding.UTF8.GetBytes(Data ?? string.Empty));
        }

        public string GetRawData()
        {
            return Data;
        }

        public void Finishing()
        {
            FinishedEvent?.Invoke(this, new StatusesNetOperationEventArgs(Status));
        }

        public void UpdateUploadState(double percent)
        {
            UpdateUploadEvent?.Invoke(this, new DoubleEventArgs(percent));
        }
    }
}
