/*
 * One photo that belongs to an issue report through the IssueReportId string, stored with SQLite
 * under PhotoId, which JSON calls "Id". Its Location is neither stored nor serialized, so it
 * exists only in memory.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Newtonsoft.Json;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class Photo : BaseModel, IPhoto
    {
        public Photo()
        {
        }

        [JsonProperty(PropertyName = "Id")]
        [PrimaryKey, Indexed]
        public string PhotoId { get; set; }

        public string Url { get; set; }

        public string ThumbnailUrl { get; set; }

        public string IssueReportId { get; set; }

        [Ignore]
        [JsonIgnore]
        public ILocation Location { get; set; }

        public override string ToString()
        {
            return $"[Photo: PhotoId={PhotoId}, Url={Url}, ThumbnailUrl={ThumbnailUrl}]";
        }
    }
}
