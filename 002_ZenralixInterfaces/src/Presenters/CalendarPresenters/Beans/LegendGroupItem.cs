/*
 * Immutable legend entry pairing a name with a color string.
 */
namespace Zenralix.Interfaces.Presenters.CalendarPresenters.Beans
{
    public class LegendGroupItem
    {
        public LegendGroupItem(string name, string color)
        {
            Name = name;
            Color = color;
        }
        
        public string Name { get; }
        
        public string Color { get; }
    }
}
