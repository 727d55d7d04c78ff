// Stands in for the backend's custom-calendar API: listing, add (400 on a duplicate name), get, save, references and delete with replacement.
using ClaimsManagement.Server.Endpoints.Shared;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.CustomCalendars.CreateCustomCalendar;
using ClaimsManagement.Shared.Features.CustomCalendars.CustomCalendarsListing;
using ClaimsManagement.Shared.Features.CustomCalendars.EditCustomCalendar;
using ClaimsManagement.Shared.Features.Shared;
using CustomCalendar = ClaimsManagement.Shared.Features.CustomCalendars.Shared.CustomCalendar;
using CalendarPeriod = ClaimsManagement.Shared.Features.CustomCalendars.Shared.CalendarPeriod;

namespace ClaimsManagement.Server.Endpoints;

public static class CustomCalendarsEndpoints
{
    public static RouteGroupBuilder MapCustomCalendarsEndpoints(this RouteGroupBuilder api)
    {
        api.MapPost("custom-calendars", (GetCustomCalendarsListingRequest request, ApiContext caller, InMemoryStore store)
            => ApiResults.Ok(store.Read(data => data.CustomCalendars
                .Where(c => c.TenantKey == caller.Tenant && SharedEndpoints.NameMatches(c.Name, request.SearchTerm))
                .OrderBy(c => c.Name)
                .Select(c => new GetCustomCalendarsListingRequest.CustomCalendar(
                    c.Id, c.Name, c.StartDate, c.EndDate, c.CreatedAt, c.CreatedBy, c.LastModifiedAt, c.LastModifiedBy))
                .ToArray())))
            .RequireTenant();

        // 400 only for a name another calendar of the tenant has (the client shows "must be unique");
        // an invalid calendar is 422.
        api.MapPost("add-custom-calendar", (AddCustomCalendarRequest request, ApiContext caller, InMemoryStore store) =>
        {
            if (request.CustomCalendarToSave is not { } calendar || !IsValid(calendar))
            {
                return ApiResults.Status(StatusCodes.Status422UnprocessableEntity);
            }

            return store.Write(data =>
            {
                if (data.UserTypeIn(caller.UserKey, caller.Tenant)?.IsAdmin() != true)
                {
                    return ApiResults.Status(StatusCodes.Status403Forbidden);
                }

                if (NameTaken(data, caller.Tenant, calendar.Name, exceptId: null))
                {
                    return ApiResults.Status(StatusCodes.Status400BadRequest);
                }

                var userName = data.FindUser(caller.UserKey)?.Name ?? "";
                var now = DateTimeOffset.UtcNow;
                var entity = new CustomCalendarEntity
                {
                    Id = Guid.NewGuid(),
                    TenantKey = caller.Tenant,
                    CreatedAt = now,
                    CreatedBy = userName,
                };
                Apply(entity, calendar, now, userName);
                data.CustomCalendars.Add(entity);
                data.LogActivity(caller, ActivityLogEvent.CustomCalendarCreated, metadata: new { name = entity.Name }, urlData: entity.Id.ToString());
                return ApiResults.Ok(entity.Id);
            });
        })
            .RequireTenant();

        api.MapGet("custom-calendar/{calendarId:guid}", (Guid calendarId, ApiContext caller, InMemoryStore store) => store.Read(data =>
            data.FindCalendar(caller.Tenant, calendarId) is { } calendar
                ? ApiResults.Ok(new CustomCalendar(
                    calendar.Name,
                    calendar.StartDate,
                    calendar.Periods.OrderBy(p => p.EndDate).Select(p => new CalendarPeriod(p.Label, p.EndDate)).ToList()))
                : ApiResults.Fail<CustomCalendar>(StatusCodes.Status404NotFound)))
            .RequireTenant();

        api.MapPut("save-custom-calendar", (SaveCustomCalendarRequest request, ApiContext caller, InMemoryStore store) =>
        {
            if (request.CustomCalendar is not { } calendar || !IsValid(calendar))
            {
                return ApiResults.Status(StatusCodes.Status422UnprocessableEntity);
            }

            return store.Write(data =>
            {
                if (data.UserTypeIn(caller.UserKey, caller.Tenant)?.IsAdmin() != true)
                {
                    return ApiResults.Status(StatusCodes.Status403Forbidden);
                }

                if (data.FindCalendar(caller.Tenant, request.CustomCalendarId) is not { } entity)
                {
                    return ApiResults.Status(StatusCodes.Status404NotFound);
                }

                if (NameTaken(data, caller.Tenant, calendar.Name, exceptId: entity.Id))
                {
                    return ApiResults.Status(StatusCodes.Status400BadRequest);
                }

                var oldName = entity.Name;
                Apply(entity, calendar, DateTimeOffset.UtcNow, data.FindUser(caller.UserKey)?.Name ?? "");
                data.LogActivity(caller, ActivityLogEvent.CustomCalendarEdited, metadata: new { oldName, name = entity.Name }, urlData: entity.Id.ToString());
                return ApiResults.Done();
            });
        })
            .RequireTenant();

        // Settings-hierarchy nodes that name this calendar, and the tenant's other calendars that can replace it.
        api.MapGet("custom-calendar-references/{calendarId:guid}", (Guid calendarId, ApiContext caller, InMemoryStore store) => store.Read(data =>
            data.FindCalendar(caller.Tenant, calendarId) is null
                ? ApiResults.Fail<GetSettingsHierarchyDirectReferencesCountRequest.DataForCalendarReplacement>(StatusCodes.Status404NotFound)
                : ApiResults.Ok(new GetSettingsHierarchyDirectReferencesCountRequest.DataForCalendarReplacement(
                    ReferencingNodes(data, caller.Tenant, calendarId).Count(),
                    data.CustomCalendars
                        .Where(c => c.TenantKey == caller.Tenant && c.Id != calendarId)
                        .OrderBy(c => c.Name)
                        .Select(c => new GetSettingsHierarchyDirectReferencesCountRequest.Calendar(c.Id, c.Name, c.StartDate, c.EndDate))
                        .ToArray()))))
            .RequireTenant();

        // Deletes the calendar. Nodes that named it get the chosen frequency; with UseCustomCalendar
        // they get the replacement calendar (required then). Without a frequency they keep the
        // dangling id (the settings page and the scheduler report a missing calendar).
        api.MapPost("delete-calendar", (DeleteCustomCalendarRequest request, ApiContext caller, InMemoryStore store) => store.Write(data =>
        {
            if (data.UserTypeIn(caller.UserKey, caller.Tenant)?.IsAdmin() != true)
            {
                return ApiResults.Status(StatusCodes.Status403Forbidden);
            }

            if (data.FindCalendar(caller.Tenant, request.CalendarId) is not { } calendar)
            {
                return ApiResults.Status(StatusCodes.Status404NotFound);
            }

            var replacement = request.ReplacementCalendarId is { } replacementId && replacementId != calendar.Id
                ? data.FindCalendar(caller.Tenant, replacementId)
                : null;
            if (request.Frequency == GenerationFrequency.UseCustomCalendar && replacement is null)
            {
                return ApiResults.Status(StatusCodes.Status400BadRequest);
            }

            var nodes = ReferencingNodes(data, caller.Tenant, calendar.Id).ToList();
            if (request.Frequency is { } frequency)
            {
                foreach (var node in nodes)
                {
                    node.Frequency = frequency;
                    node.CustomCalendar = frequency == GenerationFrequency.UseCustomCalendar ? replacement!.Id : null;
                }
            }

            data.CustomCalendars.Remove(calendar);
            data.LogActivity(caller, ActivityLogEvent.CustomCalendarDeleted, metadata: new
            {
                name = calendar.Name,
                numberOfReferences = nodes.Count,
                frequency = (int?)request.Frequency,
                replacementCalendarId = replacement?.Id,
            });
            return ApiResults.Done();
        }))
            .RequireTenant();

        return api;
    }

