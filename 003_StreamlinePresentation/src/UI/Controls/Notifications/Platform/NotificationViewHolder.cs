/*
 * Pairs one Android row view with the MAUI view it was rendered from, and tracks the notification
 * item the row currently shows. Bind sets that item as the MAUI view's binding context, Unbind
 * clears both, and a tap on the row reports the current item.
 */
using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.Controls;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Controls.Notifications.Platform
{
    /// <summary>
    /// Custom ViewHolder for efficient RecyclerView recycling
    /// </summary>
    public class NotificationViewHolder : RecyclerView.ViewHolder
    {
        private readonly Microsoft.Maui.Controls.View _mauiView;
        private NotificationDisplayItem? _currentItem;

        public NotificationViewHolder(Android.Views.View itemView, Microsoft.Maui.Controls.View mauiView, Action<NotificationDisplayItem> onClick) :
            base(itemView)
        {
            _mauiView = mauiView;

            // Add click handling
            itemView.Click += (s, e) =>
            {
                // Taps that arrive before the first Bind or after Unbind are ignored, because no
                // item is set.
                if (_currentItem != null)
                {
                    onClick?.Invoke(_currentItem);
                }
            };
        }

        public void Bind(NotificationDisplayItem? item)
        {
            _currentItem = item;
            _mauiView.BindingContext = _currentItem;
        }

        public void Unbind()
        {
            _currentItem = null;
            _mauiView.BindingContext = null;
        }
    }
}
