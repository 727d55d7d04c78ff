/*
 * Holds comment kinds and attachment type names; each AttachmentTypes constant equals its own
 * member name.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared
{
    public enum CommentType
    {
        Comment,

        Query,

        Resolution,
    }

    public static class AttachmentTypes
    {
        public const string Evidence = nameof(Evidence);
        public const string Upload = nameof(Upload);
    }
}
