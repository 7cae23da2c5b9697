/*
 * Forwards place additions and renames to a profile service resolved from BootStrapper at
 * construction, returning the service's result for additions.
 */
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;

namespace Selvavan.Antenno.Mobile.Shared.Managers
{
    public class ProfileManager : IProfileManager
    {
        private readonly IAntennoRepository _antennoRepository;
        private readonly IProfileService _profileService;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProfileManager" /> class.
        /// </summary>
        /// <param name="antennoRepository">Antenno repository.</param>
        public ProfileManager(IAntennoRepository antennoRepository)
        {
            _antennoRepository = antennoRepository;
            // The profile service must be registered with BootStrapper before this manager is
            // created, because it is resolved here rather than passed in.
            _profileService = BootStrapper.Resolve<IProfileService>();
        }

        /// <summary>
        ///     Add the specified place.
        /// </summary>
        /// <returns>The added place.</returns>
        /// <param name="place">Place.</param>
        public async Task<IPlace> AddPlace(IPlace place)
        {
            return await _profileService.AddPlace(place);
        }


        public async Task RenamePlace(RenamePlace place)
        {
            await _profileService.RenamePlace(place);
        }
         
    }
}
