using MediatR;

namespace ClaimsManagement.Shared.Features.Shared
{
    /// <summary>
    /// Request periodically sent by client to refresh the users access token.
    /// </summary>
    public record UserAccessTokenRequest : IRequest<Result<string>>
    {
        /// <summary>
        /// Client and server share this route, so changing it moves both ends together.
        /// </summary>
        public const string RouteTemplate = "api/user-access-token";
    }
}
