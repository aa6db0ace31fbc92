/*
 * Stores help articles one at a time and reads them back by id.
 */
using Zenralix.Interfaces.Components.Custom.HelpArticles.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.HelpArticles.Models.Dao;

public interface IHelpArticleDao {
	void Insert(HelpArticle data);
	
	HelpArticle Get(int id);
	
	void ClearTable();
}
