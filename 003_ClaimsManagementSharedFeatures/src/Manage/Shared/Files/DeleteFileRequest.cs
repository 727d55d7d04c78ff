/*
 * Command to delete one named file attached to a claim, returning a plain result.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Files;

public record DeleteFileRequest(Guid ClaimId, string FileName) : IRequest<Result>
{
    public const string RouteTemplate = "api/delete-file";
}
