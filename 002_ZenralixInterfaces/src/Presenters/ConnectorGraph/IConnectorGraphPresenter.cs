/*
 * Connector graph presenter. SetUpPresenter receives the form item, touches come in as string ids,
 * and NeedUpdateData tells the view to refresh. Leaving goes through RequestLeavePage with a save
 * flag.
 */
using Zenralix.Interfaces.Presenters.ConnectorGraph.EventsArgs;
using Zenralix.Interfaces.Presenters.PresenterItems;
using System;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph
{
    public interface IConnectorGraphPresenter
    {
        event EventHandler<ConnectorGraphValueArgs> NeedUpdateData;

        Action<string> ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<string> ShowMessage { get; set; }
        /// <summary>
        /// Gets a prompt text and the Action to run if the user confirms.
        /// </summary>
        Action<string, Action> ConfirmRequest { get; set; }
        /// <summary>
        /// Gets a bool and a string when the page is closed.
        /// </summary>
        Action<bool, string> ClosePage { get; set; }

        void SetUpPresenter(CustomObjectFormItem item);
        void OnTouched(string id);
        void RequestLeavePage(bool needSave);

        void OnSwitchPanelItem();
    }
}
