using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Beans.FlexObjects;

namespace Zenralix.Interfaces.Components.Events.ParametersForNetRequests
	{
	/// <summary>
	/// Класс переменных для запроса (добавление ответа) на выполнение задания.
	/// </summary>
	[DataContract]
	public class ReportCreate
		{
		/// <summary>
		/// These constants are the wire names; renaming one changes the JSON contract with the
		/// server.
		/// </summary>
		private const string KeyActivityId = "activity_id";
		private const string KeyCompilationId = "compilation_id";
		private const string KeyData = "data";
		private const string KeyEventId = "event_id";
		private const string KeySiteId = "site_id";
		private const string KeyEndFillLocation = "end_fill_location";
		private const string KeyWrongLocation = "wrong_location";

		/// <summary>
		/// Код вида работ.
		/// </summary>
		[DataMember(Name = KeyActivityId)]
		private int _activityId;

		/// <summary>
		/// Идентификатор составного задания.
		/// </summary>
		[DataMember(Name = KeyCompilationId)]
		private int _compilationId;

		/// <summary>
		/// Набор компонентов, из которых состоит выполненное задание.
		/// </summary>
		[DataMember(Name = KeyData)]
		private List<FlexDynamic> _dynamic;

		/// <summary>
		/// Код задания.
		/// </summary>
		[DataMember(Name = KeyEventId)]
		private int _eventId;

		/// <summary>
		/// Код объекта.
		/// </summary>
		[DataMember(Name = KeySiteId)]
		private int _siteId;


		/// <summary>
		/// json-объект с координатами (GPS) места выполнения задания. Можно получить из события CompleteEventFillPoint.
		/// </summary>
		[DataMember(Name = KeyEndFillLocation)]
		private object _completeEventFillPoint;

		/// <summary>
		/// json-объект для записи точки где был найден объект
		/// </summary>
		[DataMember(Name = KeyWrongLocation)]
		private object _wrongLocation;


		/// <summary>
		/// Код вида работ.
		/// </summary>
		public int ActivityId { get { return _activityId; } set { _activityId = value; } }

		/// <summary>
		/// Идентификатор составного задания.
		/// </summary>
		public int CompilationId { get { return _compilationId; } set { _compilationId = value; } }

		/// <summary>
		/// Набор компонентов, из которых состоит выполненное задание.
		/// </summary>
		public List<FlexDynamic> Dynamic { get { return _dynamic; } set { _dynamic = value; } }

		/// <summary>
		/// Код задания.
		/// </summary>
		public int EventId { get { return _eventId; } set { _eventId = value; } }

		/// <summary>
		/// Код объекта.
		/// </summary>
		public int SiteId { get { return _siteId; } set { _siteId = value; } }

		
		/// <summary>
		/// json-объект с координатами (GPS) места выполнения задания. Можно получить из события CompleteEventFillPoint.
		/// </summary>
		public object CompleteEventFillPoint { get { return _completeEventFillPoint; } set { _completeEventFillPoint = value; } }

		/// <summary>
		/// json-объект для записи точки где был найден объект
		/// </summary>
		public object WrongLocation {get { return _wrongLocation; } set { _wrongLocation = value; }}
		}
	}
