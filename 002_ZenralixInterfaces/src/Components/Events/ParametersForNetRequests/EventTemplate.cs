using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Events.ParametersForNetRequests
	{
	/// <summary>
	/// Класс переменных для запроса (запись) события, используя шаблон.
	/// </summary>
	[DataContract]
	public class EventTemplate
		{
		#region constants
		
		/// <summary>
		/// These key names duplicate the DataMember names written as literals on the fields below;
		/// both must change together to keep the wire format.
		/// </summary>
		private const string KeyEventId = "event_id";
		private const string KeySiteId = "site_id";
		private const string KeyActivityId = "activity_id";
		private const string KeyDescription = "description";
		private const string KeyUserId = "user_id";
		private const string KeyBucket = "bucket";
		private const string KeyStartTime = "start_date";
		private const string KeyEndTime = "end_date";
		private const string KeyDueDate = "due_date";
		private const string KeyStartFromDate = "start_from_date";
		/// <summary>
		/// Used as the "not set" marker for both event id and site id, so -1 cannot be a real id in
		/// this request.
		/// </summary>
		private const int EmptySiteId = -1;
		
		#endregion constants


		/// <summary>
      /// Id объекта.
      /// </summary>
      [DataMember (Name = "site_id")]protected int           _siteId;
      /// <summary>
      /// The attribute stands before the doc comment but still applies to the field that follows.
      /// </summary>
      [DataMember (Name = "activity_id")]
      /// <summary>
      /// Вид мероприятия.
      /// </summary>
      protected int           _activityId;
      [DataMember (Name = "description")]
      /// <summary>
      /// Описание задания.
      /// </summary>
      protected string        _description;
      [DataMember (Name = "event_id")]
      /// <summary>
      /// Id задания.
      /// </summary>
      protected int           _eventId;
      [DataMember (Name = "user_id")]
      /// <summary>
      /// Пользователь, которому назначается задание.
      /// </summary>
      protected int       	   _userId;
      [DataMember (Name = "start_date")]
      /// <summary>
      /// Дата начала выполнения задания.
      /// </summary>
      protected DateTime _startTime;
      [DataMember (Name = "end_date")]
		/// <summary>
		/// Дата окончания выполнения задания.
		/// </summary>
		protected DateTime _endTime;
      [DataMember (Name = "due_date")]
		/// <summary>
		/// Плановая дата выполнения задания.
		/// </summary>
		protected DateTime       _dueDate;
      [DataMember (Name = "start_from_date")]
		/// <summary>
		/// Дата начала выполнения задания (раньше которой его нельзя выполнять).
		/// </summary>
		protected DateTime       _startFromDate;
      /// <summary>
      /// When true, the server is asked to close the user's open events on the site before the new
      /// one is created.
      /// </summary>
      [DataMember (Name = "bucket")]
		/// <summary>
		/// При значении True, перед записью нового события(EventCreate) завершает все "открытые" события (закрывает с оменой заполнения) у выбранного пользователя на точке.
		/// </summary>
		protected bool          _bucket;
		#region Constructors

		/// <summary>
		/// Both ids start at -1, so a template that was never assigned an id sends -1 rather than
		/// 0. All other fields keep their defaults: 0, null, false or DateTime.MinValue.
		/// </summary>
		public EventTemplate()
			{
			_eventId = EmptySiteId;
			_siteId = EmptySiteId;
			}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// ИД объекта.
		/// </summary>
		public int SiteId { get { return _siteId; } set { _siteId = value; } }
		/// <summary>
		/// Ид вида работ.
		/// </summary>
		public int ActivityId { get { return _activityId; } set { _activityId = value; } }
		/// <summary>
		/// Описание.
		/// </summary>
		public string Description { get { return _description; } set { _description = value; } }
		/// <summary>
		/// Ид события.
		/// </summary>
		public int EventId { get { return _eventId; } set { _eventId = value; } }
		/// <summary>
		/// Ид пользовтеля.
		/// </summary>
		public int UserId { get { return _userId; } set { _userId = value; } }
		/// <summary>
		/// UTC. Время начала работ.
		/// </summary>
		public DateTime StartTime { get { return _startTime; } set { _startTime = value; } }
		/// <summary>
		/// UTC. Время окончания работ.
		/// </summary>
		public DateTime EndTime { get { return _endTime; } set { _endTime = value; } }
		/// <summary>
		/// UTC. Крайний срок.
		/// </summary>
		public DateTime DueDate { get { return _dueDate; } set { _dueDate = value; } }
		/// <summary>
		/// UTC. Дата начала выполнения работы.
		/// </summary>
		public DateTime StartFromDate { get { return _startFromDate; } set { _startFromDate = value; } }
		/// <summary>
		/// Флаг новой записи.
		/// </summary>
		public bool Bucket { get { return _bucket; } set { _bucket = value; } }
		#endregion Properties

		}
	}
