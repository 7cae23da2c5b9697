using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Managers
{
    /// <summary>
    /// Handles the generation of platform notifications given a user notification.
    /// </summary>
    public interface IPlatformNotificationManager
    {
        /// <summary>
        /// Builds and shows a platform notification from the given user notification.
        /// </summary>
        void NotifyUser(IUserNotification userNotification);
    }
}
