/*
 * Describes one settings entry for display: its header, its untyped value, whether it can be
 * edited, its field and keyboard types, and any options.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.Settings.Beans
{
    public class SettingsGroupItem
    {
        public string Header { get; set; }

        public object Value { get; set; }

        public bool CanEdit { get; set; }

        public bool HasDependencies { get; set; }

        public FieldTypes FieldType { get; set; }

        public KeyboardTypes KeyboardType { get; set; }

        public IList<string> Options { get; set; }
    }
}
