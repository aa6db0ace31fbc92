/*
 * Refers to a record by id and model, both read-only once built since the setters throw.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	[DataContract]
	public class GlobalReferenceValue
	{
		private const string KeyId = "id";

		private const string KeyModel = "model";
		
		[DataMember(Name = KeyId)]
		protected int _id;

		[DataMember(Name = KeyModel)]
		protected int _model;

		public GlobalReferenceValue()
		{
			
		}

		/// <summary>
		/// Takes the model first and the id second, the reverse of the property order.
		/// </summary>
		public GlobalReferenceValue(int model, int id)
		{
			_model = model;
			_id = id;
		}

		public int Id 
		{ 
			get => _id;
            set => throw new System.InvalidOperationException();
        }

		public int Model 
		{ 
			get => _model;
            set => throw new System.InvalidOperationException();
        }
	}
}
