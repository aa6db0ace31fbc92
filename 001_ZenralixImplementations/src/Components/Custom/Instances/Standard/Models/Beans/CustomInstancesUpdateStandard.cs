/*
 * Records a batch update for one custom object: CoId, time, count and status, built from values or
 * from a DTO whose status is JSON text.
 */
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class CustomInstancesUpdateStandard : CustomInstancesUpdate
    {
        public CustomInstancesUpdateStandard()
        {
        }

        public CustomInstancesUpdateStandard(CustomInstancesUpdateDto dto)
        {
            _coId = dto.CoId;
            _time = dto.Time;
            _count = dto.Count;
            // Must hold JSON, such as a quoted enum name or a number.
            _status = JsonConvert.DeserializeObject<CustomInstancesUpdateStatuses>(dto.Status);
        }

        public CustomInstancesUpdateStandard(int coId, long time, int count, CustomInstancesUpdateStatuses status)
        {
            _coId = coId;
            _time = time;
            _count = count;
            _status = status;
        }
    }
}
