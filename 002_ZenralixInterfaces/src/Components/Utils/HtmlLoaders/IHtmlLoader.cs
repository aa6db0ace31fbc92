/*
 * Turns a starting HTML string into a prepared one, with a settable Host.
 */
namespace Zenralix.Interfaces.Components.Utils.HtmlLoaders
{
    public interface IHtmlLoader
    {
        string Host { get; set; }

        string PrepareHtml(string initialHtml);
    }
}
