using System;
using System.Collections.Generic;
using MediatR;

namespace ClaimsManagement.Shared.Features.SettingsHierarchy;

/// <summary>
/// Request to retrieve the available list of custom price calendars.
/// </summary>
public record GetCustomCalendarsRequest : IRequest<Result<Dictionary<Guid, string>>>
{
    /// <summary>
    /// The client and server share this route. The result maps each calendar's Guid to a string.
    /// </summary>
    public const string RouteTemplate = "api/get-custom-calendars";
}

/// <summary>
/// Request to get the available dimensions for a granularity
/// </summary>
public class GetDimensionsForGranularityRequest : IRequest<Result<Dictionary<string, string>>>
{
    /// <summary>
    /// The client and server share this route. The request carries no granularity value of its own.
    /// </summary>
    public const string RouteTemplate = "api/get-dimensions";
}
