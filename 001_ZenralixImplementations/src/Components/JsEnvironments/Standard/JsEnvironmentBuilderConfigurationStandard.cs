/*
 * Holds the settings a JS environment builder reads: the custom object id, the created view id,
 * the UI type, the UI object and a set of host callbacks for alerts, prompts, dialogs, map access,
 * coordinates and field-change hooks. Each setter stores its argument and returns the same
 * instance, so calls can be chained in any order and a later call overwrites an earlier one. Every
 * callback starts with a default that does nothing or returns a fixed value (false, null, "normal"
 * or an empty coordinate object), and several defaults log the call, so a builder that skips a
 * setter still gets a callable delegate. UiObject has no default and stays null until one of the
 * three UI setters runs.
 */
using Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard;

public class JsEnvironmentBuilderConfigurationStandard: IJsEnvironmentBuilderConfiguration
{
    /// <summary>
    /// These three dependencies are only passed on to JSUiFormObject or JSUiViewObject when
    /// SetFormUiObject or SetViewUiObject builds a UI object.
    /// </summary>
    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomViewController _viewController;
    private readonly JsFieldWrapperCreator _fieldWrapperCreator;
    
    #region Fields
    
    #region Provided by the IJsEnvironmentBuilderConfiguration interface

    /// <summary>
    /// -1 marks an id that no setter has assigned yet; CreatedViewId uses the same marker.
    /// </summary>
    public int CoId
    {
        get;
        private set;
    } = -1;

    public int CreatedViewId
    {
        get;
        private set;
    } = -1;

    /// <summary>
    /// Null until SetFormUiObject, SetViewUiObject or SetUiObject is called, unlike the delegate
    /// properties, which all start non-null.
    /// </summary>
    public IJsUiObject UiObject
    {
        get;
        private set;
    }
    
    public string UiType
    {
        get;
        private set;
    } = "";
    
    /// <summary>
    /// The default discards both the message and the alert type without logging.
    /// </summary>
    public Action<string, AlertType> Alert
    {
        get;
        private set;
    } = (message, type) => { };
    
    /// <summary>
    /// The method group NullFunc is resolved by the delegate type, so this binds the (string,
    /// object) overload, which logs both arguments and returns null.
    /// </summary>
    public Func<string, object, object> Prompt
    {
        get;
        private set;
    } = NullFunc;
    
    /// <summary>
    /// Binds the NullFunc(string) overload, so an unset Confirm logs the text and answers false.
    /// </summary>
    public Func<string, bool> Confirm
    {
        get;
        private set;
    } = NullFunc;
    
    /// <summary>
    /// Binds the parameterless NullFunc, which hands back a new JsCoordinatesNullClass on each call
    /// rather than null.
    /// </summary>
    public Func<IJsCoordinates> GetAccurateCoordinates
    {
        get;
        private set;
    } = NullFunc;
    
    /// <summary>
    /// Unlike the NullFunc defaults, this one and the lambdas below return their fixed value
    /// without writing to the log.
    /// </summary>
    public Func<string, string> QrBarcodeScannerFunc
    {
        get;
        private set;
    } = str => null;
    
    public Func<int, int, bool> SignatureFunc
    {
        get;
        private set;
    } = (coId, recordId) => false;
    
    public Func<string, string, IList<KeyValuePair<string, object>>, object> OpenListDialogFunc
    {
        get;
        private set;
    }  = (title, subtitle, items) => null;
    
    public Func<IList<ICustomFieldReferenceData>, IdsPair> OpenPickRecordDialogFunc
    {
        get;
        private set;
    }  = (data) => null;
    
    /// <summary>
    /// Binds the (double, double, string) overload, which logs the coordinates and message and then
    /// returns an empty coordinate object.
    /// </summary>
    public Func<double, double, string, IJsCoordinates> AskActualCoordinates
    {
        get;
        private set;
    } = NullFunc;
    
    public Func<IJsCoordinates> GetMapViewCoordinates
    {
        get;
        private set;
    } = NullFunc;
    
    /// <summary>
    /// An unset map-mode getter reports "normal" instead of null or an empty string.
    /// </summary>
    public Func<string> GetMapMode
    {
        get;
        private set;
    } = () => "normal";
    
    public Func<int, int, CustomInstance, CustomActionResult> OpenFormAndWaitResultFunc
    {
        get;
        private set;
    } = (coId, ciId, instance) => null;
    
    /// <summary>
    /// Binds the NullAction(string) overload, which logs the requested mode at Debug level.
    /// </summary>
    public Action<string> SetMapMode
    {
        get;
        private set;
    } = NullAction;
    
