/*
 * Maps home page carousel data into tile arrays for the longest-outstanding and highest-value
 * carousels. Each method returns null if the home data or its carousel data is null. Otherwise it
 * builds one tile per entity, and the two differ only in which list they read and in which line
 * holds the age text.
 */
using System;
using System.Linq;
using ClaimsManagement.Client.Features.Home.Shared.Carousel;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Languages.Features.Home;
using ClaimsManagement.Shared.Features.Home.Shared;
using Humanizer;

namespace ClaimsManagement.Client.Features.Home.Shared.Extensions;

using HomePage = ClaimsManagement.Languages.Features.Home.HomePage;

public static class HomeDataExtensions
{
    public static DataForCarouselTile[] GetLongestOutstanding(this HomeData homeData, string header, string tenantsDefaultCurrencySymbol)
    {
        // The result is null rather than an empty array; CarouselTile skips a null Entities when
        // choosing what to show.
        if (homeData == null) { return null; };
        var carouselData = homeData.CarouselData;
        if (carouselData == null) { return null; };

        // The header is a format string that takes the currency symbol as {0} and the whole-number
        // value as {1}. The age line lowercases Humanizer's relative text, such as "2 hours ago",
        // before it goes into Generated_TimeAgo.
        return carouselData.LongestOutstandingEntities
            .Select(c =>
                new DataForCarouselTile(string.Format(
                    HomePage.Generated_TimeAgo,
                    c.GenerationDate.Humanize().ToLower()),
                    string.Format(header, tenantsDefaultCurrencySymbol, c.Value.FormatValueWithNoDecimalPoints()),
                    c.Name,
                    c.TradingPartnerName,
                    c.AgreementTypeTotals,
                    c.Id))
            .ToArray();
    }

    public static DataForCarouselTile[] GetHighestValue(this HomeData homeData, string header, string tenantsDefaultCurrencySymbol)
    {
        if (homeData == null) { return null; };

        var carouselData = homeData.CarouselData;
        if (carouselData == null) { return null; };

        // Uses the same mapping as GetLongestOutstanding with title and subtitle swapped, so the
        // value heading comes first.
        return carouselData.HighestValueEntities
           .Select(c =>
               new DataForCarouselTile(string.Format(
                   header,
                   tenantsDefaultCurrencySymbol,
                   c.Value.FormatValueWithNoDecimalPoints()),
                   string.Format(
                   HomePage.Generated_TimeAgo,
                   c.GenerationDate.Humanize().ToLower()),
                   c.Name,
                   c.TradingPartnerName,
                   c.AgreementTypeTotals,
                   c.Id))
           .ToArray();
    }
}
