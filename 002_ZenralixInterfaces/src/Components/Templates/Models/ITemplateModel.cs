/*
 * Template model: list all, look up by id, set a single template and clear all templates.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Templates.Models;

public interface ITemplateModel
{
    IList<Template> GetTemplates();
    Template GetTemplateBy(int id);

    void SetTemplate(Template template);
    void ClearAllTemplates();
}
