/*
 * Syncs and serves help articles. SyncHelpArticles returns nothing, while SyncHelpArticlesSync
 * reports a ResourceOperationResult, and articles are fetched by id.
 */
using Zenralix.Interfaces.Components.Custom.HelpArticles.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.HelpArticles.Controllers;

public interface IHelpArticleController {
	void SyncHelpArticles();
	
	ResourceOperationResult SyncHelpArticlesSync();

	HelpArticle GetHelpArticleBy(int id);
}
