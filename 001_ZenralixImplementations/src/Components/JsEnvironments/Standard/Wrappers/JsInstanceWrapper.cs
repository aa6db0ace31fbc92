/*
 * Exposes one record of a custom object to scripts in the JS environment, keeping its field values
 * in the in-memory fields array and looking each field up by alias. Reads convert values through
 * FieldsCalculationHelper; writes are validated, passed to the change callback, and only then
 * stored. Saving has two forms: save() writes the values and pushes the record synchronously
 * through the instance controller, while saveLocally() writes the values, stamps the __last_db_op
 * marker, sets a status and refreshes instance views. Validation and save errors build up in
 * _saveExceptions, which getErrors, isValid and the local status choice all read. Attachment
 * methods wrap records of the custom object aliased "attachment", syncing the ones missing locally
 * in batches before wrapping them.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Converters;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;
using ObjectExtension = Zenralix.Interfaces.Components.Globals.Extensions.ObjectExtension;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
	public class JsInstanceWrapper : IJsInstanceWrapper
	{
		/// <summary>
		/// Used as the attachment object id when no custom object aliased "attachment" exists.
		/// </summary>
		private const int FakeId = -1;
		/// <summary>
		/// Locale used when a caller passes none, and the second step of the field-name fallback
		/// chain.
		/// </summary>
		private const string DefaultLocale = "en";

		private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsInstanceWrapper>();

		private readonly ICustomObjectController _objectController;
		private readonly ICustomInstanceController _instanceController;
		private readonly ICacheLogic _fieldCacheLogic;
		private readonly IFieldValueValidator _fieldValueValidator;
		private readonly IL10NProvider _l10NProvider;
		private readonly IRemoteSettingsController _remoteSettingController;
		private readonly IPresaveInstanceResource _presaveResource;
		private readonly JsFieldWrapperCreator _fieldWrapperCreator;
		private readonly IJsInstanceWrapperCreator _instanceWrapperCreator;
		private readonly ICustomUiRuleController _customUiRuleController;
		private readonly IInstanceViewsLogic _instanceViewsLogic;
		private readonly IJsEnvironment _js;
		/// <summary>
		/// Error messages collected across calls. Only save() clears the list, so messages added by
		/// CheckFields, destroy or AddErrors stay until the next save().
		/// </summary>
		private readonly IList<string> _saveExceptions;
		/// <summary>
		/// Built here from the same dependencies instead of being injected, so each wrapper has its
		/// own helper.
		/// </summary>
		private readonly FieldsCalculationHelper _fieldsCalculationHelper;

		/// <summary>
		/// Invoked at the end of save() when no exception was thrown.
		/// </summary>
		private Action OnClientBack { get; }

		/// <summary>
		/// Called by build() with the object id and the id of the newly created local record.
		/// </summary>
		private Action<int, int> OnInstanceChanged { get; }

		/// <summary>
		/// Given a field id, returns a predicate over (old, new) values that can veto a change in
		/// SetValue.
		/// </summary>
		private Func<int, Func<object, object, bool>> GetChangeValueCallback { get; }

		/// <summary>
		/// Shows a message to the user; used for failed value checks and for missing mandatory
		/// fields.
		/// </summary>
		private Action<string, AlertType> Alert { get; }

		public JsInstanceWrapper(
			ICustomObjectController objectController,
			ICustomInstanceController instanceController,
			ICacheLogic fieldCacheLogic,
			IFieldValueValidator fieldValueValidator,
			IL10NProvider l10NProvider,
			IRemoteSettingsController remoteSettingsController,
			IPresaveInstanceResource presaveResource,
			JsFieldWrapperCreator fieldWrapperCreator,
			IJsInstanceWrapperCreator instanceWrapperCreator,
			ICustomUiRuleController customUiRuleController,
			IInstanceViewsLogic instanceViewsLogic,
			Action onClientBack,
			Action<int, int> onInstanceChanged,
			Func<int, Func<object, object, bool>> getChangeValueCallback,
			Action<string, AlertType> alert,
			IJsEnvironment js)
		{
			_objectController = objectController;
			_instanceController = instanceController;
			_fieldCacheLogic = fieldCacheLogic;
			_fieldValueValidator = fieldValueValidator;
			_l10NProvider = l10NProvider;
			_remoteSettingController = remoteSettingsController;
			_presaveResource = presaveResource;
			_fieldWrapperCreator = fieldWrapperCreator;
			_instanceWrapperCreator = instanceWrapperCreator;
			_customUiRuleController = customUiRuleController;
			_instanceViewsLogic = instanceViewsLogic;
			OnClientBack = onClientBack;
			OnInstanceChanged = onInstanceChanged;
			GetChangeValueCallback = getChangeValueCallback;
			Alert = alert;
			_js = js;
			// Each wrapper gets its own list, so errors are never shared between wrappers.
			_saveExceptions = new List<string>();

			_fieldsCalculationHelper =
				new FieldsCalculationHelper(instanceController, fieldCacheLogic, remoteSettingsController,
					l10NProvider);
		}

		public int instanceId { get; set; }

		public int objectId { get; set; }

		public int parentInstanceId { get; set; }

		public int parentObjectId { get; set; }

		public int parentFieldId { get; set; }

		public int viewId { get; set; }

		/// <summary>
		/// Working copy of the record's values; unsaved edits live here until PrepareCustomFields
		/// copies them into the stored record.
		/// </summary>
		public IJsFieldData[] fields { get; set; }

		public int getModelId()
		{
			return objectId;
		}

		public string getModelAliasName()
		{
			// Null when no custom object with objectId is found.
			return _objectController.GetCustomObjectBy(objectId)?.Alias;
		}

		public object getModelAttributes()
		{
			var co = _objectController.GetCustomObjectBy(objectId);

			if (co == null)
			{
				return null;
			}

			// Round-trips the wrapper through JSON to get a plain string-keyed dictionary that can
			// be turned into a JS value.
			var modelAttributeWrapper = new JsModelAttributeWrapper(co);
			var modelAttributesJson = JsonConvert.SerializeObject(modelAttributeWrapper);
			var d =
				JsonConvert.DeserializeObject<Dictionary<string, object>>(modelAttributesJson);

			return JsEngineHelper.JsValueFromObject(d);
		}

		public object getValueByField(string alias)
		{
			// "id" is answered from instanceId before the field search, so a field aliased "id" is
			// never read here.
			if (alias == "id")
			{
				return instanceId;
			}

			// When fields is null the comparison is false, the loop never runs, and the method
			// returns null.
			for (var i = 0; i < fields?.Length; ++i)
			{
				if (fields[i].alias.Equals(alias))
				{
					var value = _fieldsCalculationHelper.CalculateValueObj(fields[i].coId, fields[i].id,
						fields[i].value);

					// Only ordered arrays are wrapped as JS values; every other computed value is
					// returned as is.
					if (fields[i].type == CustomFieldType.Array && fields[i].subType is CustomFieldArrayType subType &&
						subType == CustomFieldArrayType.Ordered)
					{
						return JsEngineHelper.JsValueFromObject(value);
					}

					return value;
				}
			}

			return null;
		}

		public object getVisibleValueByField(string alias)
		{
			for (var i = 0; i < fields?.Length; ++i)
			{
				if (fields[i].alias.Equals(alias))
				{
					return fields[i].visibleValue;
				}
			}

			// A missing field gives an empty string here, while getValueByField gives null.
			return string.Empty;
		}

		public void setValueToField(string alias, object val)
		{
			for (var i = 0; i < fields?.Length; ++i)
			{
				if (fields[i].alias.Equals(alias))
				{
					// DataFromTable fields are skipped without notice, and the break means only
					// the first field with this alias is touched.
					if (fields[i].type != CustomFieldType.DataFromTable)
					{
						// SetValue throws ArgumentException when the value check fails; it is not
						// caught here, so the script sees it.
						SetValue(fields[i], val);
					}

					break;
				}
			}
		}

		public object getOldValueByField(string alias)
		{
			try
			{
				for (var index = 0; index < fields?.Length; ++index)
				{
					if (object.Equals(fields[index].alias, alias))
					{
						// Reads the stored record, not the fields array, so the result is the
						// value as it stood before any unsaved edits. Errors are logged and give
						// null.
						var param = _instanceController.GetInstanceBy(objectId, instanceId)?.DynamicParams
							?.FirstOrDefault(x => x.Id == fields[index].id);
						return _fieldsCalculationHelper.CalculateValueObj(objectId, fields[index].id, param);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("getOldValueByField throw " + ex.Message + " " + ex.StackTrace, ex);
			}

			return null;
		}

		public bool submit()
		{
			// True only when every on_submit rule script for this object returns true.
			return ExecuteOnSubmitScript();
		}

		public void save()
		{
			// Cleared first so getErrors after save() reports only this attempt's failures.
			_saveExceptions.Clear();
			try
			{
				// Values are written into the stored record before it is read back, so the
				// instance pushed below carries the edits.
				var dynamicFields = PrepareCustomFields();
				_instanceController.SetCustomFieldsValues(objectId, instanceId, dynamicFields);
				var customInstance = _instanceController.GetInstanceBy(objectId, instanceId);

				// Presave data for this record is removed only when some exists.
				if (_presaveResource.Get(objectId, instanceId).Count > 0)
				{
					Logger.Debug($"Try remove presave: coId = {objectId}, ciId = {instanceId}, " +
								 $"parentCoId = {parentObjectId}, parentCiId = {parentInstanceId}, " +
								 $"parentFieldId = {parentFieldId}");

					_presaveResource.Delete(objectId, instanceId, parentObjectId, parentInstanceId, parentFieldId);
				}

				// A failure status is only recorded in _saveExceptions, not thrown, so
				// OnClientBack still runs; only an exception skips it.
				SubmitInstanceSync(customInstance);

				Logger.Debug("Complete instance.save()");

				OnClientBack?.Invoke();
			}
			catch (Exception ex)
			{
				Logger.Error("save() throws " + ex.Message + " " + ex.StackTrace, ex);
				AddSaveException(ex.Message);
			}
		}

		public bool saveLocally(bool onlyIfValid)
		{
			// Appends any field errors; they decide the NotValid status below. Errors already in
			// the list from earlier calls count too.
			CheckFields();
			// Read before any value is written, so it reflects the record's state before this
			// save.
			var isPersisted = this.isPersisted();
			// The marker goes through SetValue, so it is subject to the same check and change
			// callback as any script write.
			setValueToField("__last_db_op", (byte)GetLastDbOperation());
			_instanceController.SetCustomFieldsValues(objectId, instanceId, PrepareCustomFields());
			// Any error gives NotValid. Otherwise a positive id whose stored record is Inserted or
			// missing gives Stagger, since ?.Inserted != false is true for null. For example, id 5
			// with Inserted false, or id -3, gives InsertedByClient.
			var instanceStatus = _saveExceptions.Count > 0
				? CustomInstanceStatuses.NotValid
				: instanceId > 0 && _instanceController.GetInstanceBy(objectId, instanceId)?.Inserted != false
					? CustomInstanceStatuses.Stagger
					: CustomInstanceStatuses.InsertedByClient;
			_instanceController.SetPredefinedFields(objectId, instanceId);
			// The latest error message, if any, is stored along with the status.
			_instanceController.SetStates(objectId, instanceId, instanceStatus, true, _saveExceptions.LastOrDefault());

			// Refreshes the views for this object and parent context with the record just written.
			_instanceViewsLogic.FilterInstancesAndUpdateInstanceViews(objectId,
				new List<CustomInstance>
					{ _instanceController.GetInstanceBy(objectId, instanceId) },
				viewId, parentObjectId, parentInstanceId, parentFieldId);

			// A persisted record drops only its own presave data; a new record drops the presave
			// data of every new record under the same parent object, record and field.
			if (isPersisted)
			{
				if (_presaveResource.Get(objectId, instanceId).Count > 0)
				{
					Logger.Debug($"Try remove presave: coId = {objectId}, ciId = {instanceId}, " +
								 $"parentCoId = {parentObjectId}, parentCiId = {parentInstanceId}, " +
								 $"parentFieldId = {parentFieldId}");

					_presaveResource.Delete(objectId, instanceId, parentObjectId, parentInstanceId, parentFieldId);
				}
			}
			else
			{
				foreach (var id in _presaveResource.GetNewInstances(objectId, parentObjectId, parentInstanceId,
							 parentFieldId))
				{
					_presaveResource.Delete(objectId, id, parentObjectId, parentInstanceId, parentFieldId);
				}
			}

			Logger.Debug("Complete instance.saveLocally()");
			// Returns true even when errors were recorded; callers check isValid or getErrors.
			return true;
		}

		public bool saveLocally()
		{
			return saveLocally(false);
		}

		public object getErrors()
		{
			if (_saveExceptions.Count == 0)
			{
				return null;
			}

			try
			{
				// The error list is handed to the engine as a JS array; a conversion failure is
				// logged and gives null.
				return JsEngineHelper.JsValueFromObject(_saveExceptions);
			}
			catch (Exception ex)
			{
				Logger.Error("getErrors() throws: " + ex.Message + " " + ex.StackTrace, ex);
				return null;
			}
		}

		public object CheckFields()
		{
			try
			{
				CheckFieldsUnsafe();
			}
			catch (Exception ex)
			{
				Logger.Error("CheckFields() throws " + ex.Message + " " + ex.StackTrace, ex);
				AddSaveException(ex.Message);
			}

			// Returns an empty array instead of null, so scripts can iterate the result without
			// checking.
			return getErrors() ?? Array.Empty<object>();
		}

		public bool isValid()
		{
			// Only reads the collected errors; it runs no checks itself.
			return _saveExceptions.Count == 0;
		}

		public string[] getAttachmentsByField(string alias)
		{
			for (var i = 0; i < fields?.Length; ++i)
			{
				if (fields[i].alias.Equals(alias))
				{
					return fields[i].attachments ?? Array.Empty<string>();
				}
			}

			return Array.Empty<string>();
		}

		public bool validateFields()
		{
			// IsFieldValid only checks that required fields are non-empty. On failure a single
			// generic alert is shown, not one per field.
			if (fields.All(IsFieldValid))
			{
				return true;
			}

			Alert?.Invoke("Please fill all mandatory fields", AlertType.Error);

			return false;
		}

		public bool isChanged()
		{
			// Each field is compared through its alias, so with duplicate aliases only the first
			// match is compared.
			return fields.Any(field => isChanged(field.alias));
		}

		public bool isChanged(string alias)
		{
			try
			{
				for (var i = 0; i < fields?.Length; ++i)
				{
					if (object.Equals(fields[i].alias, alias))
					{
						// The stored value is converted with the field's type, subtype and
						// multiselect flag, then both sides are compared as strings. Null becomes
						// an empty string, so null and "" count as unchanged.
						var valueFromMemory = CoTypeConverter.ConvertBy(
								CustomFieldsHelper.GetFieldValue(_instanceController.GetInstanceBy(objectId, instanceId),
									fields[i].id, fields[i].type), fields[i].type, fields[i].subType,
								fields[i].multiselect)
							?.Stringify() ?? string.Empty;

						var newValue = fields[i].value?.Stringify() ?? string.Empty;
						return !object.Equals(newValue, valueFromMemory);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("isChanged throw " + ex.Message + " " + ex.StackTrace, ex);
			}

			return false;
		}

		public bool isPersisted()
		{
			// Below engine 2 a positive id means persisted; from engine 2 on, the stored record's
			// Inserted flag decides, and a missing record gives false.
			if (GetCoEngine() < 2)
			{
				return instanceId > 0;
			}

			return _instanceController.GetInstanceBy(objectId, instanceId)?.Inserted == true;
		}

		public object getReference(string refFieldAlias, string refInstanceFieldAlias)
		{
			// The alias must name a reference field in this object's metadata; otherwise null.
			var refField = GetCustomFieldBy(alias: refFieldAlias, objectId) as ICustomFieldReference;

			if (refField == null)
			{
				return null;
			}

			for (var i = 0; i < fields?.Length; ++i)
			{
				if (fields[i].type != CustomFieldType.Reference || !object.Equals(fields[i].alias, refFieldAlias))
				{
					continue;
				}

				try
				{
					// The reference field's value holds the target record id. GetCustomInstanceBy
					// syncs the record when it is not held locally.
					var instanceId = Convert.ToInt32(fields[i].value);
					var refInstance = GetCustomInstanceBy(refField.ReferenceCoId, instanceId);

					if (refInstance == null)
					{
						return null;
					}

					var refInstanceField =
						GetCustomFieldBy(alias: refInstanceFieldAlias, refField.ReferenceCoId);

					// Continues to any later field with the same alias instead of returning.
					if (refInstanceField == null)
					{
						continue;
					}

					var param = refInstance.DynamicParams.FirstOrDefault(x => x.Id == refInstanceField.Id);

					// A parameter with a DefaultValue is represented by that default's id as a
					// string, otherwise by its raw Value. The result is then converted to the
					// target field's type.
					return CoTypeConverter.ConvertBy(param?.DefaultValue != null
							? param?.DefaultValue.Id.ToString()
							: param?.Value,
						refInstanceField.FieldType, _fieldsCalculationHelper.GetSubType(refInstanceField),
						(refInstanceField as ICustomFieldArray)?.Multiselect ?? false);
				}
				catch (Exception ex)
				{
					Logger.Error("getReference throw " + ex.Message + " " + ex.StackTrace, ex);
				}
			}

			return null;
		}

		public object getAttributes()
		{
			// Duplicate aliases make ToDictionary throw.
			var dictionary = fields.ToDictionary(field => field.alias, field => field.value);
			return JsEngineHelper.JsValueFromObject(dictionary);
		}

		public IJsFieldWrapper getFieldByAlias(string alias)
		{
			var jsFieldData = fields?.FirstOrDefault(x => object.Equals(x.alias, alias));

			if (jsFieldData == null)
			{
				return null;
			}

			// Stamps the ids onto the shared entry in fields, so the field wrapper knows its
			// record.
			jsFieldData.coId = objectId;
			jsFieldData.ciId = instanceId;

			return _fieldWrapperCreator.Create(jsFieldData);
		}

		public IJsInstanceWrapper This()
		{
			return this;
		}

		public IJsInstanceWrapper update(ExpandoObject param)
		{
			// Copies the script object into a dictionary. UpdateFields ignores unknown keys,
			// saveLocally stores the result, and this is returned for chaining.
			var inputParams = new Dictionary<string, object>(param);
			UpdateFields(inputParams);
			saveLocally();
			return this;
		}

		public void destroy()
		{
			// Deletes synchronously. An error message or a non-success status is recorded in
			// _saveExceptions rather than thrown.
			var customInstance = _instanceController.DeleteInstanceSync(objectId, instanceId);
			if (!string.IsNullOrEmpty(customInstance.ErrorMessage) ||
				customInstance.Status != ResourceAccess.Success)
			{
				_saveExceptions.Add(string.IsNullOrEmpty(customInstance.ErrorMessage)
					? "Unknown error"
					: customInstance.ErrorMessage);
			}
		}

		public void delete()
		{
			// Before the local delete, the deleted marker is written both to the stored record and
			// to the in-memory field.
			var dbOpField = fields.FirstOrDefault(x => object.Equals(x.alias, "__last_db_op"));
			if (dbOpField != null)
			{
				_instanceController.SetCustomFieldsValues(objectId, instanceId, new List<CustomFieldValueHolder>
				{
					new()
					{
						DynParamId = dbOpField.id,
						FieldAlias = dbOpField.alias,
						FieldType = dbOpField.type,
						FieldValue = $"{(byte)LastDbOperation.EnumDeleted}",
						FieldVisibleValue = $"{(byte)LastDbOperation.EnumDeleted}"
					}
				});

				dbOpField.value = (byte)LastDbOperation.EnumDeleted;
			}

			_instanceController.DeleteInstance(objectId, instanceId);
		}

		public void remove()
		{
			// remove() uses the synchronous destroy(), not delete().
			destroy();
		}

		public IJsInstanceWrapper[] getAttachments()
		{
			var instance = _instanceController.GetInstanceBy(objectId, instanceId);
			var attachmentCoId = GetAttachmentCustomObjectId();
			var result = new List<IJsInstanceWrapper>();
			var idsForLoad = new List<int>();
			// Attachments marked ToDelete are skipped. Ones held locally are wrapped at once, and
			// the rest are collected for a single sync.
			foreach (var attachment in instance?.Attachments.Where(x => x.Status != CustomAttachmentStatuses.ToDelete) ??
				new List<CustomAttachment>())
			{
				if (_instanceController.GetInstanceBy(attachmentCoId, attachment.Id) != null)
				{
					result.Add(_instanceWrapperCreator.Create(attachmentCoId, attachment.Id, objectId, instanceId));
				}
				else
				{
					idsForLoad.Add(attachment.Id);
				}
			}

			if (idsForLoad.Count > 0)
			{
				// Missing records are fetched in one call, capped by the records-per-packet limit.
				// Any still missing are built from the attachment metadata and may be null.
				// Results list the local ones first, then the loaded ones.
				_instanceController.SyncInstancesForSync(idsForLoad, attachmentCoId, GetRecordsLimit());
				foreach (var id in idsForLoad)
				{
					var customInstance = _instanceController.GetInstanceBy(attachmentCoId, id);
					result.Add(customInstance == null
						? GetJsInstanceWrapperBy(instance?.Attachments?.FirstOrDefault(x => x.Id == id))
						: _instanceWrapperCreator.Create(attachmentCoId, id, objectId, instanceId));
				}
			}

			return result.ToArray();
		}

		public IJsInstanceWrapper build()
		{
			// Creates a new local record with this wrapper's values and returns a wrapper for it;
			// this wrapper still points at the original record.
			var instance = _instanceController.CreateLocalInstance(objectId);
			_instanceController.SetCustomFieldsValues(objectId, instance.Id, PrepareCustomFields());

			OnInstanceChanged?.Invoke(objectId, instance.Id);

			return _instanceWrapperCreator.Create(objectId, instance.Id);
		}

		public void addAttachments(IJsInstanceWrapper attachmentInstance)
		{
			// When the wrapper maps to an attachment entry on its parent, that entry's id and
			// field are used; otherwise its own instance id with field 0.
			var customAttachment = GetCustomAttachment(attachmentInstance);
			_instanceController.DuplicateAttachmentSync(objectId, instanceId,
				customAttachment?.Id ?? attachmentInstance.instanceId,
				customAttachment?.FieldId ?? 0);
		}

		public void addAttachments(IJsInstanceWrapper[] attachments)
		{
			foreach (var jsInstance in attachments)
			{
				addAttachments(jsInstance);
			}
		}

		public void linkAttachments(IJsInstanceWrapper attachmentInstance)
		{
			var customAttachment = GetCustomAttachment(attachmentInstance);
			_instanceController.LinkAttachmentSync(objectId, instanceId,
				customAttachment?.Id ?? attachmentInstance.instanceId,
				customAttachment?.FieldId ?? 0);
		}

		public void linkAttachments(IJsInstanceWrapper[] attachments)
		{
			foreach (var jsInstance in attachments)
			{
				linkAttachments(jsInstance);
			}
		}

		public bool validate()
		{
			// && short-circuits, so collected errors are read only when required fields pass; a
			// failure in validateFields also shows an alert.
			return validateFields() && isValid();
		}

		public object[] getValuesByRTL(string rtlFieldAlias, string fieldAlias)
		{
			// Metadata must say the alias is a reference-to-list field.
			if (GetCustomFieldBy(rtlFieldAlias, objectId) is not ICustomFieldReferenceToList refToListField)
			{
				return Array.Empty<object>();
			}

			var field = fields?.FirstOrDefault(x => object.Equals(x.alias, rtlFieldAlias));

			if (field == null || !object.Equals(field.type, CustomFieldType.ReferenceToList) ||
				field.value == null)
			{
				return Array.Empty<object>();
			}

			var valuesList = new List<object>();
			// Produces one entry per parsed id, in order. A missing target record or field yields
			// null, so positions stay aligned. The entry is the parameter's DefaultValue id, not
			// its raw value.
			foreach (var referenceId in $"{field.value}".ToNumericArray())
			{
				var instanceByRef =
					_instanceController.GetInstanceBy(refToListField.ReferenceCoId, referenceId);

				var param = instanceByRef?.DynamicParams.FirstOrDefault(x => object.Equals(x.Alias, fieldAlias));

				if (param != null)
				{
					valuesList.Add(param.DefaultValue?.Id);
				}
				else
				{
					valuesList.Add(null);
				}
			}

			return valuesList.ToArray();
		}

		public void AddErrors(IList<string> errorMsgList)
		{
			// Script-reported errors join the same list used for status and getErrors.
			_saveExceptions.AddUniqueRange(errorMsgList);
		}

		public string getFieldName(string alias, string locale)
		{
			var fieldData = fields?.FirstOrDefault(x => object.Equals(x.alias, alias));
			if (fieldData == null)
			{
				return null;
			}

			// Lookup chain: the requested locale, then the default locale, then the field's own
			// name. With a null locale both lookups use the default locale.
			return _l10NProvider.GetStringFor(objectId, $"fields.{fieldData.id}.name", locale ?? DefaultLocale,
				_l10NProvider.GetStringFor(objectId, $"fields.{fieldData.id}.name", DefaultLocale,
					fieldData.name));
		}

		public string getFieldName(string alias)
		{
			return getFieldName(alias, null);
		}

		public string getFieldNameById(int id, string locale)
		{
			var fieldData = fields?.FirstOrDefault(x => object.Equals(x.id, id));

			if (fieldData == null)
			{
				return null;
			}

			return _l10NProvider.GetStringFor(objectId, $"fields.{fieldData.id}.name", locale ?? DefaultLocale,
				_l10NProvider.GetStringFor(objectId, $"fields.{fieldData.id}.name", DefaultLocale,
					fieldData.name));
		}

		public string getFieldNameById(int id)
		{
			return getFieldNameById(id, null);
		}

		public bool IsEmpty()
		{
			// A zero in either id means no record; negative local ids do not count as empty.
			return instanceId == 0 || objectId == 0;
		}

		private IJsInstanceWrapper GetJsInstanceWrapperBy(CustomAttachment attachment)
		{
			if (attachment == null)
			{
				return null;
			}

			// Builds a value holder from the attachment metadata and asks the controller for a
			// record from it.
			var holder = GetCustomInstanceValueHolderBy(attachment);
			var instance = _instanceController.GetInstanceBy(holder);

			return _instanceWrapperCreator.Create(instance);
		}

		private CustomInstanceValueHolder GetCustomInstanceValueHolderBy(CustomAttachment attachment)
		{
			// Inserted is true only when the attachment's status is Inserted.
			return new CustomInstanceValueHolder
			{
				CoId = GetAttachmentCustomObjectId(),
				Id = attachment.Id,
				ParentCoId = objectId,
				ParentCiId = instanceId,
				Inserted = attachment.Status == CustomAttachmentStatuses.Inserted,
				DynamicParamsValueHolders = GetDynamicParamsValueHoldersBy(attachment)
			};
		}

		private IList<CustomFieldValueHolder> GetDynamicParamsValueHoldersBy(CustomAttachment attachment)
		{
			var coId = GetAttachmentCustomObjectId();
			var fields = _fieldCacheLogic.GetFieldsBy(coId);
			if (fields == null || fields.Count == 0)
			{
				return new List<CustomFieldValueHolder>();
			}

			var co = GetCoEngine();
			var result = new List<CustomFieldValueHolder>();

			// Field aliases depend on the engine: below 2 the older names are used.
			var fileNameAlias = co < 2 ? "file_file_name" : "file_name";
			var field = fields.FirstOrDefault(x => x.Alias == fileNameAlias);
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = attachment.FileName,
					FieldVisibleValue = attachment.FileName
				});
			}

			// The content type stored is the file extension, e.g. "photo.jpg" gives ".jpg".
			field = fields.FirstOrDefault(x => x.Alias == "file_content_type");
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = Path.GetExtension(attachment.FileName),
					FieldVisibleValue = Path.GetExtension(attachment.FileName)
				});
			}

			field = fields.FirstOrDefault(x => x.Alias == "file_size");
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = attachment.FileSize,
					FieldVisibleValue = $"{attachment.FileSize}"
				});
			}

			var altitudeAlias = co < 2 ? "sys_position_alt" : "p_alt";
			field = fields.FirstOrDefault(x => x.Alias == altitudeAlias);
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = attachment.Altitude.ToString(CultureInfo.GetCultureInfo("en-GB")),
					FieldVisibleValue =
						attachment.Altitude.ToString(CultureInfo.GetCultureInfo("en-GB"))
				});
			}

			var latitudeAlias = co < 2 ? "sys_position_lat" : "p_lat";
			field = fields.FirstOrDefault(x => x.Alias == latitudeAlias);
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = attachment.Latitude.ToString(CultureInfo.GetCultureInfo("en-GB")),
					FieldVisibleValue =
						attachment.Latitude.ToString(CultureInfo.GetCultureInfo("en-GB"))
				});
			}

			var longitudeAlias = co < 2 ? "sys_position_long" : "p_lon";
			field = fields.FirstOrDefault(x => x.Alias == longitudeAlias);
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = attachment.Longitude.ToString(CultureInfo.GetCultureInfo("en-GB")),
					FieldVisibleValue =
						attachment.Longitude.ToString(CultureInfo.GetCultureInfo("en-GB"))
				});
			}

			field = fields.FirstOrDefault(x => x.Alias == "sys_exif_data");
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = attachment.ExifData,
					FieldVisibleValue = attachment.ExifData
				});
			}

			// The field link is written only when the attachment names a positive field id.
			if (attachment.FieldId > 0)
			{
				field = fields.FirstOrDefault(x => x.Alias == "field");
				if (field != null)
				{
					result.Add(new CustomFieldValueHolder
					{
						DynParamId = field.Id,
						FieldAlias = field.Alias,
						FieldType = field.FieldType,
						FieldValue = $"{attachment.FieldId}",
						FieldVisibleValue = $"{attachment.FieldId}"
					});
				}
			}

			field = fields.FirstOrDefault(x => x.Alias == "target_record");
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = $"{objectId}/{instanceId}",
					FieldVisibleValue = $"{objectId}/{instanceId}"
				});
			}

			field = fields.FirstOrDefault(x => x.Alias == "created_at");
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = attachment.CreatedAt.ToZenralixFormatString(),
					FieldVisibleValue = attachment.CreatedAt.ToZenralixFormatString()
				});
			}

			field = fields.FirstOrDefault(x => x.Alias == "created_by");
			if (field != null)
			{
				result.Add(new CustomFieldValueHolder
				{
					DynParamId = field.Id,
					FieldAlias = field.Alias,
					FieldType = field.FieldType,
					FieldValue = attachment.CreatedBy,
					FieldVisibleValue = attachment.CreatedBy
				});
			}

			return result;
		}

		private void SetValue(IJsFieldData field, object val)
		{
			if (field.type == CustomFieldType.DataFromTable)
			{
				return;
			}

			// The value is checked as a string; null or empty passes without checking.
			var (ableToChangeValue, errorMessage) = CheckValue(field, $"{val}");

			if (!ableToChangeValue)
			{
				// Alerts and then throws, so the value is not stored.
				Alert?.Invoke(errorMessage, AlertType.Error);
				throw new ArgumentException(errorMessage);
			}

			// The callback receives the current value and the computed new one; returning false
			// discards the change without an error.
			if (ExecuteOnChangeCallbacks(
					field.id,
					field.value,
					_fieldsCalculationHelper.CalculateValueObj(field.coId,
						field.id, val, field)))
			{
				_fieldsCalculationHelper.SetValue(objectId, field, val);
			}
		}

		private Tuple<bool, string> CheckValue(IJsFieldData fieldData, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return Tuple.Create(true, string.Empty);
			}
			ICustomField field;
			
			// Only Text, Decimal and Integer values are checked against field metadata; other
			// types, or a field missing from metadata, pass.
			switch (fieldData.type)
			{
				case CustomFieldType.Text:
					field =
						GetCustomFieldBy(fieldData.alias, fieldData.coId);
					if (field != null)
					{
						return _fieldValueValidator.CheckTextValue(value, field.GetMaxLength());
					}
					
					break;
				case CustomFieldType.Decimal:
					field = GetCustomFieldBy(fieldData.alias, fieldData.coId);
					if (field != null)
					{
						return _fieldValueValidator.CheckFloatValue(value, field.GetMinValue(),
							field.GetMaxValue(), GetFloatSubType(fieldData.subType));
					}

					break;
				case CustomFieldType.Integer:
					field = GetCustomFieldBy(fieldData.alias, fieldData.coId);

					if (field != null)
					{
						return _fieldValueValidator.CheckIntegerValue(value,
							field.GetMinValue(), field.GetMaxValue(),
							GetIntSubtype(fieldData.subType));
					}

					break;
			}

			return Tuple.Create(true, string.Empty);
		}

		private static CustomFieldFloatType GetFloatSubType(object subtypeObj)
		{
			// Falls back to NonNegative when the subtype is not a float subtype.
			return subtypeObj is CustomFieldFloatType floatType ? floatType : CustomFieldFloatType.NonNegative;
		}

		private static CustomFieldIntegerType GetIntSubtype(object subtypeObj)
		{
			// Falls back to Positive when the subtype is not an integer subtype.
			return subtypeObj is CustomFieldIntegerType intType ? intType : CustomFieldIntegerType.Positive;
		}

		private IList<CustomFieldValueHolder> PrepareCustomFields()
		{
			if (fields == null || fields.Length == 0)
			{
				return new List<CustomFieldValueHolder>();
			}

			// DateTime values use "yyyy-MM-dd HH:mm:ss zzz" with en-GB. int[] and string[] are
			// comma-joined, e.g. {3,7} gives "3,7". Other values use ToString, and null stays
			// null. A null visible value becomes "".
			return fields.Select(field =>
			{
				var customFieldValueHolder = new CustomFieldValueHolder
				{
					DynParamId = field.id,
					FieldAlias = field.alias,
					FieldType = field.type,
					FieldValue = field.type switch
					{
						CustomFieldType.DateTime when field.value is DateTime dateTimeValue => dateTimeValue.ToString(
							"yyyy-MM-dd HH:mm:ss zzz", CultureInfo.GetCultureInfo("en-GB")),
						_ => field.value is int[] intValue ? string.Join(",", intValue) :
							field.value is string[] strValue ? string.Join(",", strValue) : field.value?.ToString()
					},
					FieldVisibleValue = field.visibleValue?.ToString() ?? string.Empty
				};

				return customFieldValueHolder;
			}).ToList();
		}

		private ICustomField GetCustomFieldBy(string alias, int coId)
		{
			return _fieldCacheLogic.GetFieldsBy(coId).FirstOrDefault(x => object.Equals(x.Alias, alias));
		}

		private ICustomField GetCustomFieldBy(int id, int coId)
		{
			return _fieldCacheLogic.GetFieldsBy(coId).FirstOrDefault(x => x.Id == id);
		}

		private CustomInstance GetCustomInstanceBy(int coId, int ciId)
		{
			var instance = _instanceController.GetInstanceBy(coId, ciId);

			if (instance != null)
			{
				return instance;
			}

			// Syncs just this id, as a one-element list, and re-reads; the result may still be
			// null.
			_instanceController.SyncInstancesForSync(ciId.ToList(), coId, GetRecordsLimit());

			return _instanceController.GetInstanceBy(coId, ciId);
		}

		private int GetRecordsLimit()
		{
			// 15 when settings are unavailable or the limit is unset.
			return _remoteSettingController.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;
		}

		private bool ExecuteOnSubmitScript()
		{
			var rules = _customUiRuleController.GetEntriesBy(objectId);

			// With no cached rules, syncs the rules once and reads again.
			if (rules.Count == 0)
			{
				_customUiRuleController.SyncForCoBySync(objectId);
				rules = _customUiRuleController.GetEntriesBy(objectId);
			}

			foreach (var rule in rules)
			{
				// Only on_submit rules run; the first false result stops the rest. No rules means
				// true.
				if (rule.Event != "on_submit")
				{
					continue;
				}

				var script = rule.Script.GetShieldScript();
				var result = _js.CalculateFunction(script);

				if (!result)
				{
					return false;
				}
			}

			return true;
		}

		private void AddSaveException(string errorMessage)
		{
			// Blank messages are replaced with "Unknown error", so every failure leaves a visible
			// entry.
			var errorMsg = string.IsNullOrWhiteSpace(errorMessage) ? "Unknown error" : errorMessage;
			_saveExceptions.Add(errorMsg);
		}

		private void SubmitInstanceSync(CustomInstance customInstance)
		{
			var result = CreateOrUpdateInstanceSync(customInstance);

			// Skipped counts as success and records no error.
			if (result.Status != ResourceAccess.Success && result.Status != ResourceAccess.Skipped)
			{
				AddSaveException(result.ErrorMessage);
			}
		}

		private ResourceOperationResult CreateOrUpdateInstanceSync(CustomInstance customInstance)
		{
			// Updates only when Id is non-negative and the record is Inserted; otherwise creates.
			// For example, Id -4 or Id 10 with Inserted false both create.
			return customInstance.Id >= 0 && customInstance.Inserted
				? _instanceController.UpdateInstanceSync(customInstance)
				: _instanceController.CreateInstanceSync(customInstance);
		}

		private void UpdateFields(Dictionary<string, object> inputParams)
		{
			foreach (var key in (inputParams ?? new Dictionary<string, object>()).Keys)
			{
				var field = fields?.FirstOrDefault(x => object.Equals(x.alias, key));
				object inputValue = null;
				if (inputParams?.TryGetValue(key, out inputValue) == false)
				{
					continue;
				}

				// Keys with no matching in-memory field are ignored.
				if (field == null)
				{
					continue;
				}

				var fieldFromDi = GetCustomFieldBy(key, objectId);
				// Value and visible value are both recomputed from the field metadata and the
				// input, replacing the old ones.
				field.value = _fieldsCalculationHelper.CalculateValueObj(fieldFromDi, inputValue, field);
				field.visibleValue = _fieldsCalculationHelper.CalculateVisibleValue(
					fieldFromDi,
					inputValue,
					field);
			}
		}

		private int GetAttachmentCustomObjectId()
		{
			return _objectController.GetCustomObjectBy("attachment")?.Id ?? FakeId;
		}

		private CustomAttachment GetCustomAttachment(IJsInstanceWrapper attachmentInstance)
		{
			var instance =
				_instanceController.GetInstanceBy(attachmentInstance.parentObjectId,
					attachmentInstance.parentInstanceId);
			// The attachment entry is looked up on the wrapper's parent record by its instance id;
			// null when the parent or the entry is missing.
			return instance?.Attachments?.FirstOrDefault(x => x.Id == attachmentInstance.instanceId);
		}

		private void CheckFieldsUnsafe()
		{
			foreach (var field in fields)
			{
				if (!IsFieldValid(field))
				{
					AddSaveException($"{field.alias} can`t be blank");
				}

				// Only non-empty values are checked, and each failed check adds its own message.
				if (field.value != null && !string.IsNullOrEmpty($"{field.value}"))
				{
					var isFieldValid = _fieldsCalculationHelper.CheckValue(
						GetCustomFieldBy(field.id, objectId),
						field.value, out var errorMessage);

					if (!isFieldValid)
					{
						AddSaveException(errorMessage);
					}
				}
			}
		}

		private bool IsFieldValid(IJsFieldData field)
		{
			// Non-required fields are always valid. A required field needs a non-empty string
			// form, and null counts as empty.
			return !field.isRequired || !string.IsNullOrEmpty($"{field.value}");
		}

		private float GetCoEngine()
		{
			try
			{
				return _remoteSettingController.GetRemoteSettings().CoEngine;
			}
			catch (Exception)
			{
				// Any failure reading settings, including null settings, gives 1, which selects
				// the older engine branches.
				return 1;
			}
		}

		private LastDbOperation GetLastDbOperation()
		{
			var instance = _instanceController.GetInstanceBy(objectId, instanceId);
			var lastDbOp = GetLastDbOperationBy(instance);

			// && binds tighter than ||. A stored record with Inserted false gives Inserted. Id -2
			// with no record gives Empty, so Inserted. Id 7 with no record gives Updated.
			if (instance?.Inserted == false || instanceId <= 0 && lastDbOp == LastDbOperation.EnumEmpty)
			{
				return LastDbOperation.EnumInserted;
			}
			else
			{
				return LastDbOperation.EnumUpdated;
			}
		}

		private LastDbOperation GetLastDbOperationBy(CustomInstance instance)
		{
			if (instance == null)
			{
				return LastDbOperation.EnumEmpty;
			}

			var lastDbOperationField =
				_fieldCacheLogic.GetFieldsBy(objectId)?.FirstOrDefault(x => x.Alias.Equals("__last_db_op"));

			if (lastDbOperationField == null)
			{
				return LastDbOperation.EnumEmpty;
			}

			// The stored parameter is matched by field id or by alias.
			var attributeParam = instance.DynamicParams?.FirstOrDefault(x =>
				x.Id == lastDbOperationField.Id || object.Equals(x.Alias, lastDbOperationField.Alias));

			if (attributeParam == null)
			{
				return LastDbOperation.EnumEmpty;
			}

			// The parsed value is cast to byte; values not defined in the enum fall back to Empty.
			var value = (byte)attributeParam.Value.ToNumeric();

			return Enum.IsDefined(typeof(LastDbOperation), value) ? (LastDbOperation)value : LastDbOperation.EnumEmpty;
		}

		private bool ExecuteOnChangeCallbacks(int fieldId, object oldValue, object newValue)
		{
			try
			{
				// No callback, or a null result, allows the change. Exceptions are logged and also
				// allow it.
				var result = GetChangeValueCallback?.Invoke(fieldId)?.Invoke(oldValue, newValue);

				return result ?? true;
			}
			catch (Exception ex)
			{
				Logger.Error($"ExecuteOnChangeCallbacks(fieldId: {fieldId}) throw {ex.Message} {ex.StackTrace}", ex);
			}

			return true;
		}
	}
}
