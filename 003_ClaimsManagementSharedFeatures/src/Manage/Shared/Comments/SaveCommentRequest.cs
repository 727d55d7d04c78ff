/*
 * A MediatR request that saves one CommentToSave and answers with a Result holding the stored
 * comment.
 */
using MediatR;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Comments
{
    public record SaveCommentRequest(CommentToSave CommentToSave) : IRequest<Result<SaveCommentRequest.Comment>>
    {
        public const string RouteTemplate = "api/save-comment";

        /// <summary>
        /// The shape returned on success, which adds the id, creation time, user id and CommentType
        /// that CommentToSave lacks.
        /// </summary>
        public record Comment
            (
                Guid Id,
                DateTimeOffset CreatedAt,
                Guid UserId,
                string UserName,
                string CommentText,
                CommentType CommentType,
                bool IsExternal
            );
    }
}
