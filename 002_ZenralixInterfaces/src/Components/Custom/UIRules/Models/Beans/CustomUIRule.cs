using System;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans
{
    /// <summary>
    /// Правило
    /// </summary>
    [DataContract]
    public class CustomUIRule : CustomResource
    {
        #region Consts

        /// <summary>
        /// When rule triggered on form filling started.
        /// </summary>
        public const string OnLoadEvent = "on_load";

        /// <summary>
        /// When rule triggered on any field change.
        /// </summary>
        public const string OnChangeEvent = "on_change";

        /// <summary>
        /// When rule triggered on form submission.
        /// </summary>
        public const string OnSubmitEvent = "on_submit";

        /// <summary>
        /// The event field holds one of the OnLoadEvent, OnChangeEvent or OnSubmitEvent values; the
        /// code does not check this when deserializing.
        /// </summary>
        private const string KeyName = "name";
        private const string KeyEvent = "event";
        /// <summary>
        /// Script text is carried as received; this type does not parse or run it.
        /// </summary>
        private const string KeyScript = "script";

        #endregion

        #region Properties

        /// <summary>
        /// Наименование
        /// </summary>
        [DataMember(Name = KeyName)]
        protected string _name;

        /// <summary>
        /// Событие
        /// </summary>
        [DataMember(Name = KeyEvent)]
        protected string _event;

        /// <summary>
        /// Скрипт
        /// </summary>
        [DataMember(Name = KeyScript)]
        protected string _script;

        #region public

        /// <see cref="_script"/>
        public string Script { get => _script; set => throw new InvalidOperationException(); }

        /// <see cref="_event"/>
        public string Event { get => _event; set => throw new InvalidOperationException(); }

        /// <see cref="_name"/>
        public string Name { get => _name; set => throw new InvalidOperationException(); }

        #endregion

        #endregion
    }
}
