/*
 * Builds the URL path for downloading a named file of a claim by filling a two-placeholder route
 * template.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Files;

public record DownloadFileRequest
{
    public const string RouteTemplate = "api/download-file/{claimId}/{fileName}";
    private const string RouteTemplateParameter1 = "{claimId}";
    private const string RouteTemplateParameter2 = "{fileName}";

    /// <summary>
    /// Values are inserted as given, so claim "42" and file "a.pdf" yield
    /// "api/download-file/42/a.pdf".
    /// </summary>
    public static string GetRoute(string claimId, string fileName)
    {
        return RouteTemplate
            .Replace(RouteTemplateParameter1, claimId)
            .Replace(RouteTemplateParameter2, fileName);
    }
}
