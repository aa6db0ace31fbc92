/*
 * Describes one tab bar entry: its headings, colour, icon, lock state, item type, object id and
 * badge. Every value is fixed by the constructor.
 */
namespace Zenralix.Interfaces.Presenters.TabBar.Beans
{
    public class TabBarSectionItem
    {
        /// <summary>
        /// When omitted, the subheading, heading colour and icon are empty strings, the entry is
        /// unlocked, the object id is -1 and the badge is null.
        /// </summary>
        public TabBarSectionItem(string heading, TabBarSectionItemType itemType, string subheading = "", bool isLocked = false, int coId = -1, string badge = null, string headingColor="", string subheadingIcon="")
        {
            Heading = heading;
            HeadingColor = headingColor;
            Subheading = subheading;
            ItemType = itemType;
            CoId = coId;
            Badge = badge;
            IsLocked = isLocked;
            SubheadingIcon = subheadingIcon;
        }

        public string Heading { get; }

        /// <summary>
        /// The constructor always overwrites this initializer, so an item built without a
        /// headingColor gets "" rather than "#000000".
        /// </summary>
        public string HeadingColor { get; } = "#000000";

        public string Subheading { get; }

        public bool IsLocked { get; }

        public TabBarSectionItemType ItemType { get; }

        public int CoId { get; }

        public string Badge { get; }

        public string SubheadingIcon { get; }
    }
}
