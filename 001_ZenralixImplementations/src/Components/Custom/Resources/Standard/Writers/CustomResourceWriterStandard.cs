using System.Text;
using Zenralix.Interfaces.Components.Custom.Resources.Models;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;

/// <summary>
/// Base writer: stores resources that did not come through the controller (for example from a
/// metadata archive) in the model, replacing the object's entries.
/// </summary>
public abstract class CustomResourceWriterStandard<T, Tm> : ICustomResourceWriter<T>
    where T : class
    where Tm : ICustomResourceModel<T>
{
    private readonly Tm _model;
    private readonly IParserFactory _requestParserBuilder;

    protected CustomResourceWriterStandard(Tm model, IParserFactory requestParserBuilder)
    {
        _model = model;
        _requestParserBuilder = requestParserBuilder;
    }

    public void SetCustomResources(int coId, IList<T> entries)
    {
        _model.SetEntries(coId, entries);
    }

    public void SetCustomResources(int coId, string json)
    {
        _model.SetEntries(coId, GetParseData(json));
    }

    /// <summary>
    /// The json holds the same array the server command returns.
    /// </summary>
    protected virtual IList<T> GetParseData(string json)
    {
        return _requestParserBuilder.Build().Pars<List<T>>(Encoding.UTF8.GetBytes(json)) ?? new List<T>();
    }
}
