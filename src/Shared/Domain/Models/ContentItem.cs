/*
 * Models a content post that is stored with SQLite and read from JSON, where the "Id" field fills
 * ContentItemId. Read-only properties build display values from the stored data: a share URL with
 * trailing underscores removed, a default logo file name taken from the provider code, a sorted
 * list of place names and a fuzzy notification time. Places and ContentItemPlaces are marked
 * Ignore, so the caller must fill them after loading from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Newtonsoft.Json;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class ContentItem : BaseModel, IContentItem
    {
        public ContentItem()
        {
        }

        [JsonProperty(PropertyName = "Id")]
        [PrimaryKey, Indexed]
        public long ContentItemId { get; set; }

        public string PublicId { get; set; }

        private string publicPostURL;

        public string PublicPostURL
        {
            get
            {
                // If the URL ends with an '_'... Strip the trailing underscores
                if (!string.IsNullOrEmpty(publicPostURL) && publicPostURL.EndsWith("_"))
                {
                    // TrimEnd removes every trailing underscore, so "post__" is returned as
                    // "post"; the field itself keeps the raw value.
                    return publicPostURL.TrimEnd('_');
                }
                return publicPostURL;
            }
            set
            {
                publicPostURL = value;
            }
        }

        // Property to return a post URL, the link for currently, this can be changed as neeeded.
        public string SharePostText
        {
            get
            {
                // Returns PublicPostURL, so the share text has the same underscore trimming.
                return PublicPostURL;
            }
        }

        public long SolutionId { get; set; }

        public long ProviderId { get; set; }

        public string ProviderCode { get; set; }

        private string _logoFilename;

        public string LogoFilename
        {
            get
            {
                // With no file name set, builds one from ProviderCode with dots turned into
                // underscores, so "city.parks" gives "city_parks_logo.png"; if ProviderCode is
                // also null the result is "_logo.png", because a null string concatenates as
                // empty.
                return _logoFilename ?? ProviderCode?.Replace('.', '_') + "_logo.png";
            }
            set
            {
                _logoFilename = value;
            }
        }

        public long TopicId { get; set; }

        public string TopicName { get; set; }

        public string Title { get; set; }

        public string ShortDescription { get; set; }

        public string Description { get; set; }

        public DateTime? PublishFrom { get; set; }
        public DateTime? PublishTo { get; set; }

        public DateTime? ViewedDateTime { get; set; }

        public DateTime? NotifiedDateTime { get; set; }

        public bool ResponseEnabled { get; set; }

        public string ExternalLinkUrl { get; set; }
        public string ExternalLinkText { get; set; }

        [Ignore]
        public List<ContentItemPlace> ContentItemPlaces { get; set; }

        private IList<IPlace> places;
        [Ignore]
        public IList<IPlace> Places 
        {
            get { return places; }
            set { places = value; }
        }

        public string PlaceNames
        {
            // Sorts names alphabetically and joins them with ", ", so Zeta and Alpha give "Alpha,
            // Zeta"; a null or empty Places list shows "(Place was deleted)".
            get => Places != null && Places.Count > 0 ? string.Join(", ", Places.OrderBy(x => x.PlaceName).Select(x => x.PlaceName)) : "(Place was deleted)";
        }

        public bool IsThanked { get; set; }

        public bool HasShownOnListView { get; set; }

        public string NotifiedTimeInDisplay { get => NotifiedDateTime.ToFuzzyTimeStamp(); }

        public override string ToString()
        {
            // A missing PublishTo prints "Null", while a null PublishFrom prints as empty text.
            return $"[ContentItemBase: ContentItemId={ContentItemId}, SolutionId={SolutionId}, ProviderId={ProviderId}, Title={Title}, ShortDescription={ShortDescription}, Description={Description}, PublishFrom={PublishFrom}, PublishTo?={(PublishTo.HasValue ? PublishTo.Value.ToString() : "Null")}]";
        }
    }
}
