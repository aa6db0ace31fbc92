/*
 * Read-only access to help articles, fetched one at a time by id.
 */
using Zenralix.Interfaces.Components.Custom.HelpArticles.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.HelpArticles.Models;

public interface IHelpArticleModelReadOnly {
	HelpArticle GetHelpArticleBy(int id);
}
