using System.Linq;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for our Place which is a place that a device has added to their Place list
    /// </summary>
    public interface IPlace : IBaseModel
    {
        long PlaceId { get; set; }

        string PlaceName { get; set; }

        string AddressText { get; set; }

        /// <summary>
        /// Read-only form of AddressText with the country removed, for display.
        /// </summary>
        string AddressTextWithoutCountry { get; }

        // we use this to pull more location details when checking for changes
        string ExternalPlaceId { get; set; }

        // This is the unique location Id from our LocationTable. This is stored locally to navigate back to the location table for
        // checking details against google place Ids to verify that the same address returns the same place ids for location changes
        string LocationId { get; set; }

        ILocation Location { get; set; }
    }
}
