/*
 * A MediatR request that generates an ERP download for a claim and returns a Guid result.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Files;

public record GenerateErpDownloadRequest(Guid ClaimId) : IRequest<Result<Guid>>
{
    public const string RouteTemplate = "api/generate-erp-download-request";
}
