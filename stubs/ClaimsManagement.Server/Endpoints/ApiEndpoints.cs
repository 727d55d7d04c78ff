// Stands in for the backend API's routing: every api/... endpoint, bearer-authenticated, grouped by feature.
namespace ClaimsManagement.Server.Endpoints;

public static class ApiEndpoints
{
    /// <summary>
    /// The "api" group needs a valid bearer token (401 without). Add a feature's endpoints as an
    /// Endpoints/{Feature}Endpoints.cs with a Map{Feature}Endpoints(this RouteGroupBuilder api) and
    /// one line here; mark tenant-scoped endpoints .RequireTenant().
    /// </summary>
    public static WebApplication MapApi(this WebApplication app)
    {
        var api = app.MapGroup("api").RequireAuthorization();

        api.MapSharedEndpoints();
        api.MapLayoutEndpoints();
        api.MapPermissionsEndpoints();
        api.MapHomeEndpoints();
        api.MapNotificationsEndpoints();
        api.MapPaymentsEndpoints();
        api.MapPermissionGroupsEndpoints();
        api.MapWorkflowEndpoints();
        api.MapActivityListingEndpoints();
        api.MapManageAdminUsersEndpoints();
        api.MapManageCollaboratorsEndpoints();
        api.MapTenantSettingsEndpoints();
        api.MapSettingsHierarchyEndpoints();
        api.MapCustomCalendarsEndpoints();
        api.MapGenerateEndpoints();
        api.MapCalculationEndpoints();
        api.MapManageEndpoints();
        api.MapListingEndpoints();
        api.MapAgreementsListingEndpoints();

        // Unknown api paths are 404, never the client's index.html.
        app.MapFallback("api/{**path}", () => Results.NotFound());

        return app;
    }
}
