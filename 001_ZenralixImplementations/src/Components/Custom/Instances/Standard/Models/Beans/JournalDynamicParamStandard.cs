/*
 * Models one journal entry of a dynamic parameter, with text, date and user, all serialized as
 * data members.
 */
using System;
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class JournalDynamicParamStandard : IJournalDynamicParam
    {
        public JournalDynamicParamStandard()
        {
        }

        public JournalDynamicParamStandard(JournalDynamicParamDto dto)
        {
            Text = dto.Text;
            // The date arrives as ticks added to DateTime.MinValue, and the user arrives as JSON
            // text to be deserialized.
            Date = new DateTime().AddTicks(dto.Date);
            User = JsonConvert.DeserializeObject<JournalDynamicParamUser>(dto.User);
        }


        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public JournalDynamicParamUser User { get; set; }
    }
}
