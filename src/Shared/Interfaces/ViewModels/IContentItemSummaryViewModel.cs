/*
 * Adds content item display fields to a long-keyed summary. The item's places are a list of
 * strings, and the concrete ContentItem is exposed alongside the formatted text.
 */
using System.Collections.Generic;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

public interface IContentItemSummaryViewModel : ISummaryViewModel
{
    string ContentItemTitle { get; }
    string ContentItemLocation { get; }
    List<string> ContentItemPlaces { get; }
    string ContentItemShortDescription { get; }
    string ContentItemNotifiedTime { get; }
    long ContentItemProviderId { get; }
    bool ContentItemRespondEnabled { get; }
    ContentItem ContentItem { get; }
}
