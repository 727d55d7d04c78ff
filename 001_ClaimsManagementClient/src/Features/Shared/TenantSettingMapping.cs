/*
 * Mutable holder for one tenant's client-side settings: its id, the switch between showing
 * settlements or claims, an optional default currency, identifier, name and auto-scheduling flag.
 * The constructor sets every property; the currency argument may be omitted and then stays null.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;
using MediatR;
using System;

namespace ClaimsManagement.Client.Features.Shared;

public class TenantSettingMapping
{
    public TenantSettingMapping(Guid id, bool showSettlementsInsteadOfClaims, string? tenantIdentifier, string? tenantName, bool enableAutoScheduling, GetUserTenantsRequest.DefaultCurrency? currency = null)
    {
        Id = id;
        ShowSettlementsInsteadOfClaims = showSettlementsInsteadOfClaims;
        DefaultCurrency = currency;
        TenantIdentifier = tenantIdentifier;
        TenantName = tenantName;
        EnableAutoScheduling = enableAutoScheduling;
    }

    /// <summary>
    /// Setters are public, so any value can be changed after construction.
    /// </summary>
    public Guid Id { get; set; }
    public bool ShowSettlementsInsteadOfClaims { get; set; }
    public GetUserTenantsRequest.DefaultCurrency? DefaultCurrency { get; set; }
    public string? TenantIdentifier { get; set; }
    public string? TenantName { get; set; }
    public bool EnableAutoScheduling { get; set; }
}
