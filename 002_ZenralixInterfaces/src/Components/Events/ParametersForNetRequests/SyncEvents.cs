using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Events.ParametersForNetRequests
	{
	/// <summary>
	/// Класс переменных для запроса (получение/синхронизация  всех заданий за период).
	/// </summary>
	[DataContract]
	public abstract class SyncEvents
		{
		/// <summary>
		/// Dates are kept as strings, so their format is whatever the caller supplies; this type
		/// does not check it.
		/// </summary>
		private const string KeyEndDate = "end_date";
		private const string KeyStartDate = "start_date";
		
		/// <summary>
		/// Конечная дата.
		/// </summary>
		[DataMember(Name = KeyEndDate)]
		private string _endDate;

		/// <summary>
		/// Начальная дата.
		/// </summary>
		[DataMember(Name = KeyStartDate)]
		private string _startDate;
		

		/// <summary>
		/// Конечная дата.
		/// </summary>
		public string EndDate { get { return _endDate; } [param: AllowNull()] set { _endDate = value; } }

		/// <summary>
		/// Начальная дата.
		/// </summary>
		public string StartDate { get { return _startDate; } [param: AllowNull()] set { _startDate = value; } }
		}
	}
