using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Beans.FlexObjects;

namespace Zenralix.Interfaces.Components.Events.Models
	{
	/// <summary>
	/// Базовый класс для задания и для фильтров.
	/// </summary>
	[DataContract]
	public abstract class Event
		{
		/// <summary>
		/// Состояния для Описания по состоянию события.
		/// </summary>
		public enum States : byte
			{
			/// <summary>
			/// Пустой.
			/// </summary>
			Empty = 0x0,
			/// <summary>
			/// На удаление.
			/// </summary>
			Delete = 0x1,
			/// <summary>
			/// Отправка в сеть.
			/// </summary>
			Sending = 0x2,
			/// <summary>
			/// Отправлено в сеть.
			/// </summary>
			Sent = 0x3,
			/// <summary>
			/// Ошибка отсылки в сеть.
			/// </summary>
			SentError = 0x4,
			/// <summary>
			/// Заполняется.
			/// </summary>
			Filling = 0x5,
			/// <summary>
			/// Закрыто.
			/// </summary>
			Closed = 0x6,
			/// <summary>
			/// Заполнено, ждёт отправки в сеть.
			/// </summary>
			Complete = 0x7,
			/// <summary>
			/// Не определено.
			/// </summary>
			NotDefined = 0x64,
			NotStarted = Empty,
			Start = Filling
			}

		#region constants
		/// <summary>
		/// Private, unlike the other keys, so derived classes cannot reuse the id key.
		/// </summary>
		private const string KeyId = "id";
		/// <summary>
		/// Ключ для идентификатора строки.
		/// </summary>
		protected const string KeyRowId = "rowId";
		/// <summary>
		/// Ключ для Хеша.
		/// </summary>
		protected const string KeyHash = "hash";
		/// <summary>
		/// Ключ для Объекта.
		/// </summary>
		protected const string KeySite = "site";
		/// <summary>
		/// Ключ для Вида работ.
		/// </summary>
		protected const string KeyActivity = "activity";
		/// <summary>
		/// Ключ для Отчета.
		/// </summary>
		protected const string KeyReport = "report";
		/// <summary>
		/// Ключ для Типа.
		/// </summary>
		protected const string KeyType = "type";
		/// <summary>
		/// Ключ для Приоритета.
		/// </summary>
		protected const string KeyPriority = "priority";
		/// <summary>
		/// Ключ флага разрешения заполнения события.
		/// </summary>
		protected const string KeyPartial = "can_partial";
		/// <summary>
		/// Ключ для Идентификатора проекта.
		/// </summary>
		protected const string KeyProjectId = "project_id";
		/// <summary>
		/// Ключ для Описания.
		/// </summary>
		protected const string KeyDescription = "description";
		/// <summary>
		/// Ключ для Номера внешней системы учета.
		/// </summary>
		protected const string KeyExternalNumber = "external";
		/// <summary>
		/// Ключ для Головы("составного" задания) заказа.
		/// </summary>
		protected const string KeyCompilation = "compilation";
		/// <summary>
		/// Ключ для Координат места заполнения события.
		/// </summary>
		protected const string KeyEndFillLocation = "end_fill_location";
		/// <summary>
		/// Ключ для поля wrong_location_reason.
		/// </summary>
		protected const string KeyWrongLocationReason = "wrong_location_reason";
		/// <summary>
		/// Ключ для Координат места НЕ по месту объекта wrong_location.
		/// </summary>
		protected const string KeyWrongLocation = "wrong_location";
		/// <summary>
		/// Ключ для Даты создания.
		/// </summary>
		protected const string KeyDateCreated = "date_created";
		/// <summary>
		/// Ключ для Последних изменений.
		/// </summary>
		protected const string KeyLastChanged = "last_changed";
		/// <summary>
		/// Ключ для Даты Начала заполнения.
		/// </summary>
		protected const string KeyStartDate = "start_date";
		/// <summary>
		/// Ключ для Даты Завершения заполнения.
		/// </summary>
		protected const string KeyEndDate = "end_date";
		/// <summary>
		/// Ключ для Крайней даты заполнения.
		/// </summary>
		protected const string KeyDueDate = "due_date";
		/// <summary>
		/// Ключ для Даты начала последовательности.
		/// </summary>
		protected const string KeyStartFromDate = "start_from_date";
		/// <summary>
		/// Ключ для Признака "Ошибка отсылки ответа".
		/// </summary>
		protected const string KeySendReportError = "send_report_error";
		/// <summary>
		/// Ключ для состояния.
		/// </summary>
		protected const string KeyState = "state";
		/// <summary>
		/// Ключ для признака заполнения события в FL сервере.
		/// </summary>
		protected const string KeyDescribeCompleted = "describer";
		/// <summary>
		/// Ключ «Выполнено».
		/// </summary>
		protected const string KeyClosed = "closed";
		/// <summary>
		/// Ключ «Создано автономно».
		/// </summary>
		protected const string KeyCreatedOffline = "created_offline";
		/// <summary>
		/// Ключ «Динамические переменные».
		/// </summary>
		protected const string KeyDynamicParameters = "dynamic";

		#endregion constants

		#region Fields

		/// <summary>
		/// uid объекта.
		/// </summary>
		[DataMember (Name = KeyId)]protected int                    _id;
		/// <summary>
		/// Хэш для составного задания и вида работ:  для составного задания его хэш, а для вида работ часть хэша составного задания и хэш вида работ.
		/// </summary>
		[DataMember (Name = KeyHash)]protected string  _hash;
		/// <summary>
		/// Динамические параметры.
		/// </summary>
		[DataMember (Name = KeyDynamicParameters)]protected List<FlexDynamic>	_dynamicParameters;
		/// <summary>
		/// The attribute stands before the doc comment but still applies to the field that follows;
		/// the same layout repeats below.
		/// </summary>
		[DataMember (Name = KeySite)]
		/// <summary>
		/// Объект.
		/// </summary>
		protected SiteData _site;
      [DataMember (Name = KeyActivity)]
		/// <summary>
		/// Вид работ.
		/// </summary>
      protected ActivityEventData _activity;
      [DataMember (Name = KeyType)]
		/// <summary>
		/// Тип задания.
		/// </summary>
      protected string _type;
      [DataMember (Name = KeyPriority)]
		/// <summary>
		/// Приоритет. 0 - обычный.
		/// </summary>
      protected int   _priority;
      [DataMember (Name = KeyProjectId)]
		/// <summary>
		/// Номер проекта. Устарело, используется значение по умолчанию (empty_uid - "00000000-0000-0000-0000-000000000000").
		/// </summary>
      protected string _projectID;
      /// <summary>
      /// Serialized under "description"; no property in this class exposes it.
      /// </summary>
      [DataMember (Name = KeyDescription)]
      protected string description;
      [DataMember (Name = KeyExternalNumber)]
		/// <summary>
		/// Номер внешней системы учета.
		/// </summary>
      protected string _externalNumber;
      [DataMember (Name = KeyCompilation)]
		/// <summary>
		/// "Голова" или "составное" задания или заказ-наряд.
		/// </summary>
      protected CompilationOrderData _compilationHead;
      [DataMember (Name = KeyEndFillLocation)]
		/// <summary>
		/// json-объект с координатами (GPS) места заполнения формы. 
		/// </summary>
      protected object _completeEventFillPoint;
      [DataMember (Name = KeyWrongLocation)]
		/// <summary>
		/// json-объект с координатами (GPS) места НЕ!!! по месту объекта.
		/// </summary>
      protected object _wrongLocation;
      [DataMember (Name = KeyReport)]
		/// <summary>
		/// Отчет заполнения.
		/// </summary>
      protected ReportData _report;
      [DataMember (Name = KeyLastChanged)]
		/// <summary>
		/// Время последнего изменения.
		/// </summary>
      protected long _lastChanged;
      /// <summary>
      /// Dates arrive as strings under these keys; the DateTime fields next to them are not data
      /// members, so derived code must fill them.
      /// </summary>
      [DataMember (Name = KeyStartDate)]protected string _startDateStr;
		/// <summary>
		/// Дата и время начала заполнения отчета.
		/// </summary>
		protected DateTime _startDate;
		[DataMember (Name = KeyEndDate)]protected string _endDateStr;
		/// <summary>
		/// Дата и время окончания заполнения отчета.
		/// </summary>
		protected DateTime _endDate;
		[DataMember (Name = KeyDueDate)]protected string _dueDateStr;
		/// <summary>
		/// Крайний срок заполнения.
		/// </summary>
		protected DateTime _dueDate;
		[DataMember (Name = KeyStartFromDate)]protected string _startFromDateStr;
		/// <summary>
		/// Дата начала работ.
		/// </summary>
		protected DateTime _startFromDate;
      [DataMember (Name = KeySendReportError)]
		/// <summary>
		/// Отображение ошибки от сервера при отсылке отчета. Если null, то ошибки нет.
		/// </summary>
      protected string _sendReportError;
      [DataMember (Name = KeyClosed)]
		/// <summary>
		/// Признак, что задание выполнено.
		/// </summary>
      protected bool _closed;
		/// <summary>
		/// Stored as a byte-backed enum; a value outside States is kept as is, not replaced by
		/// NotDefined.
		/// </summary>
		[DataMember (Name = KeyState)]
		/// <summary>
		/// Состояние отчета.
		/// </summary>
		protected States _state;

		#endregion Fields

		#region Properties

		#region Constants

		/// <summary>
		/// Свойство, влияющее на режим редактирования.
		/// </summary>
		public virtual bool StartEdit { get { return (_state == States.Filling); } set { throw new InvalidOperationException(); } }

		/// <summary>
		/// Подробности задания.
		/// </summary>
		public virtual List<FlexBase> Content { get { return _content; } }
		/// <summary>
		/// Таблица содержимого.
		/// </summary>
		protected List<FlexBase> _content;

		#endregion Constants

		/// <summary>
		/// ID события.
		/// </summary>
		public int Id { get { return _id; } }
		/// <summary>
		/// Хеш.
		/// </summary>
		public string Hash { get { return _hash; } }
		/// <summary>
		/// Объект.
		/// </summary>
		public SiteData Site { get { return _site ??= new SiteData(); } }
		/// <summary>
		/// Вид работ.
		/// </summary>
		public ActivityEventData Activity { get { return _activity; } }
		/// <summary>
		/// Отчет, если есть.
		/// </summary>
		public ReportData Report { get { return _report; } }
		/// <summary>
		/// Признак разрешения заполнить задание.
		/// </summary>
		public virtual bool CanPartial { get { return false; } }
		/// <summary>
		/// Координаты точки заполнения события.
		/// </summary>
		public object CompleteEventFillPoint { get { return _completeEventFillPoint; }set { throw new InvalidOperationException(); } }
		/// <summary>
		/// Координаты НЕ!!! возле объекта.
		/// </summary>
		public object WrongLocation { get { return _wrongLocation; }set { throw new InvalidOperationException(); } }
		/// <summary>
		/// Составное задание, которому принадлежит событие.
		/// </summary>
		public CompilationOrderData CompilationHead { get { return _compilationHead; } }
		/// <summary>
		/// Наименование объекта.
		/// </summary>
		public abstract string SiteName {get ; }
		/// <summary>
		/// Наименование вида работ.
		/// </summary>
		public abstract string Name { get; }
		/// <summary>
		/// Приоритет.
		/// </summary>
		public int Priority { get { return _priority; } }
		/// <summary>
		/// Количество обязательных полей.
		/// </summary>
		public abstract int MandatoryCount {get; }
		/// <summary>
		/// Количество заполненных обязательных полей.
		/// </summary>
		public abstract int MandatoryFilled {get; }
		/// <summary>
		/// Общее количество полей.
		/// </summary>
		public abstract int FieldCount {get; }
		/// <summary>
		/// Количество заполненных полей.
		/// </summary>
		public abstract int FieldFilled {get; }
		/// <summary>
		/// Дата и время начала заполнения отчета.
		/// </summary>
		public virtual DateTime StartDate { get { return _startDate; } }
		/// <summary>
		/// Дата и время окончания заполнения отчета.
		/// </summary>
		public virtual DateTime EndDate { get { return _endDate; } }
		/// <summary>
		/// Крайний срок заполнения.
		/// </summary>
		public virtual DateTime DueDate { get { return _dueDate; } }
		/// <summary>
		/// Дата начала работ.
		/// </summary>
		public virtual DateTime StartFromDate { get { return _startFromDate; } }
		/// <summary>
		/// Признак, что задание выполнено.
		/// </summary>
		public bool Closed { get { return _closed; } }
		/// <summary>
		/// Состояние отчета.
		/// </summary>
		public States State { get { return _state; } }
		#endregion Properties

		#region Nested

		/// <summary>
		/// Nested wire types hold only ids and a hash; field names match the JSON keys.
		/// </summary>
		[DataContract]
      public class CompilationOrderData
         {
         [DataMember (Name = "id")]public int     id;
         [DataMember (Name = "hash")]public string hash;
         }
      [DataContract]
      public class SiteData
         {
         [DataMember (Name = "id")]public int id;
         }
      [DataContract]
      public class ActivityEventData
         {
         [DataMember (Name = "id")]public int id;
         }
      [DataContract]
      public class ReportData
         { 
         /// <summary>
         ///ID созданного отчета.
         /// </summary>
         public int Id { get { return _id; } }
         /// <summary>
         /// Динамические параметры.
         /// </summary>
         public List<FlexDynamic> DynamicParameters { get { return _dynamicParameters; } }

         /// <summary>
         /// Written only by the deserializer, so ReportData has no public way to change it.
         /// </summary>
         [DataMember (Name = "id")]private int _id;
         [DataMember (Name = "dynamic")]private List<FlexDynamic> _dynamicParameters;
         }
		#endregion Nested
		}
	}
