// Stands in for the backend's manage-a-claim/settlement API: the detail view, saving, agreements, comments, lead collaborators, subscriptions, post, settle, delete.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.ManageClaim.ClaimAgreementDetails;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement;
using ClaimsManagement.Shared.Features.Manage.ManageSettlement.SettlementAgreementDetails;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Comments;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using Activity = ClaimsManagement.Shared.Features.Manage.Shared.Activity.Activity;
using Agreement = ClaimsManagement.Shared.Features.Manage.Shared.Agreement;
using Comment = ClaimsManagement.Shared.Features.Manage.Shared.Comment;
using File = ClaimsManagement.Shared.Features.Manage.Shared.File;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>
/// One claim or settlement page: everything here works on one stored item, found by id in the
/// caller's tenant. Rules: seeing needs any access (PermissionRules.AccessToItem); changing needs
/// Write; lifecycle changes (save, agreements, adjust, workflow resolution, post, settle, delete,
/// lead collaborators, hiding attachments) need an internal user with Write; a deleted item only
/// answers reads. Workflow actions are in ManageEndpoints.Workflow.cs, files and the ERP file in
/// ManageEndpoints.Files.cs.
/// </summary>
public static partial class ManageEndpoints
{
    private enum Need
    {
        See,
        Write,
        InternalWrite,
    }

