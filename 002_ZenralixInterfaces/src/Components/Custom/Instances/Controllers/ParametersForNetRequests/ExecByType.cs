using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

/// <summary>
/// Context that an action is run from; the Description text is the value sent over the network.
/// </summary>
public enum ExecByType : byte
{
    /// <summary>
    /// Records embedded inside a form.
    /// </summary>
    [Description("embedded_view")]
    EmbeddedView,
    /// <summary>
    /// Attachment list.
    /// </summary>
    [Description("attachment_view")]
    AttachmentView,
    /// <summary>
    /// View shown inside another record.
    /// </summary>
    [Description("related_view")]
    RelatedView,
    /// <summary>
    /// Main grid of the CO.
    /// </summary>
    [Description("main_view")]
    MainView,
    /// <summary>
    /// View used to pick a reference.
    /// </summary>
    [Description("reference_view")]
    ReferenceView,
    /// <summary>
    /// Dashboard widget.
    /// </summary>
    [Description("dashboard_view")]
    DashboardView,
    /// <summary>
    /// Reference view shared across COs.
    /// </summary>
    [Description("global_reference_view")]
    GlobalReferenceView,
    /// <summary>
    /// Linked-record search.
    /// </summary>
    [Description("rtl")]
    Rtl,
    /// <summary>
    /// Linked-record search in a popup.
    /// </summary>
    [Description("rtl_popup")]
    RtlPopup,
    /// <summary>
    /// Record form.
    /// </summary>
    [Description("form")]
    Form,

    // Other spellings of the contexts above used by callers from other versions. Each alias
    // repeats its target's wire name, because GetDescription looks the attribute up by the name
    // that ToString returns, which may be the alias.

    /// <summary>
    /// Records created under a parent record's field (embedded inside its form).
    /// </summary>
    [Description("embedded_view")]
    ParentAccordance = EmbeddedView,
    /// <summary>
    /// Action run from the record form.
    /// </summary>
    [Description("form")]
    Online = Form,
    /// <summary>
    /// Hot bar button on a row of the main grid.
    /// </summary>
    [Description("main_view")]
    Hotbar = MainView
}
