/*
 * Positional records that group the Home feature's data (activity entries, two claim arrays for a
 * carousel, and two headline-tile sets) into one immutable HomeData value.
 */
using System;
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Home.Shared;

public record HomeData(
    HomeActivityData[] ActivityData,
    CarouselData CarouselData,
    HeadlineTilesClaimAndSettlementsData HeadlineTilesClaimAndSettlementsData,
    HeadlineTilesAgreementData HeadlineTilesAgreementData);

/// <summary>
/// UrlData is nullable, so an entry may carry no extra Guid; Id is always set.
/// </summary>
public record HomeActivityData(
    DateTimeOffset TimeStamp,
    ActivityLogEvent Type,
    string Item,
    string Person,
    Guid? UrlData,
    Guid Id,
    string ActivityMetaData);

public record CarouselData(
    Claim[] HighestValueEntities,
    Claim[] LongestOutstandingEntities);
