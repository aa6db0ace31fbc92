/*
 * Carries the parameters of a request that creates attachments: the co_id and ci_id pair, a
 * field_id, a file_field flag and the dynamic parameter list. Each is written under its JSON key
 * from the protected fields, and the public properties only read and write those fields.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests
{
	[DataContract]
	public class CreateAttachments
	{
		private const string KeyCoId = "co_id";
		private const string KeyCiId = "ci_id";
		private const string KeyFieldId = "field_id";
		private const string KeyFileField = "file_field";
		private const string KeyDynamicParams = "dynamic";
		
		[DataMember(Name = KeyCoId)]
		protected int _coId;

		[DataMember(Name = KeyCiId)]
		protected int _ciId;

		[DataMember(Name = KeyFieldId)]
		protected int _fieldId;

		[DataMember(Name = KeyFileField)]
		protected bool _isFileField;

		[DataMember(Name = KeyDynamicParams)]
		protected IList<CustomDynamicParam> _dynamicParams;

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

		public int FieldId
		{
			get => _fieldId;
			set => _fieldId = value;
		}

		public bool IsFileField
		{
			get => _isFileField;
			set => _isFileField = value;
		}

		public IList<CustomDynamicParam> DynamicParams
		{
			get => _dynamicParams;
			set => _dynamicParams = value;
		}

        /// <summary>
        /// Has no DataMember attribute, so it is not part of the serialized request and only
        /// travels with the object in memory.
        /// </summary>
        public AttachmentInfo AttachmentInfo { get; set; }
	}
}
