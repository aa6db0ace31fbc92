using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.Settings.Beans
{
    /// <summary>
    /// Groups setting items under one header; SectionItems is null until assigned.
    /// </summary>
    public class SettingsGroup
    {
        /// <summary>
        ///     Settings header name for the particular settings grouping in settings section
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        ///     The collection of settings field items in the settings grouping
        /// </summary>
        public IList<SettingsGroupItem> SectionItems { get; set; }
    }
}
