using System;
using System.Collections.Generic;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models
{
    /// <summary>
    /// This is the interface for the content item model from the server
    /// </summary>
    public interface IContentItem : IBaseModel
    {
        long ContentItemId { get; set; }
        long SolutionId { get; set; }
        long ProviderId { get; set; }
        string ProviderCode { get; set; }
        string PublicId { get; set; }
        string PublicPostURL { get; set; }
        /// <summary>
        /// Read-only text built for sharing, presumably from the title and PublicPostURL.
        /// </summary>
        string SharePostText { get; }
        string LogoFilename { get; set; }
        long TopicId { get; set; }
        string TopicName { get; set; }
        string Title { get; set; }
        string ShortDescription { get; set; }
        string Description { get; set; }
        DateTime? PublishFrom { get; set; }
        DateTime? PublishTo { get; set; }
        /// <summary>
        /// Null until the user opens the post.
        /// </summary>
        DateTime? ViewedDateTime { get; set; }
        DateTime? NotifiedDateTime { get; set; }
        string ExternalLinkUrl { get; set; }
        string ExternalLinkText { get; set; }
        bool ResponseEnabled { get; set; }
        bool IsThanked { get; set; }
        /// <summary>
        /// Tracks whether a list-view impression has already been recorded, so one is not sent
        /// twice.
        /// </summary>
        bool HasShownOnListView { get; set; }

        // This is not present in the list of ContentItems retrieved from the server, it is added in order to associate a ContentItem with the Places it is
        // associated to. This also makes it able to be set as part of the ContentItem table retrieve operations
        List<ContentItemPlace> ContentItemPlaces { get; set; }

        // Not Saved to Database, this field is populated on retrieving a ContentItem that has been added to the database before
        // It is used for displaying in the ContentItemAdapter/UnviewedNotificationsFragment to let user know which places the content item was notified about
        string PlaceNames { get; }

        //Added for Ios Clone
        IList<IPlace> Places { get; set; }

        // This is here since the property can be use to calculate a string which is used to describe what time the ContentItem was notified to the user
        // this can be used by the CustomView content item (and other views which display the ContentItem)
        string NotifiedTimeInDisplay { get; }
    }
}
