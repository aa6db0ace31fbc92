
// Аргументы событий
namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args
	{
	/// <summary>
	/// Класс результата операции над ресурсом.
	/// </summary>
	public class ResourceOperationResult
		{
		/// <summary>
		/// Идентификатор ресурса.
		/// </summary>
      public long Id { get;}
		/// <summary>
		/// Сообщение с ошибкой. Семантика определяется статусом Status.
		/// </summary>
		public string ErrorMessage { get; }
	
		/// <summary>
		/// Статус.
		/// </summary>
		public Statuses.ResourceAccess Status { get; }

		#region Constructors

		/// <param name="id">Идентификатор ресурса.</param>
		/// <param name="status">Статус доступа к ресурсу.</param>
		/// <param name="msg">Сообщение об ошибке.</param>
		public ResourceOperationResult(long id, Statuses.ResourceAccess status, string msg = "")
			{
			// All three values are read-only after construction, so a result cannot be changed
			// after it is raised in an event.
			Id = id;
			Status = status;
			// The default is an empty string rather than null, so a result built without a message
			// still has a non-null ErrorMessage.
			ErrorMessage = msg;
			}

		#endregion Constructors
		}

	/// <summary>
	/// Adds an operation-specific payload; unlike the base fields, Result stays settable after
	/// construction.
	/// </summary>
	public class ResourceOperationResult<T>:ResourceOperationResult
		{
		/// <summary>
		/// Семантика определяется самой операцией. 
		/// </summary>
		public T Result { get;  set; }

		/// <summary>
		/// When result is omitted it is default(T): null for reference types, zero or false for
		/// value types.
		/// </summary>
		public ResourceOperationResult(long id, Statuses.ResourceAccess status, string msg = "", T result = default(T)):base(id, status, msg)
			{
			Result = result;
			}
		}
	}
