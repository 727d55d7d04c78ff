// Stands in for the backend's payments API: claims and settlements payments (unique reference per tenant), their search and their allocation to claims and settlements.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Payments.AddPayment.Claims;
using ClaimsManagement.Shared.Features.Payments.AddPayment.Settlements;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.ClaimPaymentAllocation;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Claims.CreatePayment;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.CreatePayment;
using ClaimsManagement.Shared.Features.Payments.PaymentsListing.Settlements.SettlementPaymentAllocation;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using PaymentToAdd = ClaimsManagement.Shared.Features.Payments.Shared.Payment;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>
/// A payment belongs to the claims part or the settlements part. It can be allocated to live,
/// outstanding claims (settlements) of its partner and currency that are not paid in full; each
/// allocation takes the smaller of what the payment has left and what the item still owes. Its
/// status follows from the allocations (PaymentEntity.Status). Reads show the payments of partners
/// the caller may see; changes need Write on the partner (403); collaborators get neither.
/// </summary>
public static class PaymentsEndpoints
{
    private record NewPayment(string? Reference, Guid PartnerId, decimal Value, DateOnly DateReceived, string? CurrencyCode, Guid[]? AllocateTo);

    public static RouteGroupBuilder MapPaymentsEndpoints(this RouteGroupBuilder api)
    {
        // Add payment pages: a Result<Guid, string> body (the client keeps only the status).
        api.MapPut(Route(AddClaimPaymentRequest.RouteTemplate), (AddClaimPaymentRequest request, ApiContext caller, InMemoryStore store)
            => AddAnswer(new AddClaimPaymentRequestValidator().Validate(request).IsValid, request.Payment, caller, store, isSettlement: false))
            .RequireTenant();

        api.MapPut(Route(AddSettlementPaymentRequest.RouteTemplate), (AddSettlementPaymentRequest request, ApiContext caller, InMemoryStore store)
            => AddAnswer(new AddSettlementPaymentRequestValidator().Validate(request).IsValid, request.Payment, caller, store, isSettlement: true))
            .RequireTenant();

        // Create-payment drawer: the new id as a bare Guid.
        api.MapPost(Route(CreateClaimPaymentRequest.RouteTemplate), (CreateClaimPaymentRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var p = request.Payment;
            return CreateAnswer(
                new CreateClaimPaymentRequestValidator().Validate(request).IsValid,
                new NewPayment(p?.PaymentReference, p?.TradingPartnerId ?? Guid.Empty, p?.Value ?? 0m, p?.DateReceived ?? default, p?.CurrencyCode, p?.AllocatedClaimIds),
                caller, store, isSettlement: false);
        }).RequireTenant();

        api.MapPost(Route(CreateSettlementPaymentRequest.RouteTemplate), (CreateSettlementPaymentRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var p = request.Payment;
            return CreateAnswer(
                new CreateSettlementPaymentRequestValidator().Validate(request).IsValid,
                new NewPayment(p?.PaymentReference, p?.TradingPartnerId ?? Guid.Empty, p?.Value ?? 0m, p?.DateReceived ?? default, p?.CurrencyCode, p?.AllocatedSettlementIds),
                caller, store, isSettlement: true);
        }).RequireTenant();

        // Listings.
        api.MapPost(Route(SearchClaimsPaymentsRequest.RouteTemplate), (SearchClaimsPaymentsRequest request, ApiContext caller, InMemoryStore store)
            => new SearchClaimsPaymentsRequestValidator().Validate(request).IsValid
                ? ApiResults.Ok(store.Read(data => Search(data, caller, false, request.SearchString, request.PartnerIds, request.StartDate, request.EndDate, request.Status)
                    .Select(p => new SearchClaimsPaymentsRequest.Payment(
                        p.Id, p.Reference, data.PartnerName(p.TradingPartnerId), p.Value, p.DateReceived,
                        AllocatedItems(data, p).Select(i => new SearchClaimsPaymentsRequest.Claim(i.Id, i.Name)).ToList(),
                        p.Status, data.SymbolOf(p.CurrencyCode), p.CreatedViaApi))
                    .ToArray()))
                : ApiResults.Fail<SearchClaimsPaymentsRequest.Payment[]>(StatusCodes.Status400BadRequest))
            .RequireTenant();

        api.MapPost(Route(SearchSettlementsPaymentsRequest.RouteTemplate), (SearchSettlementsPaymentsRequest request, ApiContext caller, InMemoryStore store)
            => new SearchSettlementsPaymentsRequestValidator().Validate(request).IsValid
                ? ApiResults.Ok(store.Read(data => Search(data, caller, true, request.SearchString, request.PartnerIds, request.StartDate, request.EndDate, request.Status)
                    .Select(p => new SearchSettlementsPaymentsRequest.Payment(
                        p.Id, p.Reference, data.PartnerName(p.TradingPartnerId), p.Value, p.DateReceived,
                        AllocatedItems(data, p).Select(i => new SearchSettlementsPaymentsRequest.Settlement(i.Id, i.Name)).ToList(),
                        p.Status, data.SymbolOf(p.CurrencyCode), p.CreatedViaApi))
                    .ToArray()))
                : ApiResults.Fail<SearchSettlementsPaymentsRequest.Payment[]>(StatusCodes.Status400BadRequest))
            .RequireTenant();

        // What an existing payment can still be allocated to (404 for an unknown payment of the part).
        api.MapPost(Route(GetAllocatableClaimsForPaymentRequest.RouteTemplate), (GetAllocatableClaimsForPaymentRequest request, ApiContext caller, InMemoryStore store)
            => store.Read(data => ForPayment(data, caller, request.PaymentId, isSettlement: false)?
                .Select(i => new ClaimForPaymentAllocation(i.Id, i.Name, i.Value, i.StartDate, i.EndDate)).ToArray()) is { } claims
                ? ApiResults.Ok(claims)
                : ApiResults.Fail<ClaimForPaymentAllocation[]>(StatusCodes.Status404NotFound))
            .RequireTenant();

        api.MapPost(Route(GetAllocatableSettlementsForPaymentRequest.RouteTemplate), (GetAllocatableSettlementsForPaymentRequest request, ApiContext caller, InMemoryStore store)
            => store.Read(data => ForPayment(data, caller, request.PaymentId, isSettlement: true)?
                .Select(i => new GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation(i.Id, i.Name, i.Value, i.StartDate, i.EndDate)).ToArray()) is { } settlements
                ? ApiResults.Ok(settlements)
                : ApiResults.Fail<GetAllocatableSettlementsForPaymentRequest.SettlementForPaymentAllocation[]>(StatusCodes.Status404NotFound))
            .RequireTenant();

        // What a payment not yet saved could be allocated to (partner + currency; blank currency = the tenant's default).
        api.MapPost(Route(GetAllocatableClaimsForNewPaymentRequest.RouteTemplate), (GetAllocatableClaimsForNewPaymentRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => Allocatable(data, caller, request.TradingPartnerId, CurrencyOrDefault(data, caller, request.CurrencyCode), isSettlement: false, payment: null)
                .Select(i => new ClaimForPaymentAllocation(i.Id, i.Name, i.Value, i.StartDate, i.EndDate)).ToArray())))
            .RequireTenant();

