/*
 * User-search request, answered with a Result holding an array of User records.
 */
using System;
using System.Web;
using MediatR;

namespace ClaimsManagement.Shared.Features.Workflow.ManageWorkflowGroup
{
    public record SearchUsersRequest(string SearchTerm) : IRequest<Result<SearchUsersRequest.User[]>>
    {
        public const string RouteTemplate = "api/workflow/groups/users";

        /// <summary>
        /// nameof keeps the query key as "searchTerm". UrlEncode turns "a b" into "a+b", giving
        /// "api/workflow/groups/users?searchTerm=a+b".
        /// </summary>
        public static string GetRoute(string? searchTerm) =>
            RouteTemplate + '?' +
            nameof(searchTerm) + '=' + HttpUtility.UrlEncode(searchTerm);

        public record User(Guid Id, string Name, string Email);
    }
}
