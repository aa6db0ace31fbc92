/*
 * Carries one custom field's data and UI flags for the JavaScript environment interface
 * IJsFieldData, as settable properties only. The lowercase names are kept as they stand, and with
 * Newtonsoft.Json's default settings a serialized instance uses them unchanged as keys.
 */
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.Services.FilterCalculation.Standard.Beans
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class JsFieldData : IJsFieldData
    {
        /// <summary>
        /// Both value and visibleValue are untyped objects; nothing here converts them.
        /// </summary>
        public object value { get; set; }
        public object visibleValue { get; set; }
        public string alias { get; set; }
        public int id { get; set; }
        public int coId { get; set; }
        public int ciId { get; set; }
        public CustomFieldType type { get; set; }
        public object subType { get; set; }
        public bool isVisible { get; set; }
        public string visibleScript { get; set; }
        public bool isEnabled { get; set; }
        public string enabledScript { get; set; }
        public bool isRequired { get; set; }
        public string requiredScript { get; set; }
        /// <summary>
        /// The items implement IOptionItemWrapper, as OptionItemWrapper does.
        /// </summary>
        public IOptionItemWrapper[] options { get; set; }
        public string fieldOptions { get; set; }
        public string[] attachments { get; set; }
        public string name { get; set; }
        public bool isAttachmentEnabled { get; set; }
        public bool isCommentEnabled { get; set; }
        public bool isAttachmentChanged { get; set; }
        public bool multiselect { get; set; }
    }
}
