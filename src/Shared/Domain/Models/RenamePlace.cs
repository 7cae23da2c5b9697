/*
 * Stores a place name with PlaceId as the key, so each place can have at most one such row.
 */
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class RenamePlace : BaseModel
    {
        [PrimaryKey, Indexed]
        public long PlaceId { get; set; }

        public string PlaceName { get; set; }

        public override string ToString()
        {
            return $"[RenamePlace: PlaceId={PlaceId}, PlaceName={PlaceName}";
        }
    }
}
