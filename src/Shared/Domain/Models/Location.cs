/*
 * A latitude and longitude pair under a string key that JsonIgnore keeps out of JSON; both
 * coordinates may be null.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Newtonsoft.Json;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class Location : BaseModel, ILocation
    {
        public Location()
        {
        }

        [PrimaryKey, Indexed, JsonIgnore]
        public string LocationId { get; set; }

        public double? Lat { get; set; }

        public double? Lng { get; set; }

        public override string ToString()
        {
            // Missing coordinates print "null"; present ones are formatted with the culture from
            // Configuration.GetCultureInfo, which fixes the decimal separator.
            return $"[Location: LocationId={LocationId}, Latitude={(Lat.HasValue ? Lat.Value.ToString(Configuration.GetCultureInfo) : "null")}, Longitude={(Lng.HasValue ? Lng.Value.ToString(Configuration.GetCultureInfo) : "null")}]";
        }
    }
}
