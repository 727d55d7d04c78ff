/*
 * Immutable activity-log entry recording an event, its tenant, optional user, timestamp, JSON
 * payload and optional claim or settlement link.
 */
using ClaimsManagement.Shared.Features.Shared;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Activity;

public record Activity(Guid Id, Guid TenantId, Guid? UserKey, ActivityLogEvent Event, DateTimeOffset Timestamp, string JsonPayload, string UserName, Guid? ClaimOrSettlementId, string? ClaimOrSettlementName);
