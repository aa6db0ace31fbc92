using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Events.ParametersForNetRequests
	{
	/// <summary>
	/// Класс переменных для запроса (получение/синхронизация списка заданий на 1 объекте за период).
	/// </summary>
	[DataContract]
	public class SyncBucket
		{
		/// <summary>
		/// Both dates and the site id are nullable, so any of them can be sent as null when not
		/// set.
		/// </summary>
		private const string KeyEndDate = "end_date";
		private const string KeyStartDate = "start_date";
		private const string KeySiteId = "site_id";

		/// <summary>
		/// Конечная дата.
		/// </summary>
		[DataMember(Name = KeyEndDate)]
		private DateTime? _endDate;

		/// <summary>
		/// Начальная дата.
		/// </summary>
		[DataMember(Name = KeyStartDate)]
		private DateTime? _startDate;

		/// <summary>
		/// ИД объекта.
		/// </summary>
		[DataMember(Name = KeySiteId)]
		private int? _siteId;

		/// <summary>
		/// Конечная дата.
		/// </summary>
		public virtual DateTime? EndDate { get { return _endDate; } [param: AllowNull()] set { _endDate = value; } }

		/// <summary>
		/// Начальная дата.
		/// </summary>
		public virtual DateTime? StartDate { get { return _startDate; } [param: AllowNull()] set { _startDate = value; } }

		/// <summary>
		/// ИД объекта.
		/// </summary>
		public int? SiteId { get { return _siteId; } set { _siteId = value; } }
		}
	}
