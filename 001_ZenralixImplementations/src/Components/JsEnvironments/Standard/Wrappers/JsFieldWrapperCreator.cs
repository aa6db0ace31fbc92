/*
 * Builds JsFieldWrapper instances that share one set of controllers, helper and validator, and
 * hands each the callbacks stored by SetActions. The callbacks are read when Create runs, so
 * SetActions must come before Create for the host to be notified. Wrappers created earlier keep
 * whatever callbacks, possibly null, they were given.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using System;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsFieldWrapperCreator
{
    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomFieldController _fieldController;
    private readonly FieldsCalculationHelper _fieldsCalculationHelper;
    private readonly IFieldValueValidator _fieldValueValidator;
    /// <summary>
    /// Null until SetActions runs. The wrappers tolerate null by invoking with the null-conditional
    /// operator.
    /// </summary>
    private Action<int> OnChangeValue { get; set; }
    private Action<int, Func<object, object, bool>> OnAddChangeValueCallback { get; set; }
    private Func<int, Func<object, object, bool>> GetChangeValueCallback { get; set; }
    private Action<int> OnAttachmentActiveChange { get; set; }
    private Action<int> OnCommentActiveChange { get; set; }

    public JsFieldWrapperCreator(
        ICustomInstanceController instanceController, 
        ICustomFieldController fieldController, 
        FieldsCalculationHelper fieldsCalculationHelper, 
        IFieldValueValidator fieldValueValidator
        )
    {
        _instanceController = instanceController;
        _fieldController = fieldController;
        _fieldsCalculationHelper = fieldsCalculationHelper;
        _fieldValueValidator = fieldValueValidator;
    }

    /// <summary>
    /// Builds a new wrapper on each call with no caching, so two calls for the same field data give
    /// separate objects.
    /// </summary>
    public IJsFieldWrapper Create(IJsFieldData fieldData)
    {
        return new JsFieldWrapper(_instanceController, _fieldController, _fieldsCalculationHelper, _fieldValueValidator, fieldData, OnChangeValue, OnAddChangeValueCallback, GetChangeValueCallback, OnAttachmentActiveChange, OnCommentActiveChange);
    }

    /// <summary>
    /// Replaces all five callbacks at once. A null argument disables that notification only for
    /// wrappers created afterwards.
    /// </summary>
    public void SetActions(
        Action<int> onChangeValue,
        Action<int, Func<object, object, bool>> onAddChangeValueCallback,
        Func<int, Func<object, object, bool>> getChangeValueCallback,
        Action<int> onAttachmentActiveChange,
        Action<int> onCommentActiveChange
        )
    {
        OnChangeValue = onChangeValue;
        OnAddChangeValueCallback = onAddChangeValueCallback;
        GetChangeValueCallback = getChangeValueCallback;
        OnAttachmentActiveChange = onAttachmentActiveChange;
        OnCommentActiveChange = onCommentActiveChange;
    }
}
