/*
 * MediatR handler that fetches users matching a search term from the route built by
 * GetUsersRequest.GetRoute. It returns the Result deserialized from the response unchanged.
 */
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.ActivityListing.UserPicker;
using MediatR;
using System.Net.Http.Json;

namespace ClaimsManagement.Client.Features.ActivityListing.UserPicker
{
    public class GetUsersHandler : IRequestHandler<GetUsersRequest, Result<GetUsersRequest.User[]>>
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<GetUsersHandler> _logger;

        public GetUsersHandler(HttpClient httpClient, ILogger<GetUsersHandler> logger)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<Result<GetUsersRequest.User[]>> Handle(GetUsersRequest request, CancellationToken cancellationToken)
        {
            try
            {
                return await _httpClient.GetFromJsonAsync<Result<GetUsersRequest.User[]>>(GetUsersRequest.GetRoute(request.SearchTerm), cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error dispatching GetUsersRequest");
                return Result<GetUsersRequest.User[]>.Error();
            }
        }
    }
}
