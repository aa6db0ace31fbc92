using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Components.JsEnvironments;

/// <summary>
/// Settings for one script environment: the model and view it runs for, the UI object scripts see,
/// and the callbacks through which scripts reach the UI. Each Set* method replaces the previous
/// value and returns the same configuration, so calls can be chained; a callback that is never
/// set does nothing visible.
/// </summary>
public interface IJsEnvironmentBuilderConfiguration
{
	/// <summary>
	/// -1 until SetCustomObjectId is called.
	/// </summary>
	int CoId { get; }
	/// <summary>
	/// -1 until SetCreatedViewId is called.
	/// </summary>
	int CreatedViewId { get; }
	/// <summary>
	/// Null until a UI object is set.
	/// </summary>
	IJsUiObject UiObject { get; }
	string UiType { get; }

	Action<string, AlertType> Alert { get; }
	Func<string, object, object> Prompt { get; }
	Func<string, bool> Confirm { get; }
	Func<IJsCoordinates> GetAccurateCoordinates { get; }
	Func<double, double, string, IJsCoordinates> AskActualCoordinates { get; }
	Func<IJsCoordinates> GetMapViewCoordinates { get; }
	Func<string> GetMapMode { get; }
	Action<string> SetMapMode { get; }
	Func<string, string> QrBarcodeScannerFunc { get; }
	Func<int, int, bool> SignatureFunc { get; }
	Func<string, string, IList<KeyValuePair<string, object>>, object> OpenListDialogFunc { get; }
	Func<IList<ICustomFieldReferenceData>, IdsPair> OpenPickRecordDialogFunc { get; }
	Func<int, int, CustomInstance, CustomActionResult> OpenFormAndWaitResultFunc { get; }
	Action<int, int, IList<KeyValuePair<string, object>>, string> CreateOnView { get; }
	Action<int, int, int, IList<KeyValuePair<string, object>>> OpenRecord { get; }
	Action<int> OnFieldChange { get; }
	Action<int, Func<object, object, bool>> OnAddChangeValueCallback { get; }
	Func<int, Func<object, object, bool>> GetChangeValueCallback { get; }
	Action<int> OnFieldAttachmentActiveChange { get; }
	Action<int> OnFieldCommentActiveChange { get; }
	Action OnClientBack { get; }

	IJsEnvironmentBuilderConfiguration SetCustomObjectId(int coId);
	IJsEnvironmentBuilderConfiguration SetCreatedViewId(int viewId);
	IJsEnvironmentBuilderConfiguration SetUiType(string uiType);
	/// <summary>
	/// Sets a form as the UI object, replacing any UI object set before.
	/// </summary>
	IJsEnvironmentBuilderConfiguration SetFormUiObject(int coId, int parentCoId, int parentCiId, int viewId, int formId);
	/// <summary>
	/// Sets a view as the UI object, replacing any UI object set before; relatedField is the
	/// field the view is opened from.
	/// </summary>
	IJsEnvironmentBuilderConfiguration SetViewUiObject(int coId, int parentCoId, int parentCiId, int viewId, CustomActionViewMode viewMode, IJsFieldData relatedField);

	IJsEnvironmentBuilderConfiguration SetAlert(Action<string, AlertType> action);
	IJsEnvironmentBuilderConfiguration SetPrompt(Func<string, object, object> function);
	IJsEnvironmentBuilderConfiguration SetConfirm(Func<string, bool> function);
	IJsEnvironmentBuilderConfiguration SetGetAccurateCoordinates(Func<IJsCoordinates> function);
	IJsEnvironmentBuilderConfiguration SetAskActualCoordinates(Func<double, double, string, IJsCoordinates> function);
	IJsEnvironmentBuilderConfiguration SetGetMapViewCoordinates(Func<IJsCoordinates> function);
	IJsEnvironmentBuilderConfiguration SetGetMapMode(Func<string> function);
	IJsEnvironmentBuilderConfiguration SetSetMapMode(Action<string> action);
	IJsEnvironmentBuilderConfiguration SetQrBarcodeScannerFunc(Func<string, string> function);
	IJsEnvironmentBuilderConfiguration SetSignatureFunc(Func<int, int, bool> function);
	IJsEnvironmentBuilderConfiguration SetOpenListDialogFunc(Func<string, string, IList<KeyValuePair<string, object>>, object> function);
	IJsEnvironmentBuilderConfiguration SetOpenPickRecordDialogFunc(Func<IList<ICustomFieldReferenceData>, IdsPair> func);
	IJsEnvironmentBuilderConfiguration SetOpenFormAndWaitResultFunc(Func<int, int, CustomInstance, CustomActionResult> function);
	IJsEnvironmentBuilderConfiguration SetCreateOnView(Action<int, int, IList<KeyValuePair<string, object>>, string> action);
	IJsEnvironmentBuilderConfiguration SetOpenRecord(Action<int, int, int, IList<KeyValuePair<string, object>>> action);
	IJsEnvironmentBuilderConfiguration SetCloseFormOnMap(Action action);
	IJsEnvironmentBuilderConfiguration SetOnFieldChange(Action<int> action);
	IJsEnvironmentBuilderConfiguration SetOnAddFieldChangeCallback(Action<int, Func<object, object, bool>> action);
	IJsEnvironmentBuilderConfiguration SetGetFieldChangeCallback(Func<int, Func<object, object, bool>> func);
	IJsEnvironmentBuilderConfiguration SetOnFieldAttachmentActiveChange(Action<int> action);
	IJsEnvironmentBuilderConfiguration SetOnFieldCommentActiveChange(Action<int> action);
	IJsEnvironmentBuilderConfiguration SetOnClientBack(Action action);
}
