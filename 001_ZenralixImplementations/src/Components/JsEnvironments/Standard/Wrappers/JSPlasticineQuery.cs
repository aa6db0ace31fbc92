/*
 * Gives scripts running in the Jint engine a chainable query over one collection's records. The
 * builder methods only store state on the instance and return it, so they can be called in any
 * order before Run or raw. Filters are kept as groups of field-value pairs: the fields inside one
 * group must all match, and a record matching any group is selected. Every execution path goes
 * through FindRecordsBySearchArgs, which turns the filter groups and any sort order into
 * conditions and loads the matching local instances. Run then picks one action by a fixed
 * priority: delete, then update, then first, then count, then the full list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Jint.Native;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    /// <summary>
    /// Оболочка для создания запроса к коллекциям, для удобной работы из платформы. Основную работу выполнит внутрений механизм Plasticine.
    /// Такой запрос позволит получить записи из указанной коллекции по фильтру.
    /// </summary>
    public class JSPlasticineQuery
    {
        /// <summary>
        /// Alias of an optional service field. Delete writes DeleteMarker into it just before
        /// removing a record, and update writes UpdateMarker into it along with the caller's
        /// values.
        /// </summary>
        private const string LastDbOpFieldAlias = "__last_db_op";
        private const byte UpdateMarker = 16;
        private const byte DeleteMarker = 32;

        private readonly ICustomObjectController _objectController;
        private readonly ICustomInstanceController _instanceController;
        private readonly ICustomInstanceConditionFactory _instanceConditionFactory;
        private readonly IJsInstanceWrapperCreator _instanceWrapperCreator;
        private readonly ICustomFieldController _fieldController;
        private readonly FieldsCalculationHelper _fieldsCalculationHelper;

        /// <summary>
        /// Each dictionary is one AND group, and the groups are joined with OR by
        /// BuildDisjunctionCondition. The constructor's filter is always the first group and orFind
        /// appends more.
        /// </summary>
        private readonly IList<IDictionary<string, object>> _searchArgs;
        private readonly int _coId;
        private readonly bool _onlyLocally;
        /// <summary>
        /// Used only by raw(). When it is null or empty, every field of the record is returned.
        /// </summary>
        private string[] _fields;
        private bool _update;
        private IDictionary<string, object> _updateArgs;
        private bool _delete;
        private bool _first;
        private bool _count;
        /// <summary>
        /// Only GetRecords reads _limit and _offset. A value of 0 or less means no limit; raw,
        /// count, first, update and delete ignore both.
        /// </summary>
        private int _limit;
        private int _offset;
        /// <summary>
        /// Maps a field alias to true for ascending order. Each call to order() replaces the whole
        /// map instead of merging into it.
        /// </summary>
        private IDictionary<string, bool> _orders;

        public JSPlasticineQuery(ICustomObjectController objectController,
            ICustomInstanceController instanceController,
            ICustomInstanceConditionFactory instanceConditionFactory,
            IJsInstanceWrapperCreator instanceWrapperCreator,
            ICustomFieldController fieldController,
            FieldsCalculationHelper fieldsCalculationHelper,
            int coId,
            IDictionary<string, object> searchArgs,
            bool onlyLocally)
        {
            _objectController = objectController;
            _instanceController = instanceController;
            _instanceConditionFactory = instanceConditionFactory;
            _instanceWrapperCreator = instanceWrapperCreator;
            _fieldController = fieldController;
            _fieldsCalculationHelper = fieldsCalculationHelper;
            _coId = coId;
            // Even when orFind is never called, the query still has exactly one OR group.
            _searchArgs = new List<IDictionary<string, object>>() { searchArgs };
            // Внутренний флаг для запросов только к локальным коллекциям.
            _onlyLocally = onlyLocally;
        }

        /// <summary>
        /// Устанавливает поля для выборки.
        /// </summary>
        /// <param name="fields">Массив с наименованиями полей.</param>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery fields(string[] fields)
        {
            _fields = fields;
            return this;
        }

        /// <summary>
        /// Добавляет условие для фильтра.
        /// </summary>
        /// <param name="param">Словарь с название поле - значения. Отношения AND возможны посредством записи в 1 объект.</param>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery orFind(ExpandoObject param)
        {
            _searchArgs.Add(param);
            return this;
        }

        /// <summary>
        /// Устанавливает пагинацию для выборки из коллекции.
        /// </summary>
        /// <param name="limit">Ограничение количества записей.</param>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery limit(int limit)
        {
            // Resets the offset to 0, so calling limit(5) after limit(5, 10) discards the earlier
            // offset.
            return this.limit(limit, 0);
        }

        /// <summary>
        /// Устанавливает пагинацию для выборки из коллекции.
        /// </summary>
        /// <param name="limit">Ограничение количества записей.</param>
        /// <param name="offset">Смещение выборки.</param>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery limit(int limit, int offset)
        {
            _limit = limit;
            _offset = offset;
            return this;
        }

        /// <summary>
        /// Устанавливает сортировку для выборки из коллекции.
        /// </summary>
        /// <param name="param">Словарь с полями для установки сортировки.</param>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery order(ExpandoObject param)
        {
            var args = new Dictionary<string, object>(param);
            // Only the exact string "asc" gives ascending order; "ASC", "desc" or null all give
            // descending. For example, {age: "asc", name: "ASC"} becomes {age: true, name: false}.
            _orders = args.ToDictionary(x => x.Key, x => "asc".Equals(x.Value));
            return this;
        }

        /// <summary>
        /// Устанавливает что необходимо найти только первый найденный объект из соответствующих условий.
        /// </summary>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery first()
        {
            _first = true;
            return this;
        }

        /// <summary>
        /// Устанавливает что необходимо получить только кол-во объектов.
        /// </summary>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery count()
        {
            _count = true;
            return this;
        }

        /// <summary>
        /// Получает только значения полей соответствующих объектов.
        /// </summary>
        /// <returns>Значения полей найденных объектов.</returns>
        public JsValue raw()
        {
            // Ordering and filters apply here, but limit, offset and count do not; only _first and
            // _fields change the result.
            var instances = FindRecordsBySearchArgs();
            if (_first)
            {
                if (instances.Count > 0) {
                    // With first() set, the result is a single field dictionary or undefined, not
                    // a one-element list.
                    return JsEngineHelper.JsValueFromObject(GetFilteredFields(instances.First().DynamicParams));
                } else {
                    return JsValue.Undefined;
                }
            }

            return JsEngineHelper.JsValueFromObject(
                instances.Select(instance => GetFilteredFields(instance.DynamicParams))
                    .ToList());
        }

        /// <summary>
        /// Изменяет указанные значения у выбранных объектов.
        /// </summary>
        /// <param name="param">Словарь с название поле - значения.</param>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery update(ExpandoObject param)
        {
            // Copies the script object into a dictionary, so a later update() call replaces these
            // values rather than adding to them.
            _updateArgs = new Dictionary<string, object>(param);
            _update = true;
            return this;
        }

        /// <summary>
        /// Устанавливает флаг для того чтобы удалить записи по указанным условиям.
        /// </summary>
        /// <returns>Текущий запрос для дальнейшего построения.</returns>
        public JSPlasticineQuery delete()
        {
            _delete = true;
            return this;
        }

        /// <summary>
        /// Выполняет запрос со всеми заранее установленными параментрами. По умолчанию возвращает список объектов.
        /// </summary>
        /// <returns>Результат выполнения запроса.</returns>
        public object Run()
        {
            // The flags are checked in this order, so delete() wins over update(), first() and
            // count() when several are set.
            if (_delete)
                return RunDelete();
            if (_update)
                return RunUpdate();
            if (_first)
                return GetFirst();
            if (_count)
                return GetCount();

            return GetRecords(); // по умолчанию - возвращает записи
        }

        /// <summary>
        /// Wraps one record for scripts, using the query's collection id instead of instance.CoId
        /// and passing on the _onlyLocally flag.
        /// </summary>
        private JsPlasticineRecordWrapper CreateRecordWrapper(CustomInstance instance)
        {
            var instanceWrapper = _instanceWrapperCreator.Create(_coId, instance.CiId, 0, 0);
            return new JsPlasticineRecordWrapper(_objectController, instanceWrapper, _onlyLocally);
        }

        private IList<CustomFieldValueHolder> BuildFieldHolders(IList<CustomDynamicParam> dynamicParams,
            IDictionary<string, object> inputParams)
        {
            // Makes one holder for every field defined on the collection, not just the changed
            // ones. Each holder pairs the field with the record's existing param, matched by field
            // Id. The new value is taken from inputParams by alias, with null turned into "", or
            // stays null when the alias is absent. The calculation helper then gets both values.
            // For example, input {price: null} gives price a new value of "", while fields left
            // out get null.
            return _fieldController.GetModel().GetCustomFields(_coId)
                .Select(field => new {field, dynParam = dynamicParams?.FirstOrDefault(x => x.Id == field.Id)})
                .Select(a => new {agr = a, hasNewValue = inputParams?.ContainsKey(a.field.Alias) == true})
                .Select(a => new {agr = a, newValue = a.hasNewValue ? inputParams[a.agr.field.Alias] ?? string.Empty : null})
                .Select(a => new CustomFieldValueHolder
                {
                    FieldValue = _fieldsCalculationHelper.CalculateValueStr(a.agr.agr.field, a.newValue, a.agr.agr.dynParam),
                    FieldVisibleValue = _fieldsCalculationHelper.CalculateVisibleValue(a.agr.agr.field, a.newValue, a.agr.agr.dynParam, false),
                    FieldAlias = a.agr.agr.field.Alias,
                    DynParamId = a.agr.agr.field.Id,
                    FieldType = a.agr.agr.field.FieldType
                })
                .ToList();
        }

        private IDictionary<string, object> GetFilteredFields(IList<CustomDynamicParam> dynamicParams)
        {
            var customFields = _fieldController.GetModel().GetCustomFields(_coId);
            var result = new Dictionary<string, object>();
            // The inclusion check uses the param's own alias, but the result key is the alias from
            // the matched field definition. Params with no field definition for their Id are
            // dropped.
            foreach (var dynamicParam in dynamicParams)
            {
                if (_fields == null || _fields.Length == 0 || _fields.Contains(dynamicParam.Alias))
                {
                    var field = customFields?.FirstOrDefault(x => x.Id == dynamicParam.Id);
                    if (field != null)
                    {
                        var fieldValueStr = _fieldsCalculationHelper.CalculateValueStr(field, dynamicParam?.Value, dynamicParam);
                        result.Add(field.Alias, fieldValueStr);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Выполняет запрос.
        /// </summary>
        /// <returns>Кол-во объектов.</returns>
        private int RunDelete()
        {
            // All matching records are found first, and the count returned is the number matched.
            var instances = FindRecordsBySearchArgs();
            var lastDbOpField = _fieldController.GetModel().GetCustomFieldBy(_coId, LastDbOpFieldAlias);
            foreach (var instance in instances)
            {
                // When the collection has no __last_db_op field, the marker step is skipped and
                // the record is only deleted.
                if (lastDbOpField != null)
                {
                    _instanceController.SetCustomFieldsValues(_coId, instance.CiId,
                        new List<CustomFieldValueHolder>
                        {
                            new CustomFieldValueHolder {
                                FieldValue = $"{DeleteMarker}",
                                FieldVisibleValue = $"{DeleteMarker}",
                                FieldAlias = lastDbOpField.Alias,
                                DynParamId = lastDbOpField.Id,
                                FieldType = lastDbOpField.FieldType
                            }
                        });
                }

                // Deletes using the instance's own CoId, while the marker above was written with
                // _coId.
                _instanceController.DeleteInstance(instance.CoId, instance.CiId);
            }

            return instances.Count;
        }

        /// <summary>
        /// Выполняет запрос.
        /// </summary>
        /// <returns>Кол-во объектов.</returns>
        private int RunUpdate()
        {
            var instances = FindRecordsBySearchArgs();
            foreach (var instance in instances)
            {
                // Copies _updateArgs for each record so the stored arguments are not changed. If
                // they already contain "__last_db_op", the collection initializer's Add throws an
                // ArgumentException. The marker is dropped silently when the collection lacks that
                // field, because holders are built only from the defined fields.
                var fieldHolders = BuildFieldHolders(
                    instance.DynamicParams,
                    new Dictionary<string, object>(_updateArgs) {
                        {LastDbOpFieldAlias, UpdateMarker}
                    }
                );
                _instanceController.SetCustomFieldsValues(_coId, instance.CiId, fieldHolders);

                // A positive CiId gives CREATED; a CiId of zero or below gives CREATED_LOCALLY.
                var newState = instance.CiId > 0
                    ? CustomInstanceStatuses.CREATED
                    : CustomInstanceStatuses.CREATED_LOCALLY;

                // Sets the state after the field values are written, once for each record.
                _instanceController.SetStates(_coId, instance.CiId, newState, true, null);
            }

            return instances.Count;
        }

        private JsPlasticineRecordWrapper GetFirst()
        {
            // Loads every match and keeps the first one in the applied sort order. It returns null
            // instead of a wrapper when nothing matches.
            var instance = FindRecordsBySearchArgs().FirstOrDefault();
            return instance != null ? CreateRecordWrapper(instance) : null;
        }

        private int GetCount()
        {
            return FindRecordsBySearchArgs().Count;
        }

        private IList<JsPlasticineRecordWrapper> GetRecords()
        {
            // The offset is skipped before the limit is taken, so offset 10 with limit 5 returns
            // matches 11 to 15. A negative offset skips nothing.
            IEnumerable<CustomInstance> instances = FindRecordsBySearchArgs().Skip(_offset);

            if (_limit > 0)
            {
                instances = instances.Take(_limit);
            }

            return instances.Select(CreateRecordWrapper).ToList();
        }

        private IList<CustomInstance> FindRecordsBySearchArgs()
        {
            IList<ICustomField> customFields = null;
            // The filter condition always comes first, followed by one order condition per entry
            // in _orders, in the dictionary's enumeration order.
            var conditions = new List<ICondition>() { _instanceConditionFactory.BuildDisjunctionCondition(_coId, _searchArgs) };

            if (_orders?.Count > 0)
            {
                // Field definitions are loaded only when sorting is requested, to decide whether
                // each sort key is compared as a number.
                customFields = _fieldController.GetCustomFields(_coId);
                conditions.AddRange(
                    _orders.Select(order => _instanceConditionFactory.CreateOrderCondition(order.Key, order.Value, IsNumberType(order.Key, customFields))));
            }

            // Reads matching ids from the local model, then fetches the full instances for those
            // ids.
            var instanceIds = _instanceController.GetModel().GetLocalInstancesBy(_coId, conditions).ToList();
            return _instanceController.GetSpecifiedInstances(instanceIds, _coId);
        }

        private static bool IsNumberType(string alias, IList<ICustomField> customFields)
        {
            // Returns false for an alias that is not a defined field, so that key is sorted as
            // non-numeric.
            return IsNumberType(customFields.FirstOrDefault(x => Equals(x.Alias, alias)));
        }
        
        private static bool IsNumberType(ICustomField field)
        {
            // Int, Float, ExtendedFloat and Adress fields are sorted as numbers; every other type,
            // and a null field, is not.
            return field != null
                && (Equals(field.FieldType, CustomFieldType.Int) 
                    || Equals(field.FieldType, CustomFieldType.Float)
                    || Equals(field.FieldType, CustomFieldType.ExtendedFloat)
                    || Equals(field.FieldType, CustomFieldType.Adress)
                    );
        }
    }
}
