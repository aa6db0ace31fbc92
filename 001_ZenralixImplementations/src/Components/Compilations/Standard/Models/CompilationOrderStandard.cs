using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Compilations.Standard.Models.Dto;
using Zenralix.Interfaces.Components.Compilations.Models.Dao;

namespace Zenralix.Implementations.Components.Compilations.Standard.Models;

/// <summary>
/// A compilation (the form of an event's report): its parent template and the action templates
/// added to it, as the server sends it ({id, hash, parent {id, hash}, actions [{id, hash}]}).
/// </summary>
[DataContract]
public class CompilationOrderStandard : ICompilationOrder
{
    private const string KeyId = "id";
    private const string KeyHash = "hash";
    private const string KeyParent = "parent";
    private const string KeyActions = "actions";

    [DataMember(Name = KeyId)]
    private int _id;

    [DataMember(Name = KeyHash)]
    private string _hash;

    [DataMember(Name = KeyParent)]
    private TemplateData _parent;

    [DataMember(Name = KeyActions)]
    private List<CompilationAction> _compilationActions;

    public CompilationOrderStandard()
    {
    }

    public CompilationOrderStandard(CompilationDto dto)
    {
        _id = dto.Id;
        _hash = dto.Hash;
        _parent = JsonConvert.DeserializeObject<TemplateData>(dto.Parent ?? "null");
        _compilationActions = JsonConvert.DeserializeObject<List<CompilationAction>>(dto.CompilationActions ?? "null");
    }

    public int Id => _id;

    public string Hash => _hash;

    public TemplateData Parent => _parent;

    public List<CompilationAction> CompilationActions => _compilationActions ??= new List<CompilationAction>();
}
