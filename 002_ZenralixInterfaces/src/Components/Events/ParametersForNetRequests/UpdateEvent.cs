using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Events.ParametersForNetRequests
	{
	/// <summary>
	/// Класс переменных для запроса (обновление информации о событии).
	/// </summary>
	[DataContract]
	public class UpdateEvent
		{
		/// <summary>
		/// The event id is sent under the key "id", not "event_id" as in the other requests.
		/// </summary>
		private const string KeyId = "id";

		/// <summary>
		/// Id задания.
		/// </summary>
		public int EventId { get { return _eventId; } set { _eventId = value; } }

		/// <summary>
		/// Id задания.
		/// </summary>
		[DataMember (Name = KeyId)]private int  _eventId;

		}
	}
