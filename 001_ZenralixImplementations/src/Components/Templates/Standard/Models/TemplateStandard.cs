/*
 * Concrete Template whose state is built in one of three ways: empty with a new content list, from
 * a stored TemplateDto by parsing its JSON content into FlexBase objects, or field by field
 * through the setters that ParserTemplate calls. Clone makes a separate instance by serializing
 * this object to JSON and parsing it back with ParserTemplate.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using Zenralix.Implementations.Components.Templates.Standard.Models.Dao;
using Zenralix.Implementations.Components.Templates.Standard.Parsers;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Templates.Models;

namespace Zenralix.Implementations.Components.Templates.Standard.Models
{
    [DataContract]
    public class TemplateStandard : Template
    {
        public TemplateStandard()
        {
            _content = new List<FlexBase>();
        }

        public TemplateStandard(TemplateDto dto)
        {
            _id = dto.Id;
            _hash = dto.Hash;
            // dto.Content must be a JSON array. ParserContent logs and rethrows on malformed
            // input, so a bad stored row makes this constructor throw, and the DAO reports that as
            // KeyNotFoundException.
            var byteCode = Encoding.UTF8.GetBytes(dto.Content);
            ParserContent parser = new ParserContent();
            _content = parser.Pars<List<FlexBase>>(byteCode);
            _type = dto.TemplateType;
        }

        /// <summary>
        /// Обновление идентификатора шаблона
        /// </summary>
        /// <param name="id"></param>
        public void SetId(int id)
        {
            this._id = id;
        }

        /// <summary>
        /// Обновление контрольной суммы
        /// </summary>
        /// <param name="hash"></param>
        public void SetHash(string hash)
        {
            this._hash = hash;
        }

        /// <summary>
        /// Обновление типа шаблона
        /// </summary>
        /// <param name="type"></param>
        public void SetType(string type)
        {
            this._type = type;
        }

        /// <summary>
        /// Обновление контента шаблона
        /// </summary>
        /// <param name="content"></param>
        public void SetContent(List<FlexBase> content)
        {
            this._content = content;
        }

        public TemplateStandard Clone()
        {
            // The round trip works only if this serialization writes the id, hash, type and
            // objects keys that ParserTemplate reads. A missing objects key or a non-numeric id
            // makes the parse throw.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            var byteCode = Encoding.UTF8.GetBytes(json);
            ParserTemplate parser = new ParserTemplate();
            TemplateStandard template = parser.Pars<TemplateStandard>(byteCode);

            return template;
        }
    }
}
