/*
 * Holds immutable data for one entry of the more menu: heading, subheading, badge text, icon name,
 * icon background colour as a hex string, whether the icon spins, and an optional route. The
 * constructor sets every value, and all values are exposed read-only.
 */
namespace Zenralix.Interfaces.Presenters.MoreMenu.Beans
{
    /// <summary> Represents info for more menu item. </summary>
    public class MoreMenuItemInfo
    {
        public string Heading { get; }
        public string Subheading { get; }
        public string Badge { get; }
        public string IconName { get; }
        public string IconBackgroundColorHex { get; }
        public bool ShouldSpinIcon { get; }

        /// <summary>
        /// Null when the constructor call omits the route argument.
        /// </summary>
        public string Route { get; }

        public MoreMenuItemInfo(
            string heading,
            string subheading,
            string badge,
            string iconName,
            string iconBackgroundColorHex,
            bool shouldSpinIcon,
            string route = null)
        {
            Heading = heading;
            Subheading = subheading;
            Badge = badge;
            IconName = iconName;
            IconBackgroundColorHex = iconBackgroundColorHex;
            ShouldSpinIcon = shouldSpinIcon;
            Route = route;
        }
    }
}
