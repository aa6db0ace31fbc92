namespace Zenralix.Interfaces.Components.Events.Models
	{
	/// <summary>
	/// Класс с опциями обработки заданий.
	/// </summary>
	public abstract class EventOptions
		{
		/// <summary>
		/// Protected constructor: this type exists to hold the SyncMode enum and to be derived
		/// from.
		/// </summary>
		protected EventOptions()
			{
			}

		/// <summary>
		/// Переменная, сигнализирующая о команде синхронизации.
		/// </summary>
		public enum SyncMode:byte
			{
			/// <summary>
			/// В фоновом режиме.
			/// </summary>
			Background,
			/// <summary>
			/// В фоновом режиме но внутри вызывающего требования.
			/// </summary>
			InCurrentThread,
			/// <summary>
			/// Включая подзадачи.
			/// </summary>
			WithSubResources,
			/// <summary>
			/// В фоновом режиме и внутри вызывающего требования.
			/// </summary>
			Both
			}
		}
	}
