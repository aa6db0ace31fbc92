/*
 * Holds the body of a request that adds a comment: the co_id and ci_id pair, a field_id and the
 * comment text, each serialized from its protected field under the key named by the matching
 * constant.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests
{
	[DataContract]
	public class CreateComments
	{
		private const string KeyCoId = "co_id";
		private const string KeyCiId = "ci_id";
		private const string KeyFieldId = "field_id";
		private const string KeyText = "text";

		[DataMember(Name = KeyCoId)]
		protected int _coId;

		[DataMember(Name = KeyCiId)]
		protected int _ciId;

		[DataMember(Name = KeyFieldId)]
		protected int _fieldId;

		[DataMember(Name = KeyText)]
		protected string _text;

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

		public string Text
		{
			get => _text;
			set => _text = value;
		}
	}
}
