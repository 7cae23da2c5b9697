namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for our ExcludedPlaceTopic which is an excluded topic for a single place which is on this device
    /// </summary>
    public interface IExcludePlaceTopic
    {
        /// <summary>
        /// One row excludes one topic for one place.
        /// </summary>
        long ExcludePlaceTopicId { get; set; }

        long PlaceId { get; set; }

        long TopicId { get; set; }

        long ContentItemId { get; set; }
    }
}
