/*
 * Builds the URL for downloading a generated ERP file by claim and file name. It is not a MediatR
 * request.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared.Files;

public record DownloadGeneratedErpFileRequest
{
    public const string RouteTemplate = "api/download-generated-erp-file/{claimId}/{fileName}";
    private const string RouteTemplateParameter1 = "{claimId}";
    private const string RouteTemplateParameter2 = "{fileName}";

    /// <summary>
    /// Both values go in unescaped, so GetRoute("42", "out.csv") gives
    /// "api/download-generated-erp-file/42/out.csv".
    /// </summary>
    public static string GetRoute(string claimId, string fileName)
    {
        return RouteTemplate
            .Replace(RouteTemplateParameter1, claimId)
            .Replace(RouteTemplateParameter2, fileName);
    }
}
