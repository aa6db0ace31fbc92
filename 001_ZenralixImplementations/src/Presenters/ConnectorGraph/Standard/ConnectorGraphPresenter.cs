/*
 * Backs an editor for a connector graph form field. The field's JSON is parsed into a
 * ConnectorGraphValue, coordinates are calculated, and NeedUpdateData pushes the value to the view
 * after each change. Taps select an item, link a selected item to another, or ask to delete a
 * link, and RequestLeavePage hands back the serialized graph with a changed flag. SetUpPresenter
 * should run first, since it sets the value, change flag and read-only flag the other methods
 * share. SetUpPresenter and OnTouched do their work on Task.Factory tasks, so their callbacks may
 * arrive off the calling thread.
 */
namespace Zenralix.Implementations.Presenters.ConnectorGraph.Standard
{
    using Interfaces.Components.CommonComponents.IL10NProviders;
    using Interfaces.Components.Custom.Fields.Models.Beans;
    using Interfaces.Components.Logger;
    using Interfaces.Presenters.ConnectorGraph;
    using Interfaces.Presenters.ConnectorGraph.Beans;
    using Interfaces.Presenters.ConnectorGraph.EventsArgs;
    using Interfaces.Presenters.PresenterItems;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public class ConnectorGraphPresenter : IConnectorGraphPresenter
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ConnectorGraphPresenter>();

        private readonly IL10NProvider _l10NProvider;

        private ConnectorGraphValue _connectorGraphValue;
        /// <summary>
        /// Set when a link is added or removed or the graph is recalculated. It decides whether
        /// leaving without saving asks for confirmation, and it is passed to ClosePage on save.
        /// </summary>
        private bool _wereChanges;
        /// <summary>
        /// True when the form item is disabled; touches are then ignored.
        /// </summary>
        private bool _isReadOnly;

        public ConnectorGraphPresenter(IL10NProvider l10NProvider)
        {
            _l10NProvider = l10NProvider;
        }

        public event EventHandler<ConnectorGraphValueArgs> NeedUpdateData;

        public Action<string> ShowSpinner { get; set; }

        public Action HideSpinner { get; set; }

        public Action<string> ShowMessage { get; set; }

        public Action<string, Action> ConfirmRequest { get; set; }

        public Action<bool, string> ClosePage { get; set; }

        /// <summary>
        /// Resets all state for the new item. Invalid JSON is logged and reported, leaving the
        /// value null, so no update event is raised.
        /// </summary>
        public void SetUpPresenter(CustomObjectFormItem item)
        {
            Task.Factory.StartNew(() =>
            {
                ShowSpinner?.Invoke(_l10NProvider.GetStringFor("please_wait", "Please wait..."));

                _connectorGraphValue = null;
                _wereChanges = false;
                _isReadOnly = item.IsEnabled == false;

                try
                {
                    _connectorGraphValue = JsonConvert.DeserializeObject<ConnectorGraphValue>(item.FieldValue);
                }
                catch (Exception e)
                {
                    Logger.Error("Deserialize the Connector graph value throws: " + e.Message + " " + e.StackTrace, e);
                    ShowMessage?.Invoke(_l10NProvider.GetStringFor("graph_wrong_json_error", "JSON script is not valid, please contact system administrator"));
                }

                _connectorGraphValue?.CalculateCoords(GetGraphType(item), 0.5f);

                RaiseNeedUpdateData();
                HideSpinner?.Invoke();
            });
        }

