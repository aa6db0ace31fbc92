/*
 * Holds an immutable snapshot of the current user for the more menu: display name, initials and
 * online flag, all fixed by the constructor.
 */
namespace Zenralix.Interfaces.Presenters.MoreMenu.Beans
{
    /// <summary> Represents info for current user. </summary>
    public class MoreMenuUserInfo
    {
        public string DisplayName { get; }
        public string Initials { get; }
        public bool IsOnline { get; }

        public MoreMenuUserInfo(
            string displayName,
            string initials,
            bool isOnline)
        {
            DisplayName = displayName;
            Initials = initials;
            IsOnline = isOnline;
        }
    }
}
