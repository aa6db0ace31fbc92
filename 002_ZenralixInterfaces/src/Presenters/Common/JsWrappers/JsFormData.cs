/*
 * Exposes a list of form tabs as script-visible form sections, together with the
 * attachment-changed flag supplied by the caller.
 */
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Globals.Wrappers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.Common.JsWrappers;

public class JsFormData : IJsFormData
{
    private readonly IList<CustomObjectFormTab> _formTabs;

    public JsFormData(IList<CustomObjectFormTab> formTabs, StructWrapper<bool> isAttachmentChanged)
    {
        _formTabs = formTabs;
        IsAttachmentChanged = isAttachmentChanged;
    }

    public StructWrapper<bool> IsAttachmentChanged { get; }

    /// <summary>
    /// Each read builds a new list by casting every tab. Changes to the returned list do not reach
    /// the tab list, and a tab that does not implement IJsFormSection makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public IList<IJsFormSection> Sections => _formTabs.Cast<IJsFormSection>().ToList();
}
