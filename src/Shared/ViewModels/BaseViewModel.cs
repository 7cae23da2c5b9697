/*
 * Holds the device, repository and logging services given at construction. Derived view models
 * reach them through protected properties that only this class can set.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class BaseViewModel
    {
        protected IDeviceManager DeviceManager { get; private set; }
        protected IAntennoRepository AntennoRepository { get; private set; }
        protected ILoggingManager LoggingManager { get; private set; }

        /// <summary>
        /// Stores each argument as given with no null check, so a missing service fails only when a
        /// subclass uses it.
        /// </summary>
        public BaseViewModel(
            IDeviceManager deviceManager,
            IAntennoRepository antennoRepository,
            ILoggingManager loggingManager)
        {
            DeviceManager = deviceManager;
            AntennoRepository = antennoRepository;
            LoggingManager = loggingManager;
        }
    }
}