    private static IEnumerable<SettingsNodeEntity> ReferencingNodes(StoreData data, Guid tenantKey, Guid calendarId)
        => data.SettingsNodes.Where(n => n.TenantKey == tenantKey && n.CustomCalendar == calendarId);

    private static bool IsValid(CustomCalendar calendar)
        => calendar.Periods is not null
            && calendar.Periods.TrueForAll(p => p is { Label: not null })
            && new CustomCalendar.CustomCalendarValidator().Validate(calendar).IsValid;

    private static bool NameTaken(StoreData data, Guid tenantKey, string name, Guid? exceptId)
        => data.CustomCalendars.Any(c => c.TenantKey == tenantKey
            && c.Id != exceptId
            && string.Equals(c.Name.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));

    private static void Apply(CustomCalendarEntity entity, CustomCalendar calendar, DateTimeOffset now, string userName)
    {
        entity.Name = calendar.Name.Trim();
        entity.StartDate = calendar.StartDate!.Value;
        entity.Periods = calendar.Periods
            .OrderBy(p => p.EndDate)
            .Select(p => new CalendarPeriodEntity { Label = p.Label.Trim(), EndDate = p.EndDate })
            .ToList();
        entity.LastModifiedAt = now;
        entity.LastModifiedBy = userName;
    }
}
