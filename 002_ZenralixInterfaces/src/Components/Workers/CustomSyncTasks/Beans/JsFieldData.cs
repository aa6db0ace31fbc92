/*
 * Plain settable set of field data implementing IJsFieldData, with no logic of its own. Every
 * value is whatever the code building it assigns.
 */
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
namespace Zenralix.Interfaces.Components.Workers.CustomSyncTasks.Beans
{
    
    public class JsFieldData : IJsFieldData
    {
        /// <summary>
        /// value and visibleValue are typed object, so either can hold any type.
        /// </summary>
        public object value { get; set; }
        public object visibleValue { get; set; }
        public string alias { get; set; }
        public int id { get; set; }
        public int coId { get; set; }
        public int ciId { get; set; }
        public CustomFieldType type { get; set; }
        public object subType { get; set; }

        /// <summary>
        /// Each boolean state is paired with a script string. Nothing here runs the script or keeps
        /// the flag in step with it.
        /// </summary>
        public bool isVisible { get; set; }
        public string visibleScript { get; set; }
        public bool isEnabled { get; set; }
        public string enabledScript { get; set; }
        public bool isRequired { get; set; }
        public string requiredScript { get; set; }
        public IOptionItemWrapper[] options { get; set; }
        public string fieldOptions { get; set; }
        /// <summary>
        /// Stays null unless set when the field data is built.
        /// </summary>
        public string[] attachments { get; set; }
        public string name { get; set; }
        public bool isAttachmentEnabled { get; set; }
        public bool isCommentEnabled { get; set; }
        public bool isAttachmentChanged { get; set; }
        public bool multiselect { get; set; }
    }
}
