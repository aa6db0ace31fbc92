/*
 * Holds a form's tabs and items, its object, instance, view and form ids, the parent record link
 * and change flags. ToJsData converts that state into the form parameters used by the JavaScript
 * environment.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals.Wrappers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public interface ICustomObjectFormPresenterData
    {
        IList<CustomObjectFormTab> FormTabs { get; set; }
        IList<CustomObjectFormItem> FormItems { get; set; }
        
        int ObjectId { get; set; }
        int InstanceId { get; set; }
        int ViewId { get; set; }
        int FormId { get; set; }
        
        /// <summary>
        /// These three ids identify the parent record and field when the form is opened from
        /// another record.
        /// </summary>
        int ParentCoId { get; set; }
        int ParentCiId { get; set; }
        int ParentFieldId { get; set; }

        StructWrapper<bool> IsAttachmentChanged { get; set; }
        bool Inserted { get; set; }

        IJsFormParams ToJsData();
    }
}
