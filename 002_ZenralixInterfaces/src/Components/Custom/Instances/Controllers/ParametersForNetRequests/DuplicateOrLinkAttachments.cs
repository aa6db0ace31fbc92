/*
 * Carries the parameters of a request that duplicates or links an existing attachment: co_id and
 * ci_id, the attachment_id concerned and a field_id. They are serialized from protected fields
 * that the public properties read and write.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests
{
    [DataContract]
    public class DuplicateOrLinkAttachments
    {
        private const string KeyCoId = "co_id";
        private const string KeyCiId = "ci_id";
        private const string KeyAttachmentId = "attachment_id";
        private const string KeyFieldId = "field_id";

        [DataMember(Name = KeyCoId)]
        protected int _coId;

        [DataMember(Name = KeyCiId)]
        protected int _ciId;

        /// <summary>
        /// Names the attachment being duplicated or linked, separate from the record given by co_id
        /// and ci_id.
        /// </summary>
        [DataMember(Name = KeyAttachmentId)]
        protected int _attachmentId;

        [DataMember(Name = KeyFieldId)]
        protected int _fieldId;

        public int CoId
        {
            get => _coId;
            set => _coId = value;
        }

        public int CiId
        {
            get => _ciId;
            set => _ciId = value;
        }

        public int AttachmentId
        {
	        get => _attachmentId;
	        set => _attachmentId = value;
        }

        public int FieldId
        {
	        get => _fieldId;
	        set => _fieldId = value;
        }
	}
}
