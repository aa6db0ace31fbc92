/*
 * A data-contract model with a single hash string, read from the key hash and exposed read-only.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.SlSites.Models;

[DataContract]
public class SlSiteHash
{
    private const string KeyHash = "hash";

    [DataMember(Name = KeyHash)] protected string _hash;

    public string Hash => _hash;
}
