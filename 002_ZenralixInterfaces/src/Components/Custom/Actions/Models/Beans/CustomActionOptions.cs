/*
 * Groups an action's extra options: the MC settings object under "mc" and a field_related string.
 * Both properties throw on set, so their values come from deserialization or from subclasses;
 * IsExecOnly reads MC through null checks.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans
{
    [DataContract]
    public class CustomActionOptions
    {
      private const string KeyMC = "mc";
      private const string KeyFieldRelated = "field_related";

      #region RestMembers

      [DataMember(Name = KeyMC)]
      protected CustomActionMCOptions _mc;

      /// <summary>
      /// Kept as the raw string from the JSON; nothing here parses it.
      /// </summary>
      [DataMember(Name = KeyFieldRelated)]
      protected string _fieldRelated;
      
      #endregion

      #region Properties

      public CustomActionMCOptions MC
      {
        get { return _mc; }
        set { throw new InvalidOperationException(); }
      }

      public string FieldRelated
      {
        get { return _fieldRelated; }
        set { throw new InvalidOperationException(); }
      }

      #endregion
    }
}
