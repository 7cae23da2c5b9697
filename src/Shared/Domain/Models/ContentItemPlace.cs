/*
 * Links one place to one content item; the unique composite index UContentItemPlace over PlaceId
 * and then ContentItemId stops the database from holding the same pair twice.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class ContentItemPlace : BaseModel, IContentItemPlace
    {
        public ContentItemPlace()
        {
        }

        [PrimaryKey, Indexed]
        public long ContentItemPlaceId { get; set; }

        [Indexed(Name = "UContentItemPlace", Order = 1, Unique = true)]
        public long PlaceId { get; set; }

        [Indexed(Name = "UContentItemPlace", Order = 2, Unique = true)]
        public long ContentItemId { get; set; }
    }
}
