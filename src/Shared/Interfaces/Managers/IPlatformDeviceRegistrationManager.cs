using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Managers
{
    /// <summary>
    /// Handles the registering of a device to the back end API.
    /// </summary>
    public interface IPlatformDeviceRegistrationManager
    {
        bool HaveRegistered { get; }

        /// <summary>
        /// Returns a task the caller can await; the flag chooses whether failures during
        /// registration are logged.
        /// </summary>
        Task RegisterConfiguration(bool logExceptions);
        /// <summary>
        /// Starts registration without returning a task, so the caller cannot await completion or
        /// observe failures.
        /// </summary>
        void RegisterConfigurationNoWait(bool logExceptions);

        string ApplicationVersion { get; }
    }
}