        api.MapPost(Route(GetAllocatableSettlementsForNewPaymentRequest.RouteTemplate), (GetAllocatableSettlementsForNewPaymentRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => Allocatable(data, caller, request.TradingPartnerId, CurrencyOrDefault(data, caller, request.CurrencyCode), isSettlement: true, payment: null)
                .Select(i => new SettlementForPaymentAllocation(i.Id, i.Name, i.Value, i.StartDate, i.EndDate)).ToArray())))
            .RequireTenant();

        // Allocate an existing payment (status only).
        api.MapPost(Route(AllocatePaymentToClaimRequest.RouteTemplate), (AllocatePaymentToClaimRequest request, ApiContext caller, InMemoryStore store)
            => AllocateAnswer(store, caller, request.PaymentId, request.ClaimId, isSettlement: false))
            .RequireTenant();

        api.MapPost(Route(AllocatePaymentToSettlementRequest.RouteTemplate), (AllocatePaymentToSettlementRequest request, ApiContext caller, InMemoryStore store)
            => AllocateAnswer(store, caller, request.PaymentId, request.SettlementId, isSettlement: true))
            .RequireTenant();

        return api;
    }

    /// <summary>Shared RouteTemplate ("api/…") relative to the api group.</summary>
    private static string Route(string routeTemplate) => routeTemplate["api/".Length..];

    private static IResult AddAnswer(bool isValid, PaymentToAdd? payment, ApiContext caller, InMemoryStore store, bool isSettlement)
    {
        var (status, id) = isValid && payment is not null
            ? Create(store, caller, isSettlement, new NewPayment(payment.PaymentReference, payment.TradingPartnerId, payment.Value, payment.DateReceived, payment.CurrencyCode, null))
            : (StatusCodes.Status400BadRequest, Guid.Empty);
        return status == StatusCodes.Status200OK ? ApiResults.Bare(Result<Guid, string>.Success(id)) : ApiResults.Status(status);
    }

    private static IResult CreateAnswer(bool isValid, NewPayment payment, ApiContext caller, InMemoryStore store, bool isSettlement)
    {
        var (status, id) = isValid && !string.IsNullOrWhiteSpace(payment.Reference)
            ? Create(store, caller, isSettlement, payment)
            : (StatusCodes.Status400BadRequest, Guid.Empty);
        return status == StatusCodes.Status200OK ? ApiResults.Bare(id) : ApiResults.Status(status);
    }

    /// <summary>
    /// Stores the payment and allocates it, in the given order, to the listed items (all must be
    /// allocatable, else 400; items left when the payment is used up get nothing). 409 when the
    /// tenant already has a payment with this reference (claims or settlements, ignoring case).
    /// </summary>
    private static (int Status, Guid Id) Create(InMemoryStore store, ApiContext caller, bool isSettlement, NewPayment request)
        => store.Write(data =>
        {
            if (data.FindPartner(caller.Tenant, request.PartnerId) is null)
            {
                return (StatusCodes.Status400BadRequest, Guid.Empty);
            }

            if (Access(data, caller, request.PartnerId, isSettlement) != PermissionType.Write)
            {
                return (StatusCodes.Status403Forbidden, Guid.Empty);
            }

            var reference = request.Reference!.Trim();
            if (data.Payments.Any(p => p.TenantKey == caller.Tenant && string.Equals(p.Reference.Trim(), reference, StringComparison.OrdinalIgnoreCase)))
            {
                return (StatusCodes.Status409Conflict, Guid.Empty);
            }

            var payment = new PaymentEntity
            {
                Id = Guid.NewGuid(),
                TenantKey = caller.Tenant,
                IsSettlement = isSettlement,
                Reference = reference,
                TradingPartnerId = request.PartnerId,
                Value = request.Value,
                DateReceived = request.DateReceived == default ? DateOnly.FromDateTime(DateTime.UtcNow) : request.DateReceived,
                CurrencyCode = CurrencyOrDefault(data, caller, request.CurrencyCode),
                CreatedViaApi = false,
                CreatedAt = DateTimeOffset.UtcNow,
                CreatedBy = caller.UserKey,
            };

            var allocatable = Allocatable(data, caller, payment.TradingPartnerId, payment.CurrencyCode, isSettlement, payment).ToDictionary(i => i.Id);
            var targets = (request.AllocateTo ?? []).Distinct().ToList();
            if (targets.Any(id => !allocatable.ContainsKey(id)))
            {
                return (StatusCodes.Status400BadRequest, Guid.Empty);
            }

            data.Payments.Add(payment);
            data.LogActivity(
                caller,
                isSettlement ? ActivityLogEvent.SettlementPaymentCreated : ActivityLogEvent.ClaimPaymentCreated,
                metadata: new { paymentReference = payment.Reference, paymentCurrency = payment.CurrencyCode, paymentValue = payment.Value },
                urlData: $"paymentId={payment.Id}");
            foreach (var id in targets)
            {
                Allocate(data, caller, payment, allocatable[id]);
            }

            return (StatusCodes.Status200OK, payment.Id);
        });

    private static IResult AllocateAnswer(InMemoryStore store, ApiContext caller, Guid paymentId, Guid itemId, bool isSettlement)
        => ApiResults.Status(store.Write(data =>
        {
            if (data.FindPayment(caller.Tenant, paymentId) is not { } payment || payment.IsSettlement != isSettlement)
            {
                return StatusCodes.Status404NotFound;
            }

            if (Access(data, caller, payment.TradingPartnerId, isSettlement) != PermissionType.Write)
            {
                return StatusCodes.Status403Forbidden;
            }

            var item = Allocatable(data, caller, payment.TradingPartnerId, payment.CurrencyCode, isSettlement, payment).FirstOrDefault(i => i.Id == itemId);
            return item is not null && Allocate(data, caller, payment, item) ? StatusCodes.Status200OK : StatusCodes.Status400BadRequest;
        }));

    /// <summary>Payments are internal: collaborators get no access, other users their access to the partner.</summary>
    private static PermissionType? Access(StoreData data, ApiContext caller, Guid partnerId, bool isSettlement)
        => data.UserTypeIn(caller.UserKey, caller.Tenant)?.IsInternal() == true
            ? data.AccessToPartner(caller.UserKey, caller.Tenant, partnerId, isSettlement)
            : null;

    /// <summary>Allocates what the payment has left, up to what the item still owes; logs it. False when nothing is left.</summary>
    private static bool Allocate(StoreData data, ApiContext caller, PaymentEntity payment, ClaimOrSettlementEntity item)
    {
        var left = payment.Value - payment.AllocatedValue;
        var value = Owed(data, item) is { } owed ? Math.Min(left, owed) : left;
        if (value <= 0m)
        {
            return false;
        }

        payment.Allocations.Add(new PaymentAllocationEntity { ClaimOrSettlementId = item.Id, Value = value, AllocatedAt = DateTimeOffset.UtcNow });
        data.LogActivity(
            caller,
            item.IsSettlement ? ActivityLogEvent.SettlementPaymentAllocated : ActivityLogEvent.ClaimPaymentAllocated,
            item,
            new { currency = payment.CurrencyCode, allocationValue = value, paymentReference = payment.Reference });
        return true;
    }

    /// <summary>What the item's value still lacks after all allocations to it; null while it has no value.</summary>
    private static decimal? Owed(StoreData data, ClaimOrSettlementEntity item)
        => item.Value - data.Payments
            .Where(p => p.TenantKey == item.TenantKey)
            .SelectMany(p => p.Allocations)
            .Where(a => a.ClaimOrSettlementId == item.Id)
            .Sum(a => a.Value);

    /// <summary>
    /// Live claims (settlements) the caller may see, of the partner and currency, in an outstanding
    /// status and not paid in full; with a payment: not yet allocated from it, none once it is used up.
    /// </summary>
    private static IEnumerable<ClaimOrSettlementEntity> Allocatable(StoreData data, ApiContext caller, Guid partnerId, string currencyCode, bool isSettlement, PaymentEntity? payment)
        => payment is not null && payment.AllocatedValue >= payment.Value
            ? []
            : data.VisibleItems(caller.UserKey, caller.Tenant, isSettlement)
                .Where(i => i.TradingPartnerId == partnerId
                    && string.Equals(i.CurrencyCode, currencyCode, StringComparison.OrdinalIgnoreCase)
                    && ClaimStatusGroups.Outstanding.Contains(i.Status)
                    && Owed(data, i) is not <= 0m
                    && (payment is null || payment.Allocations.All(a => a.ClaimOrSettlementId != i.Id)))
                .OrderBy(i => i.EndDate)
                .ThenBy(i => i.Name)
                .ToList();

    private static List<ClaimOrSettlementEntity>? ForPayment(StoreData data, ApiContext caller, Guid paymentId, bool isSettlement)
        => data.FindPayment(caller.Tenant, paymentId) is { } payment && payment.IsSettlement == isSettlement
            && Access(data, caller, payment.TradingPartnerId, isSettlement) is not null
                ? Allocatable(data, caller, payment.TradingPartnerId, payment.CurrencyCode, isSettlement, payment).ToList()
                : null;

    private static string CurrencyOrDefault(StoreData data, ApiContext caller, string? currencyCode)
        => string.IsNullOrWhiteSpace(currencyCode) ? data.DefaultCurrencyOf(caller.Tenant)?.Code ?? "" : currencyCode.Trim().ToUpperInvariant();

    /// <summary>
    /// Payments of the part whose partner the caller may see, filtered by partners, date received
    /// range, derived status and a text found in the reference, the partner's name or an allocated
    /// item's name; newest first.
    /// </summary>
    private static IEnumerable<PaymentEntity> Search(
        StoreData data, ApiContext caller, bool isSettlement, string? searchString, List<Guid>? partnerIds, DateOnly? startDate, DateOnly? endDate, PaymentStatus? status)
        => data.Payments
            .Where(p => p.TenantKey == caller.Tenant && p.IsSettlement == isSettlement)
            .Where(p => partnerIds is not { Count: > 0 } || partnerIds.Contains(p.TradingPartnerId))
            .Where(p => (startDate is null || p.DateReceived >= startDate) && (endDate is null || p.DateReceived <= endDate))
            .Where(p => status is null || p.Status == status)
            .Where(p => string.IsNullOrWhiteSpace(searchString)
                || SharedEndpoints.NameMatches(p.Reference, searchString)
                || SharedEndpoints.NameMatches(data.PartnerName(p.TradingPartnerId), searchString)
                || AllocatedItems(data, p).Any(i => SharedEndpoints.NameMatches(i.Name, searchString)))
            .Where(p => Access(data, caller, p.TradingPartnerId, isSettlement) is not null)
            .OrderByDescending(p => p.DateReceived)
            .ThenBy(p => p.Reference)
            .ToList();

    /// <summary>The claims (settlements) the payment is allocated to, once each, in allocation order.</summary>
    private static IEnumerable<ClaimOrSettlementEntity> AllocatedItems(StoreData data, PaymentEntity payment)
        => payment.Allocations
            .Select(a => a.ClaimOrSettlementId)
            .Distinct()
            .Select(id => data.FindItem(payment.TenantKey, id))
            .Where(i => i is not null)
            .Select(i => i!);
}