        /// <summary>
        /// Resolves a tap in this order: a selected item is deselected; an item with any link asks
        /// to delete the first such link; with nothing selected, the item becomes selected;
        /// otherwise a link from the selected item to this one is added and every selection is
        /// cleared. For example, tapping A then B adds A to B, and tapping A again offers to delete
        /// that link. An item that already has a link therefore cannot start or receive a new one.
        /// </summary>
        public void OnTouched(string id)
        {
            Task.Factory.StartNew(() =>
            {
                if (_isReadOnly || string.IsNullOrEmpty(id))
                {
                    return;
                }

                ShowSpinner?.Invoke(_l10NProvider.GetStringFor("please_wait", "Please wait..."));

                var touchedItem = _connectorGraphValue.GetItemBy(id);

                if (touchedItem is null)
                {
                    HideSpinner?.Invoke();
                    return;
                }

                if (touchedItem.IsSelected)
                {
                    touchedItem.IsSelected = false;
                    RaiseNeedUpdateData();
                    HideSpinner?.Invoke();
                    return;
                }

                var link = _connectorGraphValue.Links.FirstOrDefault(x => Equals(x.From, id) || Equals(x.To, id));

                if (link != null)
                {
                    // The spinner is hidden before asking; the link is removed only if the confirm
                    // callback runs RemoveLink.
                    HideSpinner?.Invoke();
                    var message = _l10NProvider.GetStringFor("graph_link_delete_confirmation", "Connection will be deleted. Are you sure?");
                    ConfirmRequest?.Invoke(message, () => RemoveLink(link));
                    return;
                }

                var chosenItem = _connectorGraphValue.Graph.FirstOrDefault(x => x.IsSelected);

                if (chosenItem is null)
                {
                    touchedItem.IsSelected = true;
                    RaiseNeedUpdateData();
                    HideSpinner?.Invoke();
                    return;
                }

                _connectorGraphValue.AddLink(chosenItem, touchedItem);
                _wereChanges = true;

                UnselectItems();

                RaiseNeedUpdateData();
                HideSpinner?.Invoke();
            });
        }

        /// <summary>
        /// Saving serializes enums as camel-case names, with integer values allowed, and returns
        /// the JSON with the change flag. Leaving without saving asks for confirmation only when
        /// something changed, then closes with false and null.
        /// </summary>
        public void RequestLeavePage(bool needSave)
        {
            if (needSave)
            {
                ShowSpinner?.Invoke(_l10NProvider.GetStringFor("please_wait", "Please wait..."));

                var converter = new StringEnumConverter(new CamelCaseNamingStrategy(), true);
                var connectorGraphString = JsonConvert.SerializeObject(_connectorGraphValue, converter);

                HideSpinner?.Invoke();

                ClosePage?.Invoke(_wereChanges, connectorGraphString);
            }
            else
            {
                if (_wereChanges)
                {
                    var message = _l10NProvider.GetStringFor("changes_lost_before_exit_warning", "Some changes will be lost. Are you sure?");
                    ConfirmRequest?.Invoke(message, () => ClosePage?.Invoke(false, null));
                }
                else
                {
                    ClosePage?.Invoke(false, null);
                }
            }
        }

        /// <summary>
        /// Runs on the caller's thread, unlike the touch handler. A recalculation counts as a
        /// change and clears every selection.
        /// </summary>
        public void OnSwitchPanelItem()
        {
            if (_connectorGraphValue is null)
            {
                return;
            }

            ShowSpinner?.Invoke(_l10NProvider.GetStringFor("please_wait", "Please wait..."));

            _connectorGraphValue.ReCalculate();
            _wereChanges = true;

            UnselectItems();

            RaiseNeedUpdateData();
            HideSpinner?.Invoke();
        }

        /// <summary>
        /// Uses the item's FieldSubType when it is a CustomFieldConnectorGraphType, otherwise
        /// Numeric.
        /// </summary>
        private static CustomFieldConnectorGraphType GetGraphType(CustomObjectFormItem item)
        {
            return item.FieldSubType is CustomFieldConnectorGraphType graphType ? graphType : CustomFieldConnectorGraphType.Numeric;
        }

        private void RaiseNeedUpdateData()
        {
            // Skipped while no value is loaded, so subscribers never receive a null graph.
            if (_connectorGraphValue != null)
            {
                NeedUpdateData?.Invoke(this, new ConnectorGraphValueArgs(_connectorGraphValue));
            }
        }

        private void RemoveLink(LinkItem link)
        {
            _connectorGraphValue.Links.Remove(link);
            _wereChanges = true;

            UnselectItems();

            RaiseNeedUpdateData();
        }

        private void UnselectItems()
        {
            foreach (var graphItem in _connectorGraphValue.Graph)
            {
                graphItem.IsSelected = false;
            }
        }
    }
}
