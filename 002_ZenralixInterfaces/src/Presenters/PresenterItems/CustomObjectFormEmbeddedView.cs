/*
 * Names the embedded view a form section shows: its type, model id and view id.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class CustomObjectFormEmbeddedView
    {
        public CustomObjectFormEmbeddedViewType Type { get; set; }

        public int ModelId { get; set; }

        public int ViewId { get; set; }
    }
}
