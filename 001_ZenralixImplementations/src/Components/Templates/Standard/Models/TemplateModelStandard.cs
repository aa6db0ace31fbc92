/*
 * Thin model over ITemplateDao. Listing and clearing pass straight through, a lookup returns a
 * cloned TemplateStandard, and SetTemplate behaves as insert-or-replace by retrying a failed
 * insert after removing the row with the same Id.
 */
using System.Collections.Generic;

using Zenralix.Implementations.Components.Templates.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Templates.Models;
using Zenralix.Interfaces.Components.Templates.Models.Dao;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Templates.Standard.Models
{
    /// <summary>
    /// Модель для работы с шаблонами
    /// Нужно для синглтона и расширения базового класса
    /// </summary>
    public class TemplateModelStandard : ITemplateModel
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<TemplateModelStandard>();
        private readonly ITemplateDao _dao;

        public TemplateModelStandard(ITemplateDao dao)
        {
            _dao = dao;
        }

        public void ClearAllTemplates()
        {
            _dao.ClearTable();
        }

        public IList<Template> GetTemplates()
        {
            return _dao.GetList();
        }

        public Template GetTemplateBy(int id)
        {
            // Get throws KeyNotFoundException for a missing id, so a null result here comes only
            // from a DAO result that is not a TemplateStandard.
            var template = _dao.Get(id) as TemplateStandard;
            return template?.Clone();
        }

        public void SetTemplate(Template template)
        {
            try
            {
                Logger.Trace($"SetTemplate with id = {template.Id}");
                _dao.Insert(template);
            }
            catch (System.Exception e)
            {
                Logger.Error($"SetTemplate with id = {template.Id} throw {e.Message} {e.StackTrace}", e);
                // Any failure of the first insert leads to removing the row with this Id and
                // inserting again. If the second insert also fails, its exception reaches the
                // caller.
                _dao.Remove(template.Id);
                _dao.Insert(template);
            }
        }
    }
}
