/*
 * Stores templates in a SQLite table through the injected IDbManager, converting in both
 * directions. Insert flattens a Template into a TemplateDto row whose Content is the template's
 * content written as compact JSON. Get and GetList rebuild TemplateStandard objects by parsing
 * that JSON back. Reads log their failures: Get turns any failure or a missing row into
 * KeyNotFoundException, while GetList returns whatever list it has built. Insert, ClearTable and
 * Remove call the db manager directly, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Templates.Models;
using Zenralix.Interfaces.Components.Templates.Models.Dao;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Templates.Standard.Models.Dao
{
    public class TemplateDaoSqLiteNet : ITemplateDao
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<TemplateDaoSqLiteNet>();
        private readonly IDbManager _dbManager;


        public TemplateDaoSqLiteNet(IDbManager dbManager)
        {
            this._dbManager = dbManager;
        }

        /// <summary>
        /// Добавление шаблона
        /// </summary>
        /// <param name="data"></param>
        public void Insert(Template data)
        {
            _dbManager.Insert(new TemplateDto(data));
        }

        /// <summary>
        /// Получение шаблона по ключу
        /// </summary>
        /// <param name="id">ключ выборки</param>
        /// <exception cref="KeyNotFoundException">выбрасывается случае, если сущность не найдена в бд</exception>
        public Template Get(int id)
        {
            // A null row and any exception end at the same KeyNotFoundException below, after
            // logging, so callers cannot tell a missing row from a failed read. A content parse
            // error thrown by the TemplateStandard constructor also counts as a failed read.
            try
            {
                TemplateDto dto = this._dbManager.Get<TemplateDto>(id);

                if (dto != null)
                {
                    return new TemplateStandard(dto);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
            }

            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Получиние списка шаблонов
        /// </summary>
        public IList<Template> GetList()
        {
            List<Template> templates = new List<Template>();
            try
            {
                IList<TemplateDto> dto = this._dbManager.GetList<TemplateDto>();
                // Each row is parsed by the TemplateStandard constructor. If the read or a parse
                // fails, the error is logged and the list is returned as it stands, which is empty
                // when the read itself failed.
                templates.AddRange(dto.Select(dto1 => new TemplateStandard(dto1)));
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
            }

            return templates;
        }

        /// <summary>
        /// Очистка хранилища
        /// </summary>
        public void ClearTable()
        {
            this._dbManager.ClearTable<TemplateDto>();
        }

        public void Remove(int id)
        {
            _dbManager.Remove<TemplateDto>(id);
        }
    }

    /// <summary>
    /// Модель шаблона в контексте DAO
    /// </summary>
    [Table("TemplatesTable")]
    public class TemplateDto
    {
        /// <summary>
        ///  Идентификатор шаблона
        /// </summary>
        [PrimaryKey, Unique, Indexed(Name = "Id", Unique = true)]
        public int Id { get; set; }

        /// <summary>
        /// Контрольная сумма шаблона
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// Содержимое шаблона
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Тип шаблона
        /// </summary>
        public string TemplateType { get; set; }

        public TemplateDto()
        {
        }

        /// <summary>
        /// Content holds the JSON of data.Content. TemplateStandard's dto constructor parses it
        /// back with ParserContent, which expects a JSON array. Id is the table's primary key, and
        /// SetTemplate in the model handles a failed insert by removing and re-inserting the row.
        /// </summary>
        public TemplateDto(Template data)
        {
            Id = data.Id;
            Hash = data.Hash;
            Content = JsonConvert.SerializeObject(data.Content, Formatting.None);
            TemplateType = data.Type;
        }
    }
}
