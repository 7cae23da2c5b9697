/*
 * Base for domain models, holding an IsDirty flag that is set false on construction and a
 * DeviceModified time, both excluded from JSON by JsonIgnore.
 */
using System;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    [Serializable]
    public class BaseModel : IBaseModel
    {
        public BaseModel()
        {
            IsDirty = false;
        }

        [JsonIgnore]
        public DateTime DeviceModified { get; set; }

        [JsonIgnore]
        public bool IsDirty { get; set; }
    }
}
