/*
 * Stores named string flags per resource in FlagsTable. Only the auto-increment PrKey is unique,
 * so two rows may share a resource and flag name.
 */
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;

[Table("FlagsTable")]
public class FlagsDto
{
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }

    public string ResourceName { get; set; }

    public string FlagName { get; set; }

    public string FlagValue { get; set; }

    public FlagsDto()
    {
    }

    public FlagsDto(string resourceName, string flagName, string flagValue) 
    {
        ResourceName = resourceName;
        FlagName = flagName;
        FlagValue = flagValue;
    }
}
