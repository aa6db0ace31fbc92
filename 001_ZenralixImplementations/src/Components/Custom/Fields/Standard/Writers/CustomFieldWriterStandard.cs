/*
 * Turns a JSON text of custom field definitions into `CustomFieldStandard` beans and passes them
 * to the field model as the new full set for a `coId`.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Parser;
using Zenralix.Interfaces.Components.Custom.Fields.Models;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Writers;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Writers
{
    public class CustomFieldWriterStandard : ICustomFieldWriter
    {
        private readonly ICustomFieldModel _model;

        public CustomFieldWriterStandard(ICustomFieldModel model)
        {
            _model = model;
        }

        public void SetCustomFields(int coId, string json)
        {
            // A null or empty JSON string clears every field for the `coId` by passing an empty
            // list.
            if (string.IsNullOrEmpty(json))
            {
                _model.SetCustomFields(coId, new List<ICustomField>());
                return;
            }

            var buffer = Encoding.UTF8.GetBytes(json);
            var parser = new ParserCustomField();
            // A null parse result is also treated as an empty list, so it clears the fields as
            // well.
            var fields = parser.Pars<List<CustomFieldStandard>>(buffer) ?? new List<CustomFieldStandard>();

            // The model expects `IList<ICustomField>`, so the concrete beans are cast into a new
            // interface-typed list.
            _model.SetCustomFields(coId, fields.Cast<ICustomField>().ToList());
        }
    }
}
