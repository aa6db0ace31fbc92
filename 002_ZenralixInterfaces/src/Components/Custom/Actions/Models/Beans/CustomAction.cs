/*
 * Describes one custom action as received in JSON: its name, alias, scripts and condition, display
 * order, hot-button settings, field ids, options, and the view modes and types it applies to. Type
 * and icon travel as strings. After deserialization they are turned into enum fields, and before
 * serialization the strings are rebuilt from those enums. Every public setter throws, so values
 * come from deserialization or from subclasses writing the protected fields. The alias decides
 * whether the action is a system create, update or delete.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans
{
    [DataContract]
    public class CustomAction : CustomResource
    {
        #region Key Names

        private const string KeyName = "name";
        private const string KeyAlias = "alias";
        private const string KeyClientHotButton = "client_hot_button";

        private const string KeyHotButtonOptions = "hot_button_options";
        private const string KeyOrder = "order";
        private const string KeyDrawableId = "drawable_id";
        private const string KeyScript = "script";
        private const string KeyCondition = "condition";

        private const string KeyType = "type";
        private const string KeyClientOnly = "client_only";
        private const string KeyFieldIds = "field_ids";
        private const string KeyIcon = "icon";
        private const string KeyMobileClientScript = "mobile_client_script";
        private const string KeyPortalScript = "portal_script";
        private const string KeyResponseScript = "response_script";
        private const string KeyOptions = "options";
        private const string KeyViewMode = "view_mode";
        private const string KeyViewType = "view_type";

        /// <summary>
        /// IsCreate, IsUpdate and IsDelete compare the alias with the first three of these aliases,
        /// and together those three make up IsSubmit.
        /// </summary>
        public const string AliasSysCreate = "sysdef_create";
        public const string AliasSysUpdate = "sysdef_update";
        public const string AliasSysDelete = "sysdef_delete";
        public const string AliasSysAttachments = "sysdef_attachments";
    #endregion

    #region Members

    [DataMember(Name = KeyName)] 
    protected string _name;

    [DataMember(Name = KeyAlias)] 
    protected string _alias;

    [DataMember(Name = KeyClientHotButton)] 
    protected bool _clientHotButton;

    [DataMember(Name = KeyHotButtonOptions)]
    protected HotButtonOptions _clientHotButtonOptions;

    /// <summary>
    /// Order reads a null value here as 0.
    /// </summary>
    [DataMember(Name = KeyOrder)]
    protected int? _order;

    /// <summary>
    /// Stored under the "drawable_id" key but exposed as ExternalId.
    /// </summary>
    [DataMember(Name = KeyDrawableId)]
    protected int _externalId;
    
    [DataMember(Name = KeyScript)]
    protected string _script;

    [DataMember(Name = KeyMobileClientScript)]
    protected string _mobileClientScript;

    [DataMember(Name = KeyPortalScript)]
    protected string _portalScript;

    [DataMember(Name = KeyResponseScript)]
    protected string _responseScript;

    [DataMember(Name = KeyCondition)]
    protected string _condition;

    /// <summary>
    /// Only the string form is serialized. _actionType is never written directly, and it stays in
    /// step with the string only through the two serialization callbacks.
    /// </summary>
    [DataMember(Name = KeyType)]
    private string _actionTypeStr;
    protected CustomActionType _actionType;

    [DataMember(Name = KeyClientOnly)] 
    protected bool _clientOnly;

    [DataMember(Name = KeyFieldIds)]
    protected IList<int> _fieldIds;
    
    /// <summary>
    /// Same split as the type: _iconStr is what the JSON holds, and _icon is filled from it after
    /// deserialization.
    /// </summary>
    [DataMember(Name = KeyIcon)]
    private string _iconStr;
    protected CustomActionIcon _icon;

    [DataMember(Name = KeyOptions)] 
    protected CustomActionOptions _options;

    [DataMember(Name = KeyViewMode)] 
    protected CustomActionViewMode _viewMode;

    [DataMember(Name = KeyViewType)] 
    protected CustomActionViewType _viewType;
    #endregion

    #region Properties

    #region Action script

      /// <summary>
      /// As with every property of this class, the setter throws InvalidOperationException, so
      /// assigning through the property always fails.
      /// </summary>
      public string Condition
      {
        get { return _condition; }
        set { throw new InvalidOperationException(); }
      }
      public string Script
      {
        get { return _script; }
        set { throw new InvalidOperationException(); }
      }
      public string MobileClientScript
      {
        get { return _mobileClientScript; }
        set { throw new InvalidOperationException(); }
      }
      public string PortalScript
      {
        get { return _portalScript; }
        set { throw new InvalidOperationException(); }
      }
      public string ResponseScript
      {
        get { return _responseScript; }
        set { throw new InvalidOperationException(); }
      }
    #endregion

    #region For RelatedCoView
    public int Order
    {
      get { return _order.GetValueOrDefault(0); }
      set { throw new InvalidOperationException(); }
    }

    public string Alias
    {
      get { return _alias; }
      set { throw new InvalidOperationException(); }
    }

    public bool ClientHotButton
    {
      get { return _clientHotButton; }
      set { throw new InvalidOperationException(); }
    }

    public HotButtonOptions ClientHotButtonOptions
    {
      get { return _clientHotButtonOptions; }
      set { throw new InvalidOperationException(); }
    }
    #endregion


    public string Name
    {
      get { return _name; }
      set { throw new InvalidOperationException(); }
    }

    public CustomActionType ActionType
    {
      get { return _actionType; }
      set { throw new InvalidOperationException(); }
    }


    public int ExternalId
    {
      get { return _externalId; }
      set { throw new InvalidOperationException(); }
    }

    public bool ClientOnly
    {
      get { return _clientOnly; }
      set { throw new InvalidOperationException(); }
    }

    public IList<int> FieldIds
    {
      get { return _fieldIds; }
      set { throw new InvalidOperationException(); }
    }

    public CustomActionIcon Icon
    {
      get { return _icon; }
      set { throw new InvalidOperationException(); }
    }

    public CustomActionOptions Options
    {
      get { return _options; }
      set { throw new InvalidOperationException(); }
    }

    public CustomActionViewMode ViewMode
    {
      get { return _viewMode; }
      set { throw new InvalidOperationException(); }
    }

    public CustomActionViewType ViewType
    {
      get { return _viewType; }
      set { throw new InvalidOperationException(); }
    }
    #endregion

    /// <summary>
    /// Runs once the members are filled in. Any exception from the conversion is caught and
    /// replaced by CustomActionType.Unknown, so an odd type string does not fail the whole object.
    /// </summary>
    [OnDeserialized]
    private void OnDeserializing(StreamingContext context)
    {
      try
      {
        _actionType = _actionTypeStr.GetValueFromDescription<CustomActionType>();
      }
      catch (Exception)
      {
        _actionType = CustomActionType.Unknown;
      }
      try
      {
        // The icon gets the same fallback: a failed conversion leaves CustomActionIcon.None.
        _icon = _iconStr.GetValueFromDescription<CustomActionIcon>();
      }
      catch (Exception)
      {
        _icon = CustomActionIcon.None;
      }
    }

    /// <summary>
    /// Rewrites both string fields from the enums just before writing, so changes a subclass makes
    /// to _actionType or _icon show up in the output. A null description is written as "unknown"
    /// for the type and as an empty string for the icon.
    /// </summary>
    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
      _actionTypeStr = _actionType.GetDescription() ?? "unknown";
      _iconStr = _icon.GetDescription() ?? string.Empty;
    }

    /// <summary>
    /// The attachments alias is not part of this check, so an action with alias
    /// "sysdef_attachments" returns false.
    /// </summary>
    public bool IsSubmit()
    {
      return IsCreate() || IsUpdate() || IsDelete();
    }

    public bool IsCreate()
    {
      // Equals is called on the constant rather than on _alias, so a null alias gives false
      // instead of throwing.
      return AliasSysCreate.Equals(_alias);
    }

    public bool IsUpdate()
    {
      return AliasSysUpdate.Equals(_alias);
    }

    public bool IsDelete()
    {
      return AliasSysDelete.Equals(_alias);
    }
  }
}
