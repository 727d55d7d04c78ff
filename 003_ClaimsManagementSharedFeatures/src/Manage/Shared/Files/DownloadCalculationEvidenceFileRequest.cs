/*
 * Builds the URL path for downloading a claim's calculation evidence file by filling the
 * placeholders of a fixed route template.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Files;

public record DownloadCalculationEvidenceFileRequest
{
    public const string RouteTemplate = "api/download-file/{claimId}/calculation-evidence-files/{fileName}";
    private const string RouteTemplateParameter1 = "{claimId}";
    private const string RouteTemplateParameter2 = "{fileName}";

    /// <summary>
    /// Each placeholder is swapped by plain string replacement, so claim "42" and file "a.pdf" give
    /// "api/download-file/42/calculation-evidence-files/a.pdf".
    /// </summary>
    public static string GetRoute(string claimId, string fileName)
    {
        return RouteTemplate
            .Replace(RouteTemplateParameter1, claimId)
            .Replace(RouteTemplateParameter2, fileName);
    }
}
