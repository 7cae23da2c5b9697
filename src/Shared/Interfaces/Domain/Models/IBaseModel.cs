using System;
using System.Linq;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// Base contract for stored models: the caller sets the change timestamp and may skip the dirty
    /// check.
    /// </summary>
    public interface IBaseModel
    {
        // This is the datetime stamp which MUST be provided by the calling code - i.e. the datetime which it was modified/created - not that this is DIFFERENT from DeviceLastActiveDate
        DateTime DeviceModified { get; set; }

        // If you already know the model is dirty and don't want the Manager to check it then set the isDirty to true so it doesn't check records
        bool IsDirty { get; set; }
    }
}
