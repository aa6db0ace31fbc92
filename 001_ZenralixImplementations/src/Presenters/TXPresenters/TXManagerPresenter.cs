using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Presenters.TXPresenters;

namespace Zenralix.Implementations.Presenters.TXPresenters;

/// <summary>
/// The TX manager: one row per file in the transmission queue (sent, sending, waiting or failed)
/// headed by its file name, with its progress from 0 to 1, rebuilt whenever a queued file changes
/// state.
/// </summary>
public class TXManagerPresenter : ITXManagerPresenter
{
    private readonly IFileTransmissionManager _fileTransmissionManager;
    private readonly object _locker = new();
    private IList<IFileTransmission> _transmissions = new List<IFileTransmission>();
    private IList<TXManagerViewControllerItem> _downloadViewData = new List<TXManagerViewControllerItem>();

    public TXManagerPresenter(IFileTransmissionManager fileTransmissionManager)
    {
        _fileTransmissionManager = fileTransmissionManager;
        _fileTransmissionManager.ResourceItemAccessStatusChangeEvent += OnResourceItemAccessStatusChangeEvent;
    }

    public event EventHandler PrepareDownloadViewDataCompleteEvent;

    public IList<TXManagerViewControllerItem> DownloadViewData
    {
        get
        {
            lock (_locker)
            {
                return _downloadViewData;
            }
        }
    }

    public void PrepareDownloadViewData()
    {
        var transmissions = _fileTransmissionManager.FileTransmissions.ToList();
        var rows = transmissions.Select(x => new TXManagerViewControllerItem(Path.GetFileName(x.FileName), x.Id)
        {
            Progress = (float)(x.Progress / 100.0),
            IsError = x.Status is TransmissionStatuses.Fail or TransmissionStatuses.NetError or TransmissionStatuses.FileNotFound,
            IsComplete = x.Status is TransmissionStatuses.Ok or TransmissionStatuses.NotModified
        }).ToList();
        lock (_locker)
        {
            _transmissions = transmissions;
            _downloadViewData = rows;
        }

        PrepareDownloadViewDataCompleteEvent?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Details of the row at the index of the last prepared data; the status carries the error
    /// message of a failed upload.
    /// </summary>
    public TxRowDetailsData GetTXRowDetailsData(int index)
    {
        IFileTransmission transmission;
        lock (_locker)
        {
            transmission = _transmissions[index];
        }

        var status = transmission.Status.GetDescription();
        return new TxRowDetailsData
        {
            FileName = transmission.FileName,
            Info = transmission.Info,
            Size = $"{transmission.Size} B",
            Status = string.IsNullOrEmpty(transmission.ErrorMessage) ? status : $"{status}: {transmission.ErrorMessage}"
        };
    }

    private void OnResourceItemAccessStatusChangeEvent(object sender, StatusesResourceItemAccessEventArgs args)
    {
        PrepareDownloadViewData();
    }
}
