/*
 * MediatR request for the list of revoked keys, each identified by its Kid string.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.RevokedKeyListing;

public class GetRevokedKeysRequest : IRequest<Result<GetRevokedKeysRequest.RevokedKey[]>>
{
    public const string RouteTemplate = "api/revoked-keys/";

    public record RevokedKey(string Kid);
}
