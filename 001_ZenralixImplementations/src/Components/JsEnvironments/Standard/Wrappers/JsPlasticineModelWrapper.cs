/*
 * Gives script code access to one custom object. build and insert create records through the
 * underlying JsModelWrapper and wrap them as JsPlasticineRecordWrapper. find and findOne return a
 * JSPlasticineQuery holding the object id and a copy of the filter parameters. massInsert writes
 * many instances straight through the instance controller. Every operation uses the object id
 * taken from the model wrapper at construction, and the onlyLocally flag is passed to each record
 * and query created here. massInsert adds audit fields, maps each custom field of the object to a
 * value holder, sets instance states and then refreshes instance views for the new ids in one
 * batch.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsPlasticineModelWrapper
    {
        private readonly JsModelWrapper _modelWrapper;
        private readonly JsPlasticineUserWrapper _currentUser;
        private readonly ICustomObjectController _objectController;
        private readonly ICustomInstanceController _instanceController;
        private readonly ICustomInstanceConditionFactory _instanceConditionFactory;
        private readonly IJsInstanceWrapperCreator _instanceWrapperCreator;
        private readonly ICustomFieldController _fieldController;
        private readonly FieldsCalculationHelper _fieldsCalculationHelper;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly IInstanceViewsLogic _instanceViewsLogic;
        private readonly int _coId;
        /// <summary>
        /// Not used directly here; it is only passed on to each record and query wrapper built by
        /// this class.
        /// </summary>
        private readonly bool _onlyLocally;


        /// <summary>
        /// Returns -1 when there is no underlying model wrapper.
        /// </summary>
        public int id => _modelWrapper?.id ?? -1;

        public string Alias => _modelWrapper?.alias;

        public JsPlasticineModelWrapper(JsModelWrapper modelWrapper,
                                        JsPlasticineUserWrapper currentUser,
                                        ICustomObjectController objectController,
                                        ICustomInstanceController instanceController,
                                        ICustomInstanceConditionFactory instanceConditionFactory,
                                        IJsInstanceWrapperCreator instanceWrapperCreator,
                                        ICustomFieldController fieldController,
                                        FieldsCalculationHelper fieldsCalculationHelper,
                                        IServerTimeProviderReadOnly serverTimeProvider,
                                        IInstanceViewsLogic instanceViewsLogic,
                                        bool onlyLocally)
        {
            _modelWrapper = modelWrapper;
            _currentUser = currentUser;
            _objectController = objectController;
            _instanceController = instanceController;
            _instanceConditionFactory = instanceConditionFactory;
            _instanceWrapperCreator = instanceWrapperCreator;
            _fieldController = fieldController;
            _fieldsCalculationHelper = fieldsCalculationHelper;
            _serverTimeProvider = serverTimeProvider;
            _instanceViewsLogic = instanceViewsLogic;
            // Reads modelWrapper.id directly, so the constructor needs a non-null model wrapper;
            // the id is copied once into _coId.
            _coId = modelWrapper.id;
            _onlyLocally = onlyLocally;
        }

        /// <summary>
        /// Создать новый экземпляр модели
        /// </summary>
        public JsPlasticineRecordWrapper build(ExpandoObject param)
        {
            // Unlike insert, build does no validation; it only wraps what the model wrapper
            // builds.
            var instanceWrapper = _modelWrapper.build(param);
            return new JsPlasticineRecordWrapper(_objectController, instanceWrapper, _onlyLocally);
        }

        public JsPlasticineRecordWrapper insert(ExpandoObject param)
        {
            var instanceWrapper = _modelWrapper.create(param);

            var isValid = instanceWrapper.isValid();
            if (isValid)
            {
                return new JsPlasticineRecordWrapper(_objectController, instanceWrapper, _onlyLocally);
            }
            else
            {
                // If validation fails, the exception message is whatever the error object's
                // ToString returns, and no wrapper is returned.
                throw new ArgumentException(((object)instanceWrapper.getErrors()).ToString());
            }
        }

        public JsPlasticineRecordWrapper insert(JsPlasticineRecordWrapper record, ExpandoObject param)
        {
            // The record is saved locally before it is validated, so saving happens even when
            // validation then throws.
            record.SaveLocally(); 

            var validationResult = record.validate();
            // Only a non-empty object[] counts as failure; any other return value from validate is
            // treated as valid.
            if (validationResult is object[] errors && errors.Length > 0)
            {
                throw new ArgumentException(errors.ToString());
            }

            return record;
        }

        public int[] massInsert(ExpandoObject[] args)
        {
            var instanceIds = new List<int>();

            foreach (var arg in args)
            {
                var instance = _instanceController.CreateLocalInstance(_coId, 0, 0, 0, true);

                // Copies the script's ExpandoObject so the added keys below do not change the
                // caller's object.
                var pairs = new Dictionary<string, object>(arg);

                // The same CiId > 0 test picks Update or Insert here and Modified or Created
                // below, so the stored last operation and the state always agree. The operation is
                // stored as a byte.
                var op = instance.CiId > 0 ? LastDbOperation.Update : LastDbOperation.Insert;
                pairs.AddOrUpdate("__last_db_op", (byte)op);

                // Audit fields come from the server time provider and the current user's id.
                pairs.AddOrUpdate("created_at", _serverTimeProvider.CurrentTime);
                pairs.AddOrUpdate("created_by", _currentUser.getId());

                // Builds one holder for each custom field of the object, not one per key, so the
                // keys decide only the values.
                IList<CustomFieldValueHolder> fieldHolders = BuildFieldHolders(pairs);

                _instanceController.SetCustomFieldsValues(_coId, instance.CiId, fieldHolders);

                var state = instance.CiId > 0 ? CustomInstanceStatuses.Modified : CustomInstanceStatuses.Created;

                _instanceController.SetStates(_coId, instance.CiId, state, true);

                // Collects instance.Id, not CiId; these are the ids returned to the script and
                // used for the lookup below.
                instanceIds.Add(instance.Id);
            }

            // Views are updated once for the whole batch after the loop. With an empty args array,
            // an empty list is passed here and an empty array is returned.
            var instances = _instanceController.GetSpecifiedInstances(instanceIds, _coId);

            _instanceViewsLogic.FilterInstancesAndUpdateInstanceViews(_coId, instances);

            return instanceIds.ToArray();
        }

        public JSPlasticineQuery find()
        {
            return new JSPlasticineQuery(_objectController,
                                         _instanceController,
                                         _instanceConditionFactory,
                                         _instanceWrapperCreator,
                                         _fieldController,
                                         _fieldsCalculationHelper,
                                         _coId,
                                         new Dictionary<string, object>(),
                                         _onlyLocally);
        }

        /// <summary>
        /// Returns the query after first() is applied, not a record.
        /// </summary>
        public JSPlasticineQuery findOne(ExpandoObject param)
        {
            return find(param).first();
        }

        public JSPlasticineQuery find(ExpandoObject param)
        {
           // Copying the parameters keeps the query independent of later changes to the script
           // object; a null param makes the Dictionary constructor throw ArgumentNullException.
           IDictionary<string, object> param_dict = new Dictionary<string, object>(param);

            return new JSPlasticineQuery(_objectController,
                                         _instanceController,
                                         _instanceConditionFactory,
                                         _instanceWrapperCreator,
                                         _fieldController,
                                         _fieldsCalculationHelper,
                                         _coId,
                                         param_dict,
                                         _onlyLocally);
        }


        public void setOptions(ExpandoObject options)
        {
            // Options are stored on the current user, keyed by this object's id.
            _currentUser.setOptions(_coId, options);
        }


        private IList<CustomFieldValueHolder> BuildFieldHolders(IDictionary<string, object> fieldPairs)
        {
            // Matching uses case-sensitive string Equals against each field alias. For example,
            // with fields a and b and pairs {a:1, x:2}, the result has two holders: a gets 1, b
            // gets null, and x is dropped. A missing key gives the default pair, so a null value
            // goes to the calculation helper.
            return _fieldController.GetModel().GetCustomFields(_coId)
                .Select(field => new { field, item = fieldPairs?.FirstOrDefault(x => x.Key.Equals(field.Alias)) })
                .Select(a => new CustomFieldValueHolder
                {
                    FieldValue = _fieldsCalculationHelper.CalculateValueStr(a.field, a.item?.Value),
                    FieldVisibleValue = _fieldsCalculationHelper.CalculateVisibleValue(a.field, a.item?.Value),
                    FieldAlias = a.field.Alias,
                    DynParamId = a.field.Id,
                    FieldType = a.field.FieldType,
                })
                .ToList();
        }
    }
}
