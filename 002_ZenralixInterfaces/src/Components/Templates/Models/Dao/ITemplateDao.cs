/*
 * Template storage: insert, get by id, list all, remove by id and clear the table. Unlike
 * ISlSiteDao, Get is not declared nullable.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Templates.Models;

namespace Zenralix.Interfaces.Components.Templates.Models.Dao;

public interface ITemplateDao
{
    void Insert(Template data);
    Template Get(int id);
    IList<Template> GetList();
    void Remove(int id);
    void ClearTable();
}
