namespace Zenralix.Interfaces.Presenters.TXPresenters
{
    /// <summary>
    ///     A custom type that represents a row item details sub-view
    ///     <remarks>
    ///         A field of <see cref="string" /> is used in place of Android's TextView and iOS' label since those fields
    ///         can display text in a variety of fonts and colors, and there should be separation between view-logic and template
    ///         data types in case the are different at a later time
    ///     </remarks>
    /// </summary>
    public struct TxRowDetailsData
    {
        /// <summary>
        ///     The name of the file or temp file name, as defined in the table where the data comes from
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        ///     Additional information about the package, entered by the user
        /// </summary>
        public string Info { get; set; }

        /// <summary>
        ///     The size of the package in bytes
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        ///     The status message of this package, including if its priority is set to high (<see cref="Size" /> will include a ! if
        ///     that's the case)
        /// </summary>
        public string Status { get; set; }
    }
}
