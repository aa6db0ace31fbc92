namespace Zenralix.Interfaces.Presenters.Settings.Beans
{
    /// <summary>
    /// Immutable result of editing one settings field, carrying both a text value and a switch
    /// state.
    /// </summary>
    public class SettingsItemResult
    {
        public SettingsItemResult(string header, string value, bool switchOn)
        {
            Header = header;
            Value = value;
            SwitchOn = switchOn;
        }

        /// <summary>
        ///     Settings item header name for the particular settings field
        /// </summary>
        public string Header { get;  }

        /// <summary>
        ///     The value of the Settings field
        /// </summary>
        public string Value { get; }

        /// <summary>
        ///     In the case of a Settins field being a switch type, should that switch be on or off
        /// </summary>
        public bool SwitchOn { get; }
    }
}
