/*
 * Wraps one ContentItem and exposes its fields under summary names for display. Every property
 * reads the wrapped item at call time, so later changes to that item show through without a
 * refresh. Only the places list is computed rather than passed straight along.
 */
using System;
using System.Collections.Generic;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class ContentItemSummaryViewModel : IContentItemSummaryViewModel
    {
        /// <summary>
        /// Keeps the given item without copying or checking it, so a null item makes every property
        /// getter throw.
        /// </summary>
        public ContentItemSummaryViewModel(ContentItem contentItem)
        {
            ContentItem = contentItem;
        }
        public long SummaryItemId
        {
            get
            {
                return ContentItem.ContentItemId;
            }
        }

        public string ContentItemTitle
        {
            get
            {
                return ContentItem.Title;
            }
        }

        public string ContentItemLocation
        {
            get
            {
                return ContentItem.PlaceNames;
            }
        }

        public List<string> ContentItemPlaces
        {
            get
            {
                // A new list is built on each read from each place's name and then sorted, so
                // "Pune, Chennai" comes back as "Chennai, Pune" and callers can change it without
                // touching the item.
                List<string> placeNames = new List<string>();
                foreach (var place in ContentItem.Places) 
                {
                    placeNames.Add(place.PlaceName);
                }

                placeNames.Sort();
                return placeNames;
            }
        }

        public string ContentItemNotifiedTime
        {
            get
            {
                return ContentItem.NotifiedTimeInDisplay;
            }
        }

        public long ContentItemProviderId
        {
            get
            {
                return ContentItem.ProviderId;
            }
        }

        public bool ContentItemRespondEnabled
        {
            get
            {
                return ContentItem.ResponseEnabled;
            }
        }

        public string ContentItemShortDescription
        {
            get
            {
                return ContentItem.ShortDescription;
            }
        }

        public ContentItem ContentItem { get; private set;}
    }
}
