/*
 * Read-only shape of one journal entry: text, a DateTime and a JournalDynamicParamUser.
 * ICustomInstanceDao reads and writes lists of these per coId, ciId and fieldId.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    public interface IJournalDynamicParam
    {
        [DataMember(Name = "text")]
        string Text { get; }
        
        [DataMember(Name = "date")]
        DateTime Date { get; }
        
        [DataMember(Name = "user")]
        JournalDynamicParamUser User { get; }
    }
}
