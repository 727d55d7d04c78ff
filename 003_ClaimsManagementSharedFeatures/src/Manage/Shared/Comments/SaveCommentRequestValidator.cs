/*
 * Applies the nested CommentToSave validator to the request's comment; a null comment skips those
 * rules.
 */
using FluentValidation;

namespace ClaimsManagement.Shared.Features.Manage.Shared.Comments;

public class SaveCommentRequestValidator : AbstractValidator<SaveCommentRequest>
{
    public SaveCommentRequestValidator()
    {
        RuleFor(x => x.CommentToSave).SetValidator(new CommentToSave.CommentToSaveValidator());
    }
}
