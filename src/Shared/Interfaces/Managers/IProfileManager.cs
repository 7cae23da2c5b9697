/*
 * Declares asynchronous profile operations: adding a place, which returns an IPlace, and renaming
 * a place.
 */
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Managers
{
    public interface IProfileManager
    {
        Task<IPlace> AddPlace(IPlace place);
        Task RenamePlace(RenamePlace place);
    }
}
