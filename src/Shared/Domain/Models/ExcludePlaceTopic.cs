/*
 * Records that a topic is excluded for a place, along with the content item the exclusion came
 * from. It has no SQLite attributes and no BaseModel base.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class ExcludePlaceTopic : IExcludePlaceTopic
    {
        /// <summary>
        /// Sets only the three linking ids; ExcludePlaceTopicId stays 0 until it is assigned
        /// separately.
        /// </summary>
        public ExcludePlaceTopic( long placeId
                                , long topicId
                                , long contentItemId
                                )
        {
            PlaceId = placeId;
            TopicId = topicId;
            ContentItemId = contentItemId;
        }

        public long ExcludePlaceTopicId { get; set; }

        public long PlaceId { get; set; }

        public long TopicId { get; set; }

        public long ContentItemId { get; set; }

        public override string ToString()
        {
            return $"[ExcludePlaceTopic: ExcludePlaceTopicId={ExcludePlaceTopicId}, PlaceId={PlaceId}, TopicId={TopicId}, ContentITem={ContentItemId}]";
        }
    }
}
