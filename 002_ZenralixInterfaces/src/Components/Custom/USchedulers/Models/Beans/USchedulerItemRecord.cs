/*
 * Data contract for one scheduler record: an int id under "id" and a long last-change value under
 * "time". Setters throw InvalidOperationException, leaving deserialization as the only way to fill
 * the private fields.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.USchedulers.Models.Beans
{
    [DataContract]
    public class USchedulerItemRecord
    {
        #region Consts

        private const string KeyId = "id";
        /// <summary>
        /// The JSON key is "time" even though the property is named LastUpdateTime.
        /// </summary>
        private const string KeyLastUpdate = "time";

        #endregion

        #region Properties

        /// <summary>
        /// Id
        /// </summary>
        [DataMember(Name = KeyId)]
        private int _id;

        /// <summary>
        /// Дата последнего изменения
        /// </summary>
        [DataMember(Name = KeyLastUpdate)]
        private long _lastUpdateTime;

        #region Public methods

        /// <see cref="_id"/>
        public int Id { get => _id; set => throw new InvalidOperationException(); }

        /// <see cref="_lastUpdateTime"/>
        public long LastUpdateTime { get => _lastUpdateTime; set => throw new InvalidOperationException(); }

        #endregion

        #endregion
    }
}
