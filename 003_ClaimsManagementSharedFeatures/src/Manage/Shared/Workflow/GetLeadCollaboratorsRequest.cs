/*
 * Describes a search for lead collaborators on a claim or settlement. GetRoute turns it into a
 * URL, and the reply is an array of collaborator models, each with a selection flag.
 */
using System.Web;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Workflow
{
    public record GetLeadCollaboratorsRequest(Guid ClaimOrSettlementId, string SearchTerm) : IRequest<Result<GetLeadCollaboratorsRequest.CollaboratorModel[]>>
    {
        public const string RouteTemplate = "api/get-lead-collaborators/{claimOrSettlementId}";
        private const string RouteTemplateParameter = "{claimOrSettlementId}";

        /// <summary>
        /// The id replaces the placeholder without encoding, while the search term is URL-encoded;
        /// a null search term gives "?searchTerm=".
        /// </summary>
        public static new string GetRoute(string claimOrSettlementId, string searchTerm) =>
            RouteTemplate.Replace(RouteTemplateParameter, claimOrSettlementId) + $"?searchTerm={HttpUtility.UrlEncode(searchTerm)}";

        public class CollaboratorModel
        {
            public CollaboratorModel(Guid userKey, string name, string email, bool isSelected)
            {
                UserKey = userKey;
                Name = name;
                Email = email;
                IsSelected = isSelected;
            }

            public Guid UserKey { get; }
            public string Name { get; }
            public string Email { get; }
            /// <summary>
            /// This is the only property that can still be changed after construction.
            /// </summary>
            public bool IsSelected { get; set; }
        }
    }
}
