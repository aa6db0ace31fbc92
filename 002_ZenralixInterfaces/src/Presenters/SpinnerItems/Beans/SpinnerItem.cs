/*
 * Describes one spinner entry: its name, its id, and flags for updating, opening and showing an
 * edit icon. Only the name can change after construction, and only through SetName.
 */
namespace Zenralix.Interfaces.Presenters.SpinnerItems.Beans
{
    public class SpinnerItem
    {
        public SpinnerItem(string name, int id, bool allowUpdates, bool allowOpen, bool displayEditIcon)
        {
            Name = name;
            Id = id;
            AllowUpdates = allowUpdates;
            AllowOpen = allowOpen;
            DisplayEditIcon = displayEditIcon;
        }

        public string Name { get; private set; }

        public int Id { get; }

        public bool AllowUpdates { get; }

        public bool AllowOpen { get; }

        public bool DisplayEditIcon { get; }

        public void SetName(string name)
        {
            Name = name;
        }
    }
}
