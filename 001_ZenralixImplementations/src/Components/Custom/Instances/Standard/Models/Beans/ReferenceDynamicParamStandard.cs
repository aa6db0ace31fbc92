/*
 * Holds the id and name of a referenced item for a reference dynamic parameter, both serialized as
 * data members.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class ReferenceDynamicParamStandard : IReferenceDynamicParam
    {
        public ReferenceDynamicParamStandard()
        {
        }


        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
