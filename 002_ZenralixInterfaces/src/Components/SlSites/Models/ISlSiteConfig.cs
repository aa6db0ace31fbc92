/*
 * Config holding a nullable site hash, with the same type as ISlSiteModel.Hash.
 */
namespace Zenralix.Interfaces.Components.SlSites.Models
{
    public interface ISlSiteConfig
    {
        string? SlSiteHash { get; set; }
    }
}
