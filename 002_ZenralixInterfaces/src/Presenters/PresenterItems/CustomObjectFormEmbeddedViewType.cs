namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    /// <summary>
    /// Numbered explicitly; 0 is Unknown, the default value of the field.
    /// </summary>
    public enum CustomObjectFormEmbeddedViewType : byte
    {
        Unknown = 0,
        CurrentModel = 1,
        ReferencedModel = 2,
        AnyModel = 3,

        // Other spellings from callers of other versions, as in CustomFormTabEmbeddedViewType.
        View = CurrentModel,
        Reference = ReferencedModel,
        RelatedView = AnyModel
    }
}