    public Action<int, int, IList<KeyValuePair<string, object>>, string> CreateOnView
    {
        get;
        private set;
    } = (coId, viewId, values, formMode) => { };
    
    public Action<int, int, int, IList<KeyValuePair<string, object>>> OpenRecord
    {
        get;
        private set;
    } = (coId, ciId, viewId, fields) => { };
    
    public Action CloseFormOnMap
    {
        get;
        private set;
    } = () => { };
    
    public Action<int> OnFieldChange
    {
        get;
        private set;
    } = id => { };
    
    public Action<int, Func<object, object, bool>> OnAddChangeValueCallback
    {
        get;
        private set;
    } = (fieldId, callback) => { };
    
    /// <summary>
    /// The default yields null for every field id, so no change callback is ever found until a real
    /// lookup is set.
    /// </summary>
    public Func<int, Func<object, object, bool>> GetChangeValueCallback
    {
        get;
        private set;
    } = fieldId => null;
    
    public Action<int> OnFieldAttachmentActiveChange
    {
        get;
        private set;
    } = id => { };
    
    public Action<int> OnFieldCommentActiveChange
    {
        get;
        private set;
    } = id => { };
    
    /// <summary>
    /// Binds the parameterless NullAction, which logs at Trace level while the other null functions
    /// log at Debug.
    /// </summary>
    public Action OnClientBack
    {
        get;
        private set;
    } = NullAction;
    
    #endregion

    #endregion

    /// <summary>
    /// A single static logger is shared by all instances and is used only by the null functions
    /// below.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsEnvironmentBuilderConfigurationStandard>();

    public JsEnvironmentBuilderConfigurationStandard(ICustomInstanceController instanceController, ICustomViewController viewController, JsFieldWrapperCreator fieldWrapperCreator)
    {
        _instanceController = instanceController;
        _viewController = viewController;
        _fieldWrapperCreator = fieldWrapperCreator;
    }
    
