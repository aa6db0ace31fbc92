/*
 * Holds the MC exec setting. It is read from the "exec" key as a string and turned into an MCExec
 * after deserialization; the property setter throws, so the value comes only from JSON.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans
{
  [DataContract]
  public class CustomActionMCOptions
  {
    private const string KeyExec = "exec";
    [DataMember(Name = KeyExec)]
    private string _execStr;
    private MCExec _exec;

    public MCExec Exec
    {
      get { return _exec; }
      set { throw new InvalidOperationException(); }
    }

    [OnDeserialized]
    private void OnDeserializing(StreamingContext context)
    {
      // Matching is exact and case-sensitive: "on" maps to On and "only" to Only, while null, "ON"
      // or any other string becomes Off.
      switch (_execStr)
      {
        case "on": _exec = MCExec.On; return;
        case "only": _exec = MCExec.Only; return;
        default: _exec = MCExec.Off; return;
      }
    }

    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
      _execStr = _exec.GetDescription() ?? string.Empty;
    }
  }
}
