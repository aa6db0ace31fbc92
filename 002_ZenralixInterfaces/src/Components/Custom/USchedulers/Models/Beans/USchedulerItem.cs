/*
 * Data contract for one scheduler group: an int id and a string alias, serialized as "co_id" and
 * "co_alias", plus a list of records under "records". Public setters throw
 * InvalidOperationException, so the private fields are filled only by deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.USchedulers.Models.Beans
{
    [DataContract]
    public class USchedulerItem
    {
        #region Consts

        private const string KeyCoId = "co_id";
        /// <summary>
        /// Exposed through the property named Alias, but JSON must use the key "co_alias".
        /// </summary>
        private const string KeyCoAlias = "co_alias";
        /// <summary>
        /// Each entry is a USchedulerItemRecord holding a record id and a last-change value.
        /// </summary>
        private const string KeyRecords = "records";

        #endregion

        #region Properties

        /// <summary>
        /// Id справочника
        /// </summary>
        [DataMember(Name = KeyCoId)]
        private int _coId;

        /// <summary>
        /// Псевдоним справочника
        /// </summary>
        [DataMember(Name = KeyCoAlias)]
        private string _coAlias;

        /// <summary>
        /// Записи
        /// </summary>
        [DataMember(Name = KeyRecords)]
        private IList<USchedulerItemRecord> _records;

        #region Public methods

        /// <see cref="_coId"/>
        public int CoId { get => _coId; set => throw new InvalidOperationException(); }

        /// <see cref="_coAlias"/>
        public string Alias { get => _coAlias; set => throw new InvalidOperationException(); }

        /// <see cref="_records"/>
        public IList<USchedulerItemRecord> Records { get => _records; set => throw new InvalidOperationException(); }

        #endregion

        #endregion
    }
}
