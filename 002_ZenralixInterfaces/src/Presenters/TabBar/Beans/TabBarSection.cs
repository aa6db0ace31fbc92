/*
 * Groups tab bar items under a fixed heading. Items has no initializer and stays null until it is
 * assigned.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.TabBar.Beans
{
    public class TabBarSection
    {
        public TabBarSection(string heading)
        {
            Heading = heading;
        }

        public string Heading { get; private set; }

        public IList<TabBarSectionItem> Items { get; set; }
    }
}
