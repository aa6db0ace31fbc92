/*
 * Data contract for a view filter that carries only an int id, serialized as "id". The public
 * setter throws InvalidOperationException, so the protected field is set by deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Views.Models.Beans
{
    /// <summary>
    /// Фильтр вида
    /// </summary>
    [DataContract]
    public class CustomViewFilter
    {
        #region Consts

        private const string KeyId = "id";

        #endregion

        #region Properties

        /// <summary>
        /// Id
        /// </summary>
        [DataMember(Name = KeyId)]
        protected int _id;

        #region public

        /// <see cref="_id"/>
        public int Id { get => _id; set => throw new InvalidOperationException(); }

        #endregion

        #endregion
    }
}
