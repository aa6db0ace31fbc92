/*
 * Maps rows of dyn_param_structure, holding an alias, structure text and fields hash per id under
 * snake_case column names.
 */
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;

[Table("dyn_param_structure")]
public class CustomDynParamsStructureDto
{
    /// <summary>
    /// The caller supplies the id, which is the primary key and is not auto-incremented.
    /// </summary>
    [PrimaryKey, Unique]
    [Column("id")]
    public int Id { get; set; }

    [Column("alias")]
    public string Alias { get; set; }

    [Column("structure")]
    public string Structure { get; set; }

    [Column("fields_hash")]
    public string FieldsHash { get; set; }

    public CustomDynParamsStructureDto()
    {
    }

    public CustomDynParamsStructureDto(int id, string alias, string structure, string fieldsHash)
    {
        Id = id;
        Alias = alias;
        Structure = structure;
        FieldsHash = fieldsHash;
    }
}
