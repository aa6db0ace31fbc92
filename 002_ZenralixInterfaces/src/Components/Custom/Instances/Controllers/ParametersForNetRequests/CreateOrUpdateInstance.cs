/*
 * Builds the body of a request that creates or updates a record: its co_id and ci_id, the parent
 * co_id, ci_id and field_id it is nested under, a date string and the list of dynamic parameter
 * values. Only the private fields marked as data members are serialized under the constant keys.
 * The properties are plain read-write wrappers, and the temporary instance id and created view id
 * stay in memory only.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests
{
	[DataContract]
	public class CreateOrUpdateInstance
	{
		private const string KeyCoId = "co_id";
		private const string KeyCiId = "ci_id";

        private const string KeyParentCoId = "parent_co_id";
        private const string KeyParentCiId = "parent_ci_id";
        private const string KeyParentFieldId = "parent_field_id";
        private const string KeyDate = "date";
		private const string KeyDynamicParams = "dynamic";

		[DataMember(Name = KeyCoId)]
		private int _coId;

		[DataMember(Name = KeyCiId)]
		private int _ciId;

        [DataMember(Name = KeyParentCoId)]
        private int _parentCoId;

        [DataMember(Name = KeyParentCiId)]
        private int _parentCiId;

        [DataMember(Name = KeyParentFieldId)]
        private int _parentFieldId;

        [DataMember(Name = KeyDate)]
		private string _date;

		[DataMember(Name = KeyDynamicParams)]
		private IList<RequestDynamicParam> _dynamicParams;

		/// <summary>
		/// Neither this field nor the created view id below carries DataMember, so both stay out of
		/// the payload and serve only code that holds the object.
		/// </summary>
		private int _temporaryInstanceId;

        private int _createdViewId;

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

        public int ParentCoId
        {
            get => _parentCoId;
            set => _parentCoId = value;
        }

        public int ParentCiId
        {
            get => _parentCiId;
            set => _parentCiId = value;
        }

        public int ParentFieldId
        {
            get => _parentFieldId;
            set => _parentFieldId = value;
        }

        public string Date
		{
			get => _date;
			set => _date = value;
		}

		public IList<RequestDynamicParam> DynamicParams
		{
			get => _dynamicParams;
			set => _dynamicParams = value;
		}

		public int TemporaryInstanceId
		{
			get => _temporaryInstanceId;
			set => _temporaryInstanceId = value;
		}

        public int CreatedViewId
        {
            get => _createdViewId;
            set => _createdViewId = value;
        }
    }
}
