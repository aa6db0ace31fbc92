using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Views.Standard.Parser;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.Views.Standard.Writers;

/// <summary>
/// Writer for custom view resources that parses view descriptors from JSON.
/// </summary>
public class CustomViewWriterStandard
    : CustomResourceWriterStandard<CustomView, CustomViewModelStandard>, ICustomViewWriter
{
    /// <summary>
    /// Constructs a view writer for a specific model.
    /// </summary>
    public CustomViewWriterStandard(CustomViewModelStandard model, IParserFactory requestParserBuilder)
        : base(model, requestParserBuilder)
    {
    }

    /// <summary>
    /// Parses incoming JSON into concrete domain objects.
    /// </summary>
    protected override IList<CustomView> GetParseData(string json)
    {
        // A new parser is made per call, so the parser holds no state between calls.
        var parser = new CustomViewParserStandard();
        // A null parse result becomes an empty list, so callers always get a list; a parse error
        // is still thrown.
        return (parser.Pars<List<CustomViewStandard>>(Encoding.UTF8.GetBytes(json)) ?? new List<CustomViewStandard>())
            .Cast<CustomView>().ToList();
    }
}
