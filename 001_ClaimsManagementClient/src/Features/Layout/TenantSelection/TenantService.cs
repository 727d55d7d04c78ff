/*
 * Resolves a tenant identifier to its Guid by sending GetTenantIdRequest through MediatR, which
 * GetTenantIdHandler serves.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Layout.TenantSelection;
using MediatR;

namespace ClaimsManagement.Client.Features.Layout.TenantSelection;

public class TenantService : ITenantService
{
    private IMediator _mediator;

    public TenantService(IMediator mediator)
    {
        _mediator = mediator;
    }

    public async Task<Guid> GetTenantId(string tenantIdentifier)
    {
        // Only the empty string skips the request; a null identifier is still sent.
        if (tenantIdentifier == string.Empty)
            return Guid.Empty;

        var tenantIdResult = await _mediator.Send(new GetTenantIdRequest(tenantIdentifier));

        // A failed lookup and an empty identifier both return Guid.Empty, so callers cannot tell
        // them apart.
        return tenantIdResult.IsSuccess ? tenantIdResult.Payload : Guid.Empty;
    }
}
