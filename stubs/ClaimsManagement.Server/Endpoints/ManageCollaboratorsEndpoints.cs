// Stands in for the backend's collaborators API: a trading partner's collaborator users and which of them are its leads.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.ManageCollaborators;

namespace ClaimsManagement.Server.Endpoints;

/// <summary>Admin page; 404 for a partner that is not the tenant's.</summary>
public static class ManageCollaboratorsEndpoints
{
    public static RouteGroupBuilder MapManageCollaboratorsEndpoints(this RouteGroupBuilder api)
    {
        // The partner's collaborator users (leads included).
        api.MapGet("collaborators/{tradingPartnerId:guid}", (Guid tradingPartnerId, ApiContext caller, InMemoryStore store) => store.Read(data =>
            data.FindPartner(caller.Tenant, tradingPartnerId) is { } partner
                ? ApiResults.Ok(CollaboratorsOf(partner)
                    .Select(data.FindUser)
                    .OfType<UserEntity>()
                    .OrderBy(u => u.Name)
                    .Select(u => new GetCollaboratorsRequest.Collaborator(u.Key, u.Name, u.Email))
                    .ToArray())
                : ApiResults.Fail<GetCollaboratorsRequest.Collaborator[]>(StatusCodes.Status404NotFound)))
            .RequireTenantAdmin();

        api.MapGet("collaborators/{tradingPartnerId:guid}/leads", (Guid tradingPartnerId, ApiContext caller, InMemoryStore store) => store.Read(data =>
            data.FindPartner(caller.Tenant, tradingPartnerId) is { } partner
                ? ApiResults.Ok(partner.LeadCollaboratorUserIds.ToArray())
                : ApiResults.Fail<Guid[]>(StatusCodes.Status404NotFound)))
            .RequireTenantAdmin();

        // Status only: replaces the partner's leads. 400 for an empty list (the client shows "users
        // is empty") or for a user who is not one of the partner's collaborators.
        api.MapPatch("collaborators/{tradingPartnerId:guid}", (Guid tradingPartnerId, SaveLeadCollaboratorsRequest request, ApiContext caller, InMemoryStore store) =>
        {
            if (!new SaveLeadCollaboratorsRequestValidator().Validate(request).IsValid)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            return store.Write(data =>
            {
                if (data.FindPartner(caller.Tenant, tradingPartnerId) is not { } partner)
                {
                    return ApiResults.Status(StatusCodes.Status404NotFound);
                }

                var leads = request.UserIds.Distinct().ToList();
                if (!leads.All(CollaboratorsOf(partner).Contains))
                {
                    return ApiResults.Status(StatusCodes.Status400BadRequest);
                }

                partner.LeadCollaboratorUserIds = leads;
                return ApiResults.Done();
            });
        }).RequireTenantAdmin();

        return api;
    }

    private static List<Guid> CollaboratorsOf(TradingPartnerEntity partner)
        => partner.CollaboratorUserIds.Union(partner.LeadCollaboratorUserIds).ToList();
}
