/*
 * Stores the activity-event hash as a readable and writable string.
 */
namespace Zenralix.Interfaces.Components.ActivityEvents.Models
{
    public interface IActivityEventConfig
    {
        public string ActivityEventHash { get; set; }
    }
}
