using Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Views.Standard.Parser;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Views.Standard.Controllers;

/// <summary>
/// Views differ by type, so the reply goes through CustomViewParserStandard, which builds a
/// CustomViewStandard for each known type and skips the rest.
/// </summary>
public class CustomViewControllerStandard
    : CustomResourceControllerStandard<CustomView, CustomViewModelStandard>, ICustomViewController
{
    private const string HttpCommandCustomViews = "custom_objects/views";

    public CustomViewControllerStandard(CustomViewModelStandard model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder)
        : base(model, netManager, requestParamsData, requestParserBuilder)
    {
    }

    /// <summary>
    /// The base controller builds its requests from this command, custom_objects/views.
    /// </summary>
    public override string HttpCommandResource => HttpCommandCustomViews;

    protected override IParser GetParser()
    {
        // Each request gets its own parser instance.
        return new CustomViewParserStandard();
    }

    /// <summary>
    /// A reply without parsed data gives an empty list, never null. The parser hands back
    /// List&lt;CustomViewStandard&gt;, and each element is cast to CustomView.
    /// </summary>
    protected override IList<CustomView> GetParseData(IReply reply)
    {
        // The parser gives its views only as List<CustomViewStandard>.
        return (reply.GetParsData<List<CustomViewStandard>>() ?? new List<CustomViewStandard>())
            .Cast<CustomView>().ToList();
    }
}
