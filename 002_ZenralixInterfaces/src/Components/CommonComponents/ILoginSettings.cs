/*
 * Holds one read-write WasLoggedIn flag.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface ILoginSettings
    {
        bool WasLoggedIn { get; set; }
    }
}
