/*
 * Comment records one comment's id, creation time, author id and name, text, comment type and
 * whether it is external. All values come from the constructor, and every property has a public
 * setter.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared
{
    public class Comment
    {
        public Comment(Guid id, DateTimeOffset createdAt, Guid userId, string userName, string commentText, CommentType commentType, bool isExternal)
        {
            Id = id;
            CreatedAt = createdAt;
            UserId = userId;
            UserName = userName;
            CommentText = commentText;
            CommentType = commentType;
            IsExternal = isExternal;
        }

        public Guid Id { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string CommentText { get; set; }
        public CommentType CommentType { get; set; }
        public bool IsExternal { get; set; }
    }
}
