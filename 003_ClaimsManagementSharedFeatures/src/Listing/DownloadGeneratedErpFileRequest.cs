/*
 * Holds the route for fetching a generated ERP file by name.
 */
namespace ClaimsManagement.Shared.Features.Listing;

public record DownloadGeneratedErpFileRequest
{
    public const string RouteTemplate = @"api/download-generated-erp-file/{fileName}";

    private const string RouteTemplateParameter = @"{fileName}";

    /// <summary>
    /// Fills the placeholder with the name as given, so "a.csv" gives
    /// api/download-generated-erp-file/a.csv.
    /// </summary>
    public static string GetRoute(string fileName)
        => RouteTemplate.Replace(RouteTemplateParameter, fileName);
}
