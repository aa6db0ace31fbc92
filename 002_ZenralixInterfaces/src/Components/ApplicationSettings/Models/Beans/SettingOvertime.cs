/*
 * Data contract of three integers: a threshold plus a co_id and form_id pair, read from the
 * overtime settings object. Each property simply reads or writes its own field, and a missing key
 * leaves 0.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans
{
    [DataContract]
    public class SettingOvertime
    {
        private const string KeyThreshold = "threshold";
        private const string KeyCoId = "co_id";
        private const string KeyFormId = "form_id";

        [DataMember(Name = KeyThreshold)]
        protected int _threshold;

        [DataMember(Name = KeyCoId)]
        protected int _coId;

        [DataMember(Name = KeyFormId)]
        protected int _formId;

        public int Threshold
        {
            get => _threshold;
            set => _threshold = value;
        }

        public int CoId
        {
            get => _coId;
            set => _coId = value;
        }

        public int FormId
        {
            get => _formId;
            set => _formId = value;
        }
    }
}
