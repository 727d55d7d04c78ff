/*
 * MediatR request that searches users by a free-text term and returns each match's id, name and
 * email.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.CreateWorkflowGroup;

public record SearchUsersRequest(string SearchTerm) : IRequest<Result<SearchUsersRequest.User[]>>
{
    public const string RouteTemplate = "api/workflow/groups/create/users";

    public record User(Guid Id, string Name, string Email);
}
