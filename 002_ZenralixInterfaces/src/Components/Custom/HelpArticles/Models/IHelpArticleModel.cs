/*
 * Adds to the read-only help article model a setter that takes the whole article list.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.HelpArticles.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.HelpArticles.Models;

public interface IHelpArticleModel : IHelpArticleModelReadOnly {
	void SetHelpArticles(IList<HelpArticle> articles);
}
