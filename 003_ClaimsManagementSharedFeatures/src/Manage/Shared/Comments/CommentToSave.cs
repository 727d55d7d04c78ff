/*
 * Holds a comment to be saved: its text, author name, external flag, and the id and name of the
 * claim or settlement it belongs to. The nested FluentValidation validator checks only the text.
 */
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Comments;

public class CommentToSave
{
    public CommentToSave() { }

    public CommentToSave(Guid claimOrSettlementId, string claimOrSettlementName, string commentText, string userName, bool isExternal)
    {
        ClaimOrSettlementId = claimOrSettlementId;
        ClaimOrSettlementName = claimOrSettlementName;
        CommentText = commentText;
        UserName = userName;
        IsExternal = isExternal;
    }

    public Guid ClaimOrSettlementId { get; set; }
    public string ClaimOrSettlementName { get; set; }
    public string CommentText { get; set; }
    public string UserName { get; set; }
    public bool IsExternal { get; set; } = false;

    public class CommentToSaveValidator : AbstractValidator<CommentToSave>
    {
        public CommentToSaveValidator()
        {
            // Both rules run on their own. Null, empty or whitespace text fails NotEmpty, while
            // MaximumLength passes null, so a 600-character text reports only the too-long
            // message.
            RuleFor(x => x.CommentText).NotEmpty().WithMessage(ClaimsManagement.Languages.Features.ManageClaim.Comments.CommentIsEmpty);
            RuleFor(x => x.CommentText).MaximumLength(500).WithMessage(ClaimsManagement.Languages.Features.ManageClaim.Comments.CommentIsTooLong);
        }
    }
}
