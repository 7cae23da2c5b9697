/*
 * Holds one place's id, name and address for a list row; the values are set once through the
 * constructor and can only be read afterwards.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class PlaceSummaryViewModel : IPlaceSummaryViewModel
    {
       
        public PlaceSummaryViewModel(long summaryItemId, string placeName, string placeAddress)
        {
            PlaceName = placeName;
            PlaceAddress = placeAddress;
            SummaryItemId = summaryItemId;
        }

        public string PlaceName { get; private set; }
        public string PlaceAddress { get; private set; }
        /// <summary>
        /// Compared with place ids when a row is looked up or deleted.
        /// </summary>
        public long SummaryItemId { get; private set; }
    }
}
