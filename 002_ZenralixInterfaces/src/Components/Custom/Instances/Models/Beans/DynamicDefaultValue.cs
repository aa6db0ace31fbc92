/*
 * Models a default value of a dynamic parameter with id, co_id, co_alias, name, text, date, user
 * and time. The date travels as a string but is kept as a DateTime: after deserialization the
 * string is converted, and before serialization the DateTime is written back to the string. All
 * public setters throw, so the fields are filled by the serializer or a derived class.
 */
using Zenralix.Interfaces.Components.Globals.Extensions;
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	[DataContract]
	public class DynamicDefaultValue
	{
		private const string KeyId = "id";
		private const string KeyCoId = "co_id";
		private const string KeyCoAlias = "co_alias";
		private const string KeyName = "name";
		private const string KeyText = "text";
		private const string KeyDate = "date";
		private const string KeyUser = "user";
		private const string KeyTime = "time";

		[DataMember(Name = KeyId)]
		protected int _id;

		[DataMember(Name = KeyCoId)]
		protected int _coId;

		[DataMember(Name = KeyCoAlias)]
		protected string _coAlias;

		[DataMember(Name = KeyName)]
		protected string _name;

		[DataMember(Name = KeyText)]
		protected string _text;
		
		[DataMember(Name = KeyDate)]
		private string _deserializedDate;
		
		protected DateTime _date;

		[DataMember(Name = KeyUser)]
		protected DynamicDefaultValueUser _user;

		[DataMember(Name = KeyTime)]
		protected long _time;

		[OnDeserialized]
		private void OnDeserializing(StreamingContext context)
		{
			// A missing or null date becomes the current local time, so serializing such a value
			// writes the moment of deserialization instead of an empty date.
			_date = _deserializedDate == null ? DateTime.Now : _deserializedDate.ToDateTime();
		}

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			// Always writes a formatted date, even when _date was never set and holds
			// DateTime.MinValue.
			_deserializedDate = _date.ToZenralixFormatString();
		}

        public int Id
		{
			get => _id;
            set => throw new System.InvalidOperationException();
        }

        public int CoId
		{
			get => _coId;
            set => throw new System.InvalidOperationException();
        }

		public string CoAlias
		{
			get => _coAlias;
            set => throw new System.InvalidOperationException();
        }

		public string Name
		{
			get => _name;
            set => throw new System.InvalidOperationException();
        }

        public string Text
        {
            get => _text;
            set => throw new System.InvalidOperationException();
        }

        public DateTime Date
		{
			get => _date;
            set => throw new System.InvalidOperationException();
        }
		
		public DynamicDefaultValueUser User
		{
			get => _user;
            set => throw new System.InvalidOperationException();
        }
		
		public long Time
		{
			get => _time;
            set => throw new System.InvalidOperationException();
        }

		[DataContract]
		public class DynamicDefaultValueUser
		{
			/// <summary>
			/// Reuses the outer KeyId, so the user object is read from its own id key.
			/// </summary>
			[DataMember(Name = KeyId)]
			protected int _id;

			public int Id
			{
				get => _id;
				set => throw new System.InvalidOperationException();
			}
		}
	}
}
