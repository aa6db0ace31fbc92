using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	/// <summary>
	/// A record as sent by the server. Every public setter throws, so the state comes only from
	/// deserialized fields.
	/// </summary>
	[DataContract]
	public class CustomInstance
	{
		private const string KeyCoId = "co_id";
		private const string KeyCiId = "id";
		private const string KeyTime = "time";
		private const string KeyDynamicParams = "dynamic";
		private const string KeyAttachments = "attachments";
		private const string KeyRelatedParams = "related";
		private const string KeyInserted = "inserted";
		private const string KeyComments = "comments";
		
		[DataMember(Name = KeyCoId)]
		protected int _coId;

		[DataMember(Name = KeyCiId)]
		protected int _ciId;

		/// <summary>
		/// Nullable so that a missing time can be told apart; the Time property reads it as 0.
		/// </summary>
		[DataMember(Name = KeyTime)]
		protected long? _time;
		
		[DataMember(Name = KeyAttachments)]
		protected IList<CustomAttachment> _attachments;

		[DataMember(Name = KeyRelatedParams)]
		protected IList<CustomRelatedDynamicCount> _relatedParameters;

		[DataMember(Name = KeyDynamicParams)]
		protected IList<CustomDynamicParam> _dynamicParams;

		[DataMember(Name = KeyInserted)]
		protected bool _inserted;

		/// <summary>
		/// Status, message, the sync times and the parent and view fields are not data members, so
		/// they are never read from or written to JSON.
		/// </summary>
		protected CustomInstanceStatuses _status;

		protected string _message;

		[DataMember(Name = KeyComments)]
		protected IList<CustomComment> _comments;

		protected long _lastModificationTime;

		protected long _lastSyncTime;

        protected int _createdViewId;
        protected int _initialCiId;
		protected int _parentCoId;
		protected int _parentCiId;
		protected int _parentFieldId;

        public int Id
        {
            get => _ciId;
            set => throw new System.InvalidOperationException();
        }

        public virtual IList<CustomDynamicParam> DynamicParams
		{
			// The collection getters create an empty list when the field is null, so callers never
			// get null. The list they return is the stored one, so adding to it changes this
			// instance.
			get => _dynamicParams ??= new List<CustomDynamicParam>();
            set => throw new System.InvalidOperationException();
        }

		public virtual IList<CustomAttachment> Attachments
		{
			get => _attachments ??= new List<CustomAttachment>();
            set => throw new System.InvalidOperationException();
        }

		public IList<CustomRelatedDynamicCount> RelatedParameters
        {
            get => _relatedParameters ??= new List<CustomRelatedDynamicCount>();
            set => throw new System.InvalidOperationException();
		}

        public virtual bool Inserted
		{
			get => _inserted;
            set => throw new System.InvalidOperationException();
        }

		public virtual int CiId
		{
			get => _ciId;
            set => throw new System.InvalidOperationException();
        }

		public virtual int CoId
		{
			get => _coId;
            set => throw new System.InvalidOperationException();
        }

		public virtual long Time
		{ 
			get => _time ?? 0;
            set => throw new System.InvalidOperationException();
        }

		public virtual CustomInstanceStatuses Status 
		{
			get => _status;
            set => throw new System.InvalidOperationException();
        }

		public virtual string Message
		{
			get => _message;
            set => throw new System.InvalidOperationException();
        }

		public IList<CustomComment> Comments
		{
			get => _comments ??= new List<CustomComment>();
            set => throw new System.InvalidOperationException();
        }

		public virtual long LastModificationTime
		{  
			get => _lastModificationTime;
            set => throw new System.InvalidOperationException();
        }

		public virtual long LastSyncTime
		{
			get => _lastSyncTime;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Идентификатор шаблона представления ЭО, в котором создавалась запись. Необходим для того, чтобы понимать, значения каких динамических параметров можно редактировать в карточке записи
        /// </summary>
        public virtual int CreatedViewId
        { 
			get => _createdViewId;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// То же самое что и _ciId, но только для тех записей, что были открыты в АРМ оффлайн. Для указанных записей (до момента синхронизации) _ciId меньше нуля, однако нам всё же необходимо знать внутренний номер этой записи
        /// </summary>
        public virtual int InitialCiId
        {
            get => _initialCiId;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Идентификатор области видимости родительской записи, в которую инкапсулирована текущая запись
        /// </summary>
        public virtual int ParentCoId
        {
            get => _parentCoId;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Идентификатор родительской записи, в которую инкапсулирована текущая запись
        /// </summary>
        public virtual int ParentCiId
        {
            get => _parentCiId;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Идентификатор динамического параметра области видимости родительской записи, в который инкапсулирована текущая запись
        /// </summary>
        public virtual int ParentFieldId
        {
            get => _parentFieldId;
            set => throw new System.InvalidOperationException();
        }
    }
}
