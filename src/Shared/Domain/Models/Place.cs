/*
 * A named place with an address, stored with SQLite under PlaceId; its coordinates are held in a
 * separate Location that LocationId refers to, and LocationId is left out of JSON.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Newtonsoft.Json;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class Place : BaseModel, IPlace
    {
        public Place()
        {
        }

        [PrimaryKey, Indexed]
        public long PlaceId { get; set; }

        public string PlaceName { get; set; }

        public string AddressText { get; set; }

        /// <summary>
        /// Worked out from AddressText on every read; it is never stored.
        /// </summary>
        public string AddressTextWithoutCountry { get => StringHelpers.AddressTextWithoutCountry(AddressText); }

        public string ExternalPlaceId { get; set; }

        [JsonIgnore]
        public string LocationId { get; set; }

        private ILocation location;
        [Ignore]
        public ILocation Location 
        {
            get
            {
                // Never returns null, because an empty Location is created on first read. That new
                // object has no LocationId and is not tied to this place's LocationId property.
                if (location == null)
                {
                    location = new Location();
                }

                return location;   
            }
            set
            {
                location = value;
            }
        }

        public override string ToString()
        {
            return $"[LocationBase: PlaceName={PlaceName}, AddressText={AddressText}, LocationId={LocationId}, ExternalPlaceId={ExternalPlaceId}]";
        }
    }
}
