/*
 * Config contract holding a single read-write UsersHash string.
 */
namespace Zenralix.Interfaces.Components.Users.Models
{
    public interface IUsersConfig
    {
        string UsersHash { get; set; }
    }
}
