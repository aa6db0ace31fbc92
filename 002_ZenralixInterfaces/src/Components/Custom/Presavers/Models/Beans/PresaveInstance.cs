namespace Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans
{
    /// <summary>
    /// Pre-save snapshot of a record form: field values plus tab layout, tied to its object, record
    /// and parent link.
    /// </summary>
    public class PresaveInstance
    {
        /// <summary>
        /// Fields array
        /// </summary>
        public IList<PresaveInstanceField> Fields { get; set; }

        /// <summary>
        /// Tables array
        /// </summary>
        public IList<PresaveFormTab> Tabs { get; set; }

        /// <summary>
        /// CO id
        /// </summary>
        public int CoId { get; set; }

        /// <summary>
        /// CI id
        /// </summary>
        public int CiId { get; set; }

        /// <summary>
        /// View id
        /// </summary>
        public int ViewId { get; set; }

        /// <summary>
        /// Parent CO id
        /// </summary>
        public int ParentCoId { get; set; }

        /// <summary>
        /// Parent CI id
        /// </summary>
        public int ParentCiId { get; set; }

        /// <summary>
        /// Parent field id
        /// </summary>
        public int ParentFieldId { get; set; }

        ///<summary>
        /// Status
        /// </summary>
        public PresaveStatuses Status { get; set; }

        ///<summary>
        /// Redefined event attachments
        /// </summary>
        public bool IsAttachmentChanged { get; set; }

        /// <summary>
        /// Has been in shell at least between reboots
        /// </summary>
        public bool Inserted { get; set; }
    }
}
