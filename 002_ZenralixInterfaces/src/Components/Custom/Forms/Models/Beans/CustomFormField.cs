/*
 * Refers to a form field by the integer id read from "id"; Id cannot be assigned, because its
 * setter throws InvalidOperationException.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans
{
    [DataContract]
    public class CustomFormField
    {
        private const string KeyId = "id";

        [DataMember(Name = KeyId)]
        protected int _id;

        #region Properties

        public int Id
        {
            get => _id;
            set => throw new System.InvalidOperationException();
        }

        #endregion
    }
}