    /// <summary>
    /// No setter validates its argument: passing null stores null and replaces the logging default,
    /// and the returned instance is always this one.
    /// </summary>
    public IJsEnvironmentBuilderConfiguration SetCustomObjectId(int coId)
    {
        CoId = coId;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetCreatedViewId(int viewId)
    {
        CreatedViewId = viewId;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetAlert(Action<string, AlertType> action)
    {
        Alert = action;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetPrompt(Func<string, object, object> function)
    {
        Prompt = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetConfirm(Func<string, bool> function)
    {
        Confirm = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetGetAccurateCoordinates(Func<IJsCoordinates> function)
    {
        GetAccurateCoordinates = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetQrBarcodeScannerFunc(Func<string, string> function)
    {
        QrBarcodeScannerFunc = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetSignatureFunc(Func<int, int, bool> function)
    {
        SignatureFunc = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetOpenListDialogFunc(Func<string, string, IList<KeyValuePair<string, object>> , object> function)
    {
        OpenListDialogFunc = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetOpenPickRecordDialogFunc(Func<IList<ICustomFieldReferenceData>, IdsPair> func)
    {
        OpenPickRecordDialogFunc = func;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetAskActualCoordinates(Func<double, double, string, IJsCoordinates> function)
    {
        AskActualCoordinates = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetGetMapViewCoordinates(Func<IJsCoordinates> function)
    {
        GetMapViewCoordinates = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetGetMapMode(Func<string> function)
    {
        GetMapMode = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetOpenFormAndWaitResultFunc(Func<int, int, CustomInstance, CustomActionResult> function)
    {
        OpenFormAndWaitResultFunc = function;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetSetMapMode(Action<string> action)
    {
        SetMapMode = action;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetCreateOnView(Action<int, int, IList<KeyValuePair<string, object>>, string> action)
    {
        CreateOnView = action;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetOpenRecord(Action<int, int, int, IList<KeyValuePair<string, object>>> action)
    {
        OpenRecord = action;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetCloseFormOnMap(Action action)
    {
        CloseFormOnMap = action;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetOnFieldChange(Action<int> action)
    {
        OnFieldChange = action;
        return this;
    }
    
    /// <summary>
    /// This setter assigns the OnAddChangeValueCallback property, whose name differs from the
    /// setter's.
    /// </summary>
    public IJsEnvironmentBuilderConfiguration SetOnAddFieldChangeCallback(Action<int, Func<object, object, bool>> action)
    {
        OnAddChangeValueCallback = action;
        return this;
    }
    
    /// <summary>
    /// This setter assigns the GetChangeValueCallback property, which is the lookup side of the
    /// callbacks added through OnAddChangeValueCallback.
    /// </summary>
    public IJsEnvironmentBuilderConfiguration SetGetFieldChangeCallback(Func<int, Func<object, object, bool>> func)
    {
        GetChangeValueCallback = func;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetOnFieldAttachmentActiveChange(Action<int> action)
    {
        OnFieldAttachmentActiveChange = action;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetOnFieldCommentActiveChange(Action<int> action)
    {
        OnFieldCommentActiveChange = action;
        return this;
    }
    
    public IJsEnvironmentBuilderConfiguration SetOnClientBack(Action action)
    {
        OnClientBack = action;
        return this;
    }
    
    /// <summary>
    /// UiType is stored as given; its "" default remains only when this setter is never called.
    /// </summary>
    public IJsEnvironmentBuilderConfiguration SetUiType(string uiType)
    {
        UiType = uiType;
        return this;
    }
    
    /// <summary>
    /// Each call builds a new form object from the constructor's controllers and the given ids,
    /// replacing any UiObject set earlier.
    /// </summary>
    public IJsEnvironmentBuilderConfiguration SetFormUiObject(int coId, int parentCoId, int parentCiId, int viewId, int formId)
    {
        UiObject = new JSUiFormObject(_instanceController, _viewController, _fieldWrapperCreator, coId, parentCoId, parentCiId, viewId, formId);
        return this;
    }

    /// <summary>
    /// The view object gets its related field before it is published through UiObject, so no reader
    /// sees it with that step still pending.
    /// </summary>
    public IJsEnvironmentBuilderConfiguration SetViewUiObject(int coId, int parentCoId, int parentCiId, int viewId,
        CustomActionViewMode viewMode, IJsFieldData relatedField)
    {
        var uiObject = new JSUiViewObject(_instanceController, _viewController, _fieldWrapperCreator, coId, parentCoId, parentCiId, viewId, viewMode);
        uiObject.SetRelatedField(relatedField);
        UiObject = uiObject;
        return this;
    }
    
    /// <summary>
    /// Stores the caller's object as is, bypassing the controllers and field wrapper creator held
    /// by this instance.
    /// </summary>
    public IJsEnvironmentBuilderConfiguration SetUiObject(IJsUiObject uiObject)
    {
        UiObject = uiObject;
        return this;
    }

    #region Null Functions
    /// <summary>
    /// These overloads serve as the default delegates above; C# picks the one whose signature
    /// matches each property's delegate type.
    /// </summary>
    private static void NullAction()
    {
        Logger.Trace("Null Action without params");
    }
    private static void NullAction(string param)
    {
        Logger.Debug($"NullAction with param: {param}");
    }

    /// <summary>
    /// This is Confirm's default: it logs the text at Debug level and answers false.
    /// </summary>
    private static bool NullFunc(string param)
    {
        Logger.Debug($"NullFunc with param: {param}");
        return false;
    }
    
    /// <summary>
    /// The nullable object? return fits Func&lt;string, object, object&gt;, and this is what an
    /// unset Prompt returns: always null.
    /// </summary>
    private static object? NullFunc(string param1, object param2)
    {
        Logger.Debug($"NullFunc with params: [{param1}] and [{param2}]");
        return null;
    }
    
    /// <summary>
    /// A fresh empty coordinate object is returned on every call, so callers do not share one
    /// instance between calls.
    /// </summary>
    private static IJsCoordinates NullFunc()
    {
        Logger.Debug("NullFunc with no params, returning IJsCoordinates");
        return new JsCoordinatesNullClass();
    }

    private static IJsCoordinates NullFunc(double latitude, double longitude, string message)
    {
        Logger.Debug($"NullFunc with params: [{latitude}, {longitude}] and [{message}]");
        return new JsCoordinatesNullClass();
    }

    /// <summary>
    /// The numeric properties have no initialiser or setter, so they stay at 0; for example
    /// getLat() and getLong() give 0, and getRssi() gives 0. type and cellData are empty strings,
    /// so none of the getters returns null.
    /// </summary>
    private class JsCoordinatesNullClass : IJsCoordinates
    {
        public double longitude { get; }
        public double latitude { get; }
        public double altitude { get; }
        public double accuracy { get; }
        public int rssi { get; }
        public double getLat() => latitude;
        public double getLong() => longitude;
        public double getAlt() => altitude;
        public int getRssi() => rssi;
        public string getCellData() => cellData;
        public string type { get; } = "";
        public string cellData { get; } = "";
    }
    #endregion
}
