using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Streamline.Presentation.UI.Controls.Notifications.Handlers;
using Streamline.Presentation.UI.ViewModels.Beans;
using Application = Microsoft.Maui.Controls.Application;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Streamline.Presentation.UI.Controls.Notifications.Platform
{
    /// <summary>
    /// RecyclerView adapter for notifications popup that bridges between MAUI ItemTemplate and Android RecyclerView.
    /// 
    /// This adapter is responsible for:
    /// 1. Creating Android views from MAUI ItemTemplate
    /// 2. Managing the data layer by binding NotificationDisplayItem objects to views
    /// 3. Handling click events and forwarding them to the parent popup control
    /// 4. Implementing proper memory management through view recycling
    /// </summary>
    public class NotificationsRecyclerViewAdapter : RecyclerView.Adapter
    {
        private readonly NotificationsPopupHandler _handler;

        /// <summary>
        /// Any enumerable is accepted, but the count and the lookup by position walk it each time,
        /// so a list keeps binding fast. The adapter is not notified when this is set.
        /// </summary>
        public IEnumerable<NotificationDisplayItem>? Items { get; set; }

        public NotificationsRecyclerViewAdapter(NotificationsPopupHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// A null source shows as an empty list.
        /// </summary>
        public override int ItemCount => Items?.Count() ?? 0;

        /// <summary>
        /// Creates a new view holder by inflating the MAUI ItemTemplate into an Android view.
        /// 
        /// 1. Validates template and context availability
        /// 2. Creates MAUI object from ElementTemplate using CreateContent()
        /// 3. Converts MAUI object to platform view using ToPlatform() extension
        /// 4. Sets layout parameters for proper display
        /// 5. Creates NotificationViewHolder with proper Android primitives
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The template is read from the handler's current virtual view, so creation fails if
            // the popup has been disconnected.
            if (_handler.VirtualView?.ItemTemplate == null)
                throw new System.InvalidOperationException("ItemTemplate is required");

            // The application context is used rather than the handler's own, so template views are
            // built under the app-level MAUI context.
            var mauiContext = Application.Current?.Handler?.MauiContext;
            if (mauiContext == null)
                throw new System.InvalidOperationException("MauiContext is required");

            // The cast throws if the template's root is not a View, for example a cell.
            var mauiView = (Microsoft.Maui.Controls.View)_handler.VirtualView.ItemTemplate.CreateContent();
            var androidView = mauiView.ToPlatform(mauiContext);

            // Set layout params
            androidView.LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);

            // The click callback looks up VirtualView at click time, so it does nothing after the
            // handler has been disconnected.
            return new NotificationViewHolder(androidView, mauiView, item => _handler.VirtualView?.OnItemSelected(item));
        }

        /// <summary>
        /// Binds data to an existing view holder by setting the NotificationDisplayItem as its BindingContext.
        /// This method is called by the RecyclerView system when a view needs to be bound with data,
        /// either for a new view or a recycled one.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // A null Items source binds null, and the row then shows with an empty binding
            // context.
            var item = Items?.ElementAt(position);
            if (holder is NotificationViewHolder notificationHolder)
            {
                notificationHolder.Bind(item);
            }
        }

        /// <summary>
        /// Called when a view is recycled - clear binding context to prevent memory leaks
        /// </summary>
        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            base.OnViewRecycled(holder);

            if (holder is NotificationViewHolder notificationHolder)
            {
                notificationHolder.Unbind();
            }
        }
    }
}
