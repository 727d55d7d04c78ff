using System;
using ClaimsManagement.Shared.Features.Home.Shared;

namespace ClaimsManagement.Client.Features.Home.Shared.Carousel;

/// <summary>
/// Immutable carousel tile: four display strings, agreement-type totals and the identifier used in
/// the entity's link.
/// </summary>
public record DataForCarouselTile(
    string Title, 
    string Subtitle, 
    string DetailTitle, 
    string DetailSubtitle, 
    AgreementTypeTotal[] AgreementTypeTotals, 
    Guid UrlData);
