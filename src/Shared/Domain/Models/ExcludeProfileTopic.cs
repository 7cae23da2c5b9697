/*
 * Records that a topic is excluded for a configuration profile, along with the content item the
 * exclusion came from, and uses the same shape as the place-based exclusion.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class ExcludeProfileTopic : IExcludeProfileTopic
    {
        /// <summary>
        /// Fills only the linking ids; ExcludeProfileTopicId stays 0 unless it is assigned later.
        /// </summary>
        public ExcludeProfileTopic( long configProfileId
                                    , long topicId
                                    , long contentItemId
                                    )
        {
            ConfigProfileId = configProfileId;
            TopicId = topicId;
            ContentItemId = contentItemId;
        }

        public long ExcludeProfileTopicId { get; set; }

        /// <summary>
        /// Written to JSON as "ProfileId", so the wire name differs from the property name.
        /// </summary>
        [JsonProperty(PropertyName = "ProfileId")]
        public long ConfigProfileId { get; set; }

        public long TopicId { get; set; }

        public long ContentItemId { get; set; }

        public override string ToString()
        {
            return $"[ExcludeProfileTopic: ExcludeProfileTopicId={ExcludeProfileTopicId}, ConfigProfileId={ConfigProfileId}, TopicId={TopicId}, ContentItemId={ContentItemId}]";
        }
    }
}
