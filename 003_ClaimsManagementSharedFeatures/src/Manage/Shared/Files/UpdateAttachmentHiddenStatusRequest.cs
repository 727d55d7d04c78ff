/*
 * A MediatR request that sets a claim attachment hidden or visible, sent to a fixed route.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Files;

public record UpdateAttachmentHiddenStatusRequest(Guid ClaimId, Attachment Attachment, bool NewHiddenStatus)
    : IRequest<Result>
{
    public const string RouteTemplate = "api/hide-file";
}