    public static RouteGroupBuilder MapManageEndpoints(this RouteGroupBuilder api)
    {
        api.MapGet("claim/{id:guid}", (Guid id, ApiContext caller, InMemoryStore store, IConfiguration configuration)
            => GetDetail(store, caller, id, isSettlement: false, configuration)).RequireTenant();
        api.MapGet("settlement/{id:guid}", (Guid id, ApiContext caller, InMemoryStore store, IConfiguration configuration)
            => GetDetail(store, caller, id, isSettlement: true, configuration)).RequireTenant();

        api.MapDelete("claim/{id:guid}", (Guid id, ApiContext caller, InMemoryStore store)
            => Delete(store, caller, id, isSettlement: false)).RequireTenant();
        api.MapDelete("settlement/{id:guid}", (Guid id, ApiContext caller, InMemoryStore store)
            => Delete(store, caller, id, isSettlement: true)).RequireTenant();

        api.MapPatch("claim/{id:guid}/post", (Guid id, ApiContext caller, InMemoryStore store)
            => Post(store, caller, id, isSettlement: false)).RequireTenant();
        api.MapPatch("settlement/{id:guid}/post", (Guid id, ApiContext caller, InMemoryStore store)
            => Post(store, caller, id, isSettlement: true)).RequireTenant();

        api.MapPatch("claim/{id:guid}/settle", (Guid id, ApiContext caller, InMemoryStore store)
            => Settle(store, caller, id, isSettlement: false)).RequireTenant();
        api.MapPatch("settlement/{id:guid}/settle", (Guid id, ApiContext caller, InMemoryStore store)
            => Settle(store, caller, id, isSettlement: true)).RequireTenant();

        api.MapPost("save-claim", (SaveClaimRequest request, ApiContext caller, InMemoryStore store)
            => new ClaimToSave.ClaimToSaveValidator().Validate(request.Claim).IsValid
                ? Save(store, caller, request.Claim.Id, isSettlement: false, request.Claim.Name, request.Claim.Agreements)
                : ApiResults.Status(StatusCodes.Status400BadRequest)).RequireTenant();
        api.MapPost("save-settlement", (SaveSettlementRequest request, ApiContext caller, InMemoryStore store)
            => new SettlementToSave.SettlementToSaveValidator().Validate(request.Settlement).IsValid
                ? Save(store, caller, request.Settlement.Id, isSettlement: true, request.Settlement.Name, request.Settlement.Agreements)
                : ApiResults.Status(StatusCodes.Status400BadRequest)).RequireTenant();

        // true = another live claim (settlement) of the tenant already has this name.
        api.MapPost("check-duplicate-names-on-update", (CheckDuplicateClaimNamesOnUpdateRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => NameTaken(data, caller.Tenant, request.Claim.Id, isSettlement: false, request.Claim.Name)))).RequireTenant();
        api.MapPost("check-duplicate-settlement-names-on-update", (CheckDuplicateSettlementNamesOnUpdateRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => NameTaken(data, caller.Tenant, request.Settlement.Id, isSettlement: true, request.Settlement.Name)))).RequireTenant();

        api.MapPost("get-agreements-to-add-to-claim", (GetValidAgreementsToAddToClaimRequest request, ApiContext caller, InMemoryStore store)
            => AgreementsToAdd(store, caller, request.ClaimId, isSettlement: false, request.AgreementIdsOnClaim, request.SearchTerm)).RequireTenant();
        api.MapPost("get-agreements-to-add-to-settlement", (GetValidAgreementsToAddToSettlementRequest request, ApiContext caller, InMemoryStore store)
            => AgreementsToAdd(store, caller, request.SettlementId, isSettlement: true, request.AgreementIdsOnSettlement, request.SearchTerm)).RequireTenant();

        api.MapPost("save-claim-erp-column-values", (SaveClaimAgreementDetailsRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var details = request.ClaimAgreementDetails;
            return new ClaimAgreementDetailsModelValidator().Validate(request).IsValid
                ? SaveAgreementDetails(store, caller, details.ClaimId, isSettlement: false, details.AgreementId, details.ErpColumnValues, details.SelectedTax)
                : ApiResults.Status(StatusCodes.Status400BadRequest);
        }).RequireTenant();
        api.MapPost("save-settlement-erp-column-values", (SaveSettlementAgreementDetailsRequest request, ApiContext caller, InMemoryStore store) =>
        {
            var details = request.SettlementAgreementDetails;
            return new SettlementAgreementDetailsModelValidator().Validate(request).IsValid
                ? SaveAgreementDetails(store, caller, details.SettlementId, isSettlement: true, details.AgreementId, details.ErpColumnValues, details.SelectedTax)
                : ApiResults.Status(StatusCodes.Status400BadRequest);
        }).RequireTenant();

        api.MapPost("save-comment", (SaveCommentRequest request, ApiContext caller, InMemoryStore store, IConfiguration configuration)
            => new SaveCommentRequestValidator().Validate(request).IsValid
                ? SaveComment(store, caller, request.CommentToSave, FeatureFlags.IsOn(configuration, FeatureFlagNames.InternalComments))
                : ApiResults.Status(StatusCodes.Status400BadRequest)).RequireTenant();
        api.MapDelete("delete-comment/{id:guid}/{commentId:guid}", (Guid id, Guid commentId, ApiContext caller, InMemoryStore store)
            => DeleteComment(store, caller, id, commentId)).RequireTenant();

        // Candidates are the item's trading partner's lead collaborators; isSelected = included on the item.
        api.MapGet("get-lead-collaborators/{id:guid}", (Guid id, string? searchTerm, ApiContext caller, InMemoryStore store) => store.Read(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.See);
            return error ?? ApiResults.Ok(PartnerLeads(data, item!, searchTerm)
                .Select(u => new GetLeadCollaboratorsRequest.CollaboratorModel(u.Key, u.Name, u.Email, item!.CollaboratorIds.Contains(u.Key)))
                .ToArray());
        })).RequireTenant();
        api.MapGet("get-lead-collaborators-with-workflow-info/{id:guid}", (Guid id, string? searchTerm, ApiContext caller, InMemoryStore store) => store.Read(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.See);
            return error ?? ApiResults.Ok(new GetLeadCollaboratorsIfStepExistsRequest.WorkflowDetails(
                (item!.Workflow?.Steps.Select(s => s.IsCollaboratorStep) ?? ApprovalWorkflowFor(data, item)?.Steps.Select(s => s.IsCollaboratorStep) ?? []).Any(c => c),
                PartnerLeads(data, item, searchTerm).Select(u => new GetLeadCollaboratorsIfStepExistsRequest.CollaboratorModel(u.Key, u.Name, u.Email)).ToArray()));
        })).RequireTenant();
        api.MapPatch("save-lead-collaborators", (SaveLeadCollaboratorsOnClaimOrSettlementRequest request, ApiContext caller, InMemoryStore store)
            => SaveLeadCollaborators(store, caller, request.ClaimOrSettlementId, request.CollaboratorIds ?? [])).RequireTenant();

        // GETs with a side effect, as the client calls them.
        api.MapGet("manage-subscribe/{id:guid}", (Guid id, ApiContext caller, InMemoryStore store)
            => Subscribe(store, caller, id, subscribe: true)).RequireTenant();
        api.MapGet("manage-unsubscribe/{id:guid}", (Guid id, ApiContext caller, InMemoryStore store)
            => Subscribe(store, caller, id, subscribe: false)).RequireTenant();

        api.MapManageWorkflowEndpoints();
        api.MapManageFilesEndpoints();
        return api;
    }

    /// <summary>
    /// The tenant's claim/settlement (isSettlement null = either kind) if the caller has the access
    /// asked for: 404 unknown, 403 not allowed, 409 a change to a deleted item.
    /// </summary>
    private static (ClaimOrSettlementEntity? Item, IResult? Error) Find(StoreData data, ApiContext caller, Guid id, bool? isSettlement, Need need)
    {
        var item = data.FindItem(caller.Tenant, id);
        if (item is null || (isSettlement is { } kind && item.IsSettlement != kind))
        {
            return (null, ApiResults.Status(StatusCodes.Status404NotFound));
        }

        var access = data.AccessToItem(caller.UserKey, item);
        var allowed = need switch
        {
            Need.See => access is not null,
            Need.Write => access == PermissionType.Write,
            _ => access == PermissionType.Write && IsInternal(data, caller),
        };
        if (!allowed)
        {
            return (null, ApiResults.Status(StatusCodes.Status403Forbidden));
        }

        return need != Need.See && item.DeletedOn is not null
            ? (null, ApiResults.Status(StatusCodes.Status409Conflict))
            : (item, null);
    }

    private static bool IsInternal(StoreData data, ApiContext caller)
        => data.UserTypeIn(caller.UserKey, caller.Tenant) is { } userType && userType.IsInternal();

    /// <summary>The claim event or its settlement twin, by the item's kind.</summary>
    private static ActivityLogEvent Event(ClaimOrSettlementEntity item, ActivityLogEvent claimEvent, ActivityLogEvent settlementEvent)
        => item.IsSettlement ? settlementEvent : claimEvent;

    private static string UserName(StoreData data, Guid userKey)
        => data.FindUser(userKey)?.Name ?? "";

    private static IResult GetDetail(InMemoryStore store, ApiContext caller, Guid id, bool isSettlement, IConfiguration configuration)
        => store.Read(data =>
        {
            var (item, error) = Find(data, caller, id, isSettlement, Need.See);
            return error ?? ApiResults.Ok(ToDetail(data, caller, item!, FeatureFlags.IsOn(configuration, FeatureFlagNames.ClaimsPayments)));
        });

    /// <summary>
    /// The page's whole view of the item. Collaborators get only external comments and no hidden
    /// files or attachments; activities are the events the caller's kind of user may see.
    /// </summary>
    private static MappedClaimOrSettlement ToDetail(StoreData data, ApiContext caller, ClaimOrSettlementEntity item, bool withPayments)
    {
        var userType = data.UserTypeIn(caller.UserKey, caller.Tenant) ?? UserType.User;
        var isCollaborator = !userType.IsInternal();
        var visibleEvents = EnumExtensions
            .GetVisibleEnumValues<ActivityLogEvent>(userType, item.IsSettlement ? PermissionMode.Settlements : PermissionMode.Claims)
            .ToHashSet();
        var settings = data.SettingsOf(item.TenantKey);

        return new MappedClaimOrSettlement(
            item.Id,
            item.Name,
            item.TradingPartnerId,
            data.PartnerName(item.TradingPartnerId),
            item.StartDate,
            item.EndDate,
            item.Status,
            // The page adds the adjustments itself, so the value it gets is the calculated one.
            item.Value - item.Agreements.Sum(a => a.AdjustmentValue),
            item.DeletedOn,
            data.Activities
                .Where(a => a.TenantKey == item.TenantKey && a.ClaimOrSettlementId == item.Id && visibleEvents.Contains(a.Event))
                .OrderByDescending(a => a.Timestamp)
                .Select(a => new Activity(a.Id, a.TenantKey, a.UserKey, a.Event, a.Timestamp, a.JsonPayload, a.UserName ?? "System", a.ClaimOrSettlementId, a.ClaimOrSettlementName))
                .ToArray(),
            item.Comments
                .Where(c => !isCollaborator || c.IsExternal)
                .OrderBy(c => c.CreatedAt)
                .Select(c => new Comment(c.Id, c.CreatedAt, c.UserId, c.UserName, c.CommentText, c.CommentType, c.IsExternal))
                .ToList(),
            item.SubscriberUserIds.Contains(caller.UserKey),
            item.GenerationDate,
            item.Files
                .Where(f => !isCollaborator || !f.Hidden)
                .Select(f => new File(f.Name, f.Content.LongLength, f.Hidden))
                .ToList(),
            item.Attachments
                .Where(a => !isCollaborator || !a.Hidden)
                .Select(a => new Attachment(a.Name, a.BlobIdentifier, a.Type, a.Hidden, a.RequestedAt, a.GeneratedAt, a.Content?.LongLength))
                .ToList(),
            ToWorkflowModel(data, item)!,
            item.Agreements.Select(line => ToAgreement(data, item, line)).ToList(),
            new TenantDetails(
                settings.AdditionalErpOutputColumns.ToList(),
                settings.TaxCodesAndRates.GroupBy(t => t.Code).ToDictionary(g => g.Key, g => g.First().Rate),
                data.DefaultCurrencyOf(item.TenantKey)?.Code ?? ""),
            item.CollaboratorIds.ToList(),
            withPayments
                ? data.Payments
                    .Where(p => p.TenantKey == item.TenantKey)
                    .SelectMany(p => p.Allocations.Where(a => a.ClaimOrSettlementId == item.Id).Select(a => new Payment(p.Id, a.Value, p.Reference, p.DateReceived)))
                    .ToList()
                : null,
            data.SymbolOf(item.CurrencyCode),
            data.AccessToItem(caller.UserKey, item) ?? PermissionType.Read);
    }

    /// <summary>An agreement line as the page shows it: the agreement's own data plus this item's values.</summary>
    private static Agreement ToAgreement(StoreData data, ClaimOrSettlementEntity item, ItemAgreementLineEntity line)
    {
        var agreement = data.FindAgreement(item.TenantKey, line.AgreementId);
        return new Agreement(
            line.AgreementId,
            agreement?.InternalId ?? 0,
            agreement?.Name ?? line.AgreementId,
            agreement?.StartDate ?? item.StartDate,
            agreement?.EndDate ?? item.EndDate,
            agreement?.Type ?? AgreementType.ProgramLine,
            line.Value,
            line.AdjustmentValue,
            new Dictionary<string, string>(line.ErpColumnValues),
            line.SelectedTax is { } tax ? new SelectedTax(tax.Code, tax.Rate) : null!,
            agreement?.Category ?? "",
            agreement?.References ?? [],
            agreement?.ExternalId ?? "");
    }

    private static bool NameTaken(StoreData data, Guid tenantKey, Guid id, bool isSettlement, string? name)
        => !string.IsNullOrWhiteSpace(name)
            && data.LiveItems(tenantKey, isSettlement).Any(i => i.Id != id && string.Equals(i.Name.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Renames the item and sets its agreement lines (kept lines keep their values; added ones
    /// wait for calculation). Agreements change only while Draft or Scheduled, and only to
    /// agreements of the item's kind, partner and currency. 409 for a duplicate name.
    /// </summary>
    private static IResult Save(InMemoryStore store, ApiContext caller, Guid id, bool isSettlement, string name, IEnumerable<Agreement> agreements)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, isSettlement, Need.InternalWrite);
            if (error is not null)
            {
                return error;
            }

            name = name.Trim();
            if (NameTaken(data, caller.Tenant, id, isSettlement, name))
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            var wanted = agreements.Select(a => a.Id).Distinct().ToList();
            var added = wanted.Where(a => item!.Agreements.All(line => line.AgreementId != a)).ToList();
            var removed = item!.Agreements.Where(line => !wanted.Contains(line.AgreementId)).ToList();
            if ((added.Count > 0 || removed.Count > 0) && item.Status is not (ClaimStatus.Draft or ClaimStatus.Scheduled))
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            var addedAgreements = added.Select(a => data.FindAgreement(caller.Tenant, a)).ToList();
            if (addedAgreements.Any(a => a is null || !Fits(a, item)))
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            if (item.Name != name)
            {
                var oldName = item.Name;
                item.Name = name;
                data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimNameEdited, ActivityLogEvent.SettlementNameEdited), item, new { oldName, newName = name });
            }

            if (addedAgreements.Count > 0)
            {
                item.Agreements.AddRange(addedAgreements.Select(a => new ItemAgreementLineEntity { AgreementId = a!.Id }));
                data.LogActivity(caller, Event(item, ActivityLogEvent.AgreementsAddedToClaim, ActivityLogEvent.AgreementsAddedToSettlement), item,
                    new { agreementName = string.Join(", ", addedAgreements.Select(a => a!.Name)), count = addedAgreements.Count });
            }

            if (removed.Count > 0)
            {
                item.Agreements.RemoveAll(removed.Contains);
                data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimAgreementsRemoved, ActivityLogEvent.SettlementAgreementsRemoved), item,
                    new { agreementName = string.Join(", ", removed.Select(line => data.FindAgreement(caller.Tenant, line.AgreementId)?.Name ?? line.AgreementId)), count = removed.Count });
            }

            return ApiResults.Done();
        });

    /// <summary>An agreement that may sit on the item: same kind, trading partner and currency.</summary>
    private static bool Fits(AgreementEntity agreement, ClaimOrSettlementEntity item)
        => agreement.Kind == (item.IsSettlement ? AgreementKind.Settlement : AgreementKind.Claim)
            && agreement.TradingPartnerId == item.TradingPartnerId
            && string.Equals(agreement.CurrencyCode, item.CurrencyCode, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Active agreements that fit the item, overlap its period, are not on it yet and that the
    /// caller may change; the search term matches name, id or external id.
    /// </summary>
    private static IResult AgreementsToAdd(InMemoryStore store, ApiContext caller, Guid id, bool isSettlement, IEnumerable<string>? idsOnItem, string? searchTerm)
        => store.Read(data =>
        {
            var (item, error) = Find(data, caller, id, isSettlement, Need.See);
            if (error is not null)
            {
                return error;
            }

            var excluded = item!.Agreements.Select(line => line.AgreementId).Concat(idsOnItem ?? []).ToHashSet();
            return ApiResults.Ok(data.Agreements
                .Where(a => a.TenantKey == item.TenantKey && a.IsActive && Fits(a, item) && !excluded.Contains(a.Id))
                .Where(a => a.StartDate <= item.EndDate && a.EndDate >= item.StartDate)
                .Where(a => SharedEndpoints.NameMatches(a.Name, searchTerm) || SharedEndpoints.NameMatches(a.Id, searchTerm) || SharedEndpoints.NameMatches(a.ExternalId, searchTerm))
                .Where(a => data.AccessToAgreement(caller.UserKey, a) == PermissionType.Write)
                .OrderBy(a => a.Name)
                .Select(a => ToAgreement(data, item, new ItemAgreementLineEntity { AgreementId = a.Id }))
                .ToArray());
        });

    /// <summary>
    /// Sets the line's ERP column values (only the tenant's ERP columns; blank = cleared) and its
    /// tax (a tenant tax code, at the tenant's rate; null = none).
    /// </summary>
    private static IResult SaveAgreementDetails(InMemoryStore store, ApiContext caller, Guid id, bool isSettlement, string agreementId, Dictionary<string, string>? values, SelectedTax? selectedTax)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, isSettlement, Need.Write);
            if (error is not null)
            {
                return error;
            }

            var line = item!.Agreements.FirstOrDefault(l => l.AgreementId == agreementId);
            if (line is null)
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            var settings = data.SettingsOf(item.TenantKey);
            var tax = selectedTax is null ? null : settings.TaxCodesAndRates.FirstOrDefault(t => string.Equals(t.Code, selectedTax.Code, StringComparison.OrdinalIgnoreCase));
            if (selectedTax is not null && tax is null)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            line.ErpColumnValues = (values ?? [])
                .Where(v => settings.AdditionalErpOutputColumns.Contains(v.Key) && !string.IsNullOrWhiteSpace(v.Value))
                .ToDictionary(v => v.Key, v => v.Value.Trim());
            line.SelectedTax = tax is null ? null : new TaxEntity { Code = tax.Code, Rate = tax.Rate };
            return ApiResults.Done();
        });

    /// <summary>
    /// Adds a comment as the caller. Internal comments only from internal users while the
    /// internal-comments flag is on; otherwise the comment is external.
    /// </summary>
    private static IResult SaveComment(InMemoryStore store, ApiContext caller, CommentToSave toSave, bool internalCommentsOn)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, toSave.ClaimOrSettlementId, null, Need.See);
            if (error is not null || item!.DeletedOn is not null)
            {
                return error ?? ApiResults.Status(StatusCodes.Status409Conflict);
            }

            var comment = AddComment(data, caller, item, toSave.CommentText, CommentType.Comment,
                isExternal: toSave.IsExternal || !internalCommentsOn || !IsInternal(data, caller));
            data.LogActivity(caller, comment.IsExternal
                ? Event(item, ActivityLogEvent.ClaimCommentAdded, ActivityLogEvent.SettlementCommentAdded)
                : Event(item, ActivityLogEvent.ClaimInternalCommentAdded, ActivityLogEvent.SettlementInternalCommentAdded), item, new { comment = comment.CommentText });
            return ApiResults.Ok(new SaveCommentRequest.Comment(comment.Id, comment.CreatedAt, comment.UserId, comment.UserName, comment.CommentText, comment.CommentType, comment.IsExternal));
        });

    private static CommentEntity AddComment(StoreData data, ApiContext caller, ClaimOrSettlementEntity item, string text, CommentType type, bool isExternal)
    {
        var comment = new CommentEntity
        {
            Id = Guid.NewGuid(),
            CreatedAt = DateTimeOffset.UtcNow,
            UserId = caller.UserKey,
            UserName = UserName(data, caller.UserKey),
            CommentText = text.Trim(),
            CommentType = type,
            IsExternal = isExternal,
        };
        item.Comments.Add(comment);
        return comment;
    }

    /// <summary>Its author (or a tenant admin) deletes a plain comment; queries and resolutions stay with the workflow.</summary>
    private static IResult DeleteComment(InMemoryStore store, ApiContext caller, Guid id, Guid commentId)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.See);
            if (error is not null || item!.DeletedOn is not null)
            {
                return error ?? ApiResults.Status(StatusCodes.Status409Conflict);
            }

            var comment = item.Comments.FirstOrDefault(c => c.Id == commentId);
            if (comment is null)
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            if (comment.CommentType != CommentType.Comment
                || (comment.UserId != caller.UserKey && data.UserTypeIn(caller.UserKey, caller.Tenant)?.IsAdmin() != true))
            {
                return ApiResults.Status(StatusCodes.Status403Forbidden);
            }

            item.Comments.Remove(comment);
            data.LogActivity(caller, comment.IsExternal
                ? Event(item, ActivityLogEvent.ClaimCommentDeleted, ActivityLogEvent.SettlementCommentDeleted)
                : Event(item, ActivityLogEvent.ClaimInternalCommentDeleted, ActivityLogEvent.SettlementInternalCommentDeleted), item, new { comment = comment.CommentText });
            return ApiResults.Done();
        });

    private static IEnumerable<UserEntity> PartnerLeads(StoreData data, ClaimOrSettlementEntity item, string? searchTerm)
        => (data.FindPartner(item.TenantKey, item.TradingPartnerId)?.LeadCollaboratorUserIds ?? [])
            .Select(data.FindUser)
            .OfType<UserEntity>()
            .Where(u => SharedEndpoints.NameMatches(u.Name, searchTerm) || SharedEndpoints.NameMatches(u.Email, searchTerm))
            .OrderBy(u => u.Name);

    /// <summary>Replaces the item's included lead collaborators; each must be a lead collaborator of its partner (else 400).</summary>
    private static IResult SaveLeadCollaborators(InMemoryStore store, ApiContext caller, Guid id, Guid[] collaboratorIds)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.InternalWrite);
            if (error is not null)
            {
                return error;
            }

            var leads = data.FindPartner(item!.TenantKey, item.TradingPartnerId)?.LeadCollaboratorUserIds ?? [];
            if (collaboratorIds.Any(c => !leads.Contains(c)))
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            item.CollaboratorIds = collaboratorIds.Distinct().ToList();
            data.LogActivity(caller, Event(item, ActivityLogEvent.CollaboratorsUpdatedOnClaim, ActivityLogEvent.CollaboratorsUpdatedOnSettlement), item,
                new { collaborators = item.CollaboratorIds.Select(c => UserName(data, c)).ToArray() });
            return ApiResults.Done();
        });

    private static IResult Subscribe(InMemoryStore store, ApiContext caller, Guid id, bool subscribe)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, null, Need.See);
            if (error is not null)
            {
                return error;
            }

            item!.SubscriberUserIds.Remove(caller.UserKey);
            if (subscribe)
            {
                item.SubscriberUserIds.Add(caller.UserKey);
            }

            return ApiResults.Done();
        });

    /// <summary>Soft delete: DeletedOn = today; the item leaves listings and answers reads only.</summary>
    private static IResult Delete(InMemoryStore store, ApiContext caller, Guid id, bool isSettlement)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, isSettlement, Need.InternalWrite);
            if (error is not null)
            {
                return error;
            }

            item!.DeletedOn = DateOnly.FromDateTime(DateTime.UtcNow);
            data.LogActivity(caller, Event(item, ActivityLogEvent.ClaimDeleted, ActivityLogEvent.SettlementDeleted), item);
            return ApiResults.Done();
        });

    /// <summary>ReadyToPost → Posted (409 from any other status).</summary>
    private static IResult Post(InMemoryStore store, ApiContext caller, Guid id, bool isSettlement)
        => ChangeStatus(store, caller, id, isSettlement, [ClaimStatus.ReadyToPost], ClaimStatus.Posted,
            isSettlement ? ActivityLogEvent.SettlementPosted : ActivityLogEvent.ClaimPosted);

    /// <summary>Approved and (where required) posted → Settled: from Closed, Posted or ReadyToAllocate.</summary>
    private static IResult Settle(InMemoryStore store, ApiContext caller, Guid id, bool isSettlement)
        => ChangeStatus(store, caller, id, isSettlement, [ClaimStatus.Closed, ClaimStatus.Posted, ClaimStatus.ReadyToAllocate], ClaimStatus.Settled,
            isSettlement ? ActivityLogEvent.SettlementSettled : ActivityLogEvent.ClaimSettled);

    private static IResult ChangeStatus(InMemoryStore store, ApiContext caller, Guid id, bool isSettlement, ClaimStatus[] from, ClaimStatus to, ActivityLogEvent activityEvent)
        => store.Write(data =>
        {
            var (item, error) = Find(data, caller, id, isSettlement, Need.InternalWrite);
            if (error is not null)
            {
                return error;
            }

            if (!from.Contains(item!.Status))
            {
                return ApiResults.Status(StatusCodes.Status409Conflict);
            }

            var oldStatus = item.Status;
            item.Status = to;
            data.LogActivity(caller, activityEvent, item, new { oldStatus = (int)oldStatus, newStatus = (int)to });
            return ApiResults.Done();
        });
}
