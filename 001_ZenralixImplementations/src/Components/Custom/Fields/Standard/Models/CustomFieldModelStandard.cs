/*
 * Replaces and reads the custom field definitions stored for a `coId`, and records a per-`coId`
 * hash under the "Fields" resource through the meta-info model. `SetCustomFields` first deletes
 * and reinserts the whole field list through the DAO, then takes the current `Fields` value from
 * `GetHashes` and saves it back. The separate-tables subclass also passes the fields and that hash
 * to the dyn-params DAO between those two steps.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Fields.Models;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Models;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models
{
    public class CustomFieldModelStandard : ICustomFieldModel, ICustomFieldModelReadOnly
    {
        /// <summary>
        /// Key shared by `SetCustomFields` and `GetHash`, so both read and write the same hash
        /// entry.
        /// </summary>
        protected const string DefaultResourceName = "Fields";

        private readonly ICustomFieldDao _dao;
        protected readonly IMetaInfoModel _metaInfoModel;

        public CustomFieldModelStandard(ICustomFieldDao dao, IMetaInfoModel metaInfoModel)
        {
            _dao = dao;
            _metaInfoModel = metaInfoModel;
        }

        public virtual void SetCustomFields(int coId, IList<ICustomField> fields)
        {
            AddFields(coId, fields);

            var metaHashes = _metaInfoModel.GetHashes(coId);
            // `hash` stays null when `GetHashes` returns null for this `coId`.
            var hash = metaHashes?.Fields;

            _metaInfoModel.SaveHash(coId, DefaultResourceName, hash);
        }

        public IList<ICustomField> GetCustomFields(int coId)
        {
            return _dao.GetList(coId);
        }

        public ICustomField GetCustomFieldBy(int coId, int id)
        {
            // The DAO takes the field id first and `coId` second, the reverse of this method's
            // parameters.
            return _dao.Get(id, coId);
        }

        public ICustomField GetCustomFieldBy(int coId, string alias)
        {
            return _dao.Get(alias, coId);
        }

        public CustomFieldType GetCustomFieldType(int coId, int id)
        {
            var field = GetCustomFieldBy(coId, id);
            // A field that is not found yields `Float` rather than null.
            return field?.FieldType ?? CustomFieldType.Float;
        }

        public string GetHash(int coId)
        {
            return _metaInfoModel.GetHash(coId, DefaultResourceName);
        }

        protected void AddFields(int coId, IList<ICustomField> fields)
        {
            // Removing first makes the insert a full replacement; an empty list leaves the `coId`
            // with no fields.
            _dao.Remove(coId);
            _dao.InsertAll(fields, coId);
        }
    }

    public class CustomFieldModelStandardSeparateTables : CustomFieldModelStandard
    {
        private readonly ICustomInstanceDynParamsDao _dynParamsDao;

        public CustomFieldModelStandardSeparateTables(
            ICustomFieldDao dao, 
            ICustomInstanceDynParamsDao dynParamsDao,
            IMetaInfoModel metaInfoModel) : base(dao, metaInfoModel)
        {
            _dynParamsDao = dynParamsDao;
        }

        public override void SetCustomFields(int coId, IList<ICustomField> fields)
        {
            AddFields(coId, fields);

            var metaHashes = _metaInfoModel.GetHashes(coId);
            var hash = metaHashes?.Fields;

            // Table creation runs after the new fields are stored and before the hash is saved,
            // using the same fields and hash.
            _dynParamsDao.CreateOrUpdateDynParamsTables(coId, fields, hash);
            _metaInfoModel.SaveHash(coId, DefaultResourceName, hash);
        }
    }
}
