/*
 * A MediatR request that uploads one browser-selected file to a claim, with a route builder for
 * its URL.
 */
using MediatR;
using Microsoft.AspNetCore.Components.Forms;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Files;

public record UploadFileRequest(Guid ClaimId, IBrowserFile File) : IRequest<Result>
{
    public const string RouteTemplate = "api/upload-file/{claimId}";
    private const string RouteTemplateParameter = "{claimId}";

    /// <summary>
    /// The claim id is substituted as given, so GetRoute("5") gives "api/upload-file/5".
    /// </summary>
    public static string GetRoute(string claimId)
    {
        return RouteTemplate.Replace(RouteTemplateParameter, claimId);
    }
}
