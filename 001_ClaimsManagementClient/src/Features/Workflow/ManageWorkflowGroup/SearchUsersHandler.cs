/*
 * Fetches the users that match a search term from the server as a JSON GET and returns the
 * server's Result<User[]> to MediatR callers. The route is built from the request's SearchTerm.
 * Any exception, including the one GetFromJsonAsync throws on a non-success HTTP status, is logged
 * and becomes Result.Error.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Workflow.ManageWorkflowGroup
{
    public class SearchUsersHandler : IRequestHandler<SearchUsersRequest, Result<SearchUsersRequest.User[]>>
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<SearchUsersHandler> _logger;

        public SearchUsersHandler(
            HttpClient httpClient,
            ILogger<SearchUsersHandler> logger)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<Result<SearchUsersRequest.User[]>> Handle(SearchUsersRequest request,
            CancellationToken cancellationToken)
        {
            try
            {
                // The deserialized Result is returned as is, so its success or error state is
                // whatever the server sent.
                return await _httpClient.GetFromJsonAsync<Result<SearchUsersRequest.User[]>>(
                    SearchUsersRequest.GetRoute(request.SearchTerm), cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error dispatching SearchUsersForTenantRequest");
                return Result<SearchUsersRequest.User[]>.Error();
            }
        }
    }
}
