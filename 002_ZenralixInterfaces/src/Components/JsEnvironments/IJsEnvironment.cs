using System;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Components.JsEnvironments;

/// <summary>
/// One script engine with its context (ctx): the record, its parent, the field, form, view and
/// action that scripts see. Set the context first, then run scripts; Dispose releases the engine.
/// </summary>
public interface IJsEnvironment : IDisposable
{
	/// <summary>
	/// Runs a script; the result is read with GetCompletionValue. Failures are logged, and with
	/// showError a script error is also shown to the user.
	/// </summary>
	void Execute(string script, bool showError = true, bool useNewExecutionContext = true);
	/// <summary>
	/// Runs a script without showing errors; errorMsg is null on success.
	/// </summary>
	void Execute(string script, out string errorMsg);
	/// <summary>
	/// The value of the last script run, converted to a CLR object.
	/// </summary>
	object GetCompletionValue();
	/// <summary>
	/// Reads a global; null when it is missing.
	/// </summary>
	object GetValueFor(string propertyName);
	/// <summary>
	/// Runs a condition script and returns its boolean result. A null or empty script is false;
	/// a script that fails or gives no boolean gives defaultResult.
	/// </summary>
	bool CalculateFunction(string script, bool defaultResult = false, bool showError = true);

	void SetCoId(int coId);
	/// <summary>
	/// Sets the record scripts work on (ctx.instance); a record not stored yet also sets the
	/// action to "create".
	/// </summary>
	void SetInstance(IJsInstanceWrapper instance);
	void SetInstance(int coId, int ciId, int parentCoId, int parentCiId, IJsFieldData[] fields);
	/// <summary>
	/// Loads the stored record coId/ciId as the parent record (ctx.parent).
	/// </summary>
	void SetParent(int coId, int ciId);
	/// <summary>
	/// Sets the parent record (ctx.parent) from data at hand, such as an open form's fields,
	/// instead of loading it; parentCoId and parentCiId are that record's own parent.
	/// </summary>
	void SetParent(int coId, int ciId, int parentCoId, int parentCiId, IJsFieldData[] fields);
	void SetField(IJsFieldData fieldData);
	void SetForm(IJsFormData formData);
	void SetView(IJsViewWrapper view);
	/// <summary>
	/// Sets ctx.form_mode; null leaves it unchanged.
	/// </summary>
	void SetFormMode(string mode);
	/// <summary>
	/// Sets ctx.action, such as "create" or "edit"; null leaves it unchanged.
	/// </summary>
	void SetAction(string action);
	void SetActionRequestParams(InstanceActionExecution requestParams);
	/// <summary>
	/// Assigns a value to a script expression such as "p.ui_params"; a null value is skipped.
	/// </summary>
	void ChangeValueFor(string name, object value);
	/// <summary>
	/// Switches the script's record data to local-only mode.
	/// </summary>
	void OnlyLocally();
	/// <summary>
	/// Silences the log output of scripts, e.g. while many records are evaluated in a row.
	/// </summary>
	void SetLoggingSilent(bool silent);
}
