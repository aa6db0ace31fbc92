/*
 * Request parameters for creating a file, under a data contract: the private fields are serialized
 * under the keys file_name, type and id, and the public properties only read and write those
 * fields.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Network.ParametersForNetRequests;

[DataContract]
	public class FileCreate
	{
		private const string KeyFileName = "file_name";
		private const string KeyType = "type";
		/// <summary>
		/// ParentId is sent under the plain key id.
		/// </summary>
		private const string KeyParentId = "id";

		[DataMember(Name = KeyFileName)]
		private string _fileName;

		[DataMember(Name = KeyType)]
		private string _type;

		[DataMember(Name = KeyParentId)]
		private int _parentId;

		public string FileName
		{
			get => _fileName;
			set => _fileName = value;
		}

		public string Type
		{
			get => _type;
			set => _type = value;
		}

		public int ParentId
		{
			get => _parentId;
			set => _parentId = value;
		}
	}
