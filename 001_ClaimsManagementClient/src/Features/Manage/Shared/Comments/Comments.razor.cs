/*
 * Shows the comment thread of a claim or settlement and lets the user post a comment, delete one
 * after confirmation, or, in query mode, send a query that comes back as a comment. The parent
 * supplies the list and the target id. Each parameter change reloads the user type and identity,
 * and submitting goes either to saving or to querying. Both paths and deletion change
 * `CommentsData` in place, so the caller's list sees every change. A shared `_isSaving` flag
 * blocks overlapping sends, and script calls scroll the element with id `scrollTo` into view.
 */
using Blazored.FluentValidation;
using Enable.Design.Forms;
using Enable.Design.Info;
using Humanizer;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.FeatureFlags;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Comments;
using ClaimsManagement.Shared.Features.Manage.Shared.Workflow;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Infrastructure.FeatureFlags;
using CommentsText = ClaimsManagement.Languages.Features.ManageClaim.Comments;
using Comment = ClaimsManagement.Shared.Features.Manage.Shared.Comment;

namespace ClaimsManagement.Client.Features.Manage.Shared.Comments;

[Authorize]
public partial class Comments : ComponentBase
{
    /// <summary>
    /// Form model for the comment being typed; a fresh instance is assigned after a save attempt to
    /// clear the form.
    /// </summary>
    private CommentToSave _commentToSave = new();
    /// <summary>
    /// Dereferenced without a null check when opening or closing the delete dialog, so it must be
    /// assigned before any delete starts.
    /// </summary>
    private ConfirmActionModal _deleteCommentConfirmModal = null!;

    private bool _isSaving;
    private bool _isDeletingComment;
    private bool _isExternalComment;

    /// <summary>
    /// `_lastCommentId` mirrors the id of the last entry in `CommentsData`, or null when the list
    /// is empty, and is recomputed after parameters, saves, queries and deletes.
    /// </summary>
    private Guid? _lastCommentId, _userId;
    private string? _userName;
    private UserType _userType;
    /// <summary>
    /// Set when the delete dialog opens and cleared only after a successful delete.
    /// </summary>
    private Guid? _commentIdToDelete = null!;
    private bool _internalComments;

    [CascadingParameter] public Task<AuthenticationState>? AuthenticationStateTask { get; set; }
    [CascadingParameter] private TenantSettingMapping ActiveTenant { get; set; } = null!;
    [Parameter, EditorRequired] public List<Comment> CommentsData { get; set; } = null!;
    [Parameter] public Guid? ClaimOrSettlementId { get; set; }
    [Parameter] public string? ClaimOrSettlementName { get; set; }
    [Parameter] public bool IsQuerying { get; set; }
    [Parameter] public EventCallback AfterQuery { get; set; }
    
    [Inject] private IFeatureFlagService FeatureFlagService { get; set; } = null!;
    [Inject] private EnableToastService ToastService { get; set; } = null!;
    [Inject] private IPermissionsService PermissionsService { get; set; } = null!;
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;

    private bool ShowCommentsToggle
    {
        // The toggle appears only when internal comments are enabled, the user is not a
        // collaborator, and the panel is not in query mode.
        get => _internalComments && _userType != UserType.Collaborator && !IsQuerying;
    }

    protected override async Task OnInitializedAsync()
    {
        // The flag is read once per component instance, not on later parameter changes.
        Task<bool> internalCommentsTask = FeatureFlagService.IsEnabled(FeatureFlagNames.InternalComments);

        await Task.WhenAll(
            internalCommentsTask
        );

        // Reading `Result` cannot block here because `WhenAll` has already completed the task.
        _internalComments = internalCommentsTask.Result;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Nothing is loaded until the parent supplies the list.
        if (CommentsData != null)
        {
            // Permissions and authentication state load concurrently; the `!` means the cascading
            // authentication task must be present.
            await Task.WhenAll(GetPermissions(), AuthenticationStateTask!);

            AuthenticationState authState = await AuthenticationStateTask!;
            _userId = authState.User.GetUserKey();
            _userName = authState.User.Identity?.Name ?? CommentsText.Unknown;
            // For a list whose last comment has id X this gives X; an empty list gives null.
            _lastCommentId = CommentsData.Count == 0 ? default(Guid?) : CommentsData.Last().Id;
        }
    }

    private async Task GetPermissions()
    {
        UserPermissions permissions = await PermissionsService.GetPermissionsForTenant(ActiveTenant);
        _userType = permissions.UserType;
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Later scrolls come from saving and querying.
        if (firstRender) await ScrollToBottom();
    }

    private async Task SubmitComment()
    {
        if (IsQuerying)
        {
           await QueryClaimOrSettlement();
        }
        else
        {
            await SaveComment(_isExternalComment);
        }
    }

    private async Task SaveComment(bool isExternal)
    {
        // Collaborators, and all users when the internal comments flag is off, can only post
        // external comments. The toggle is hidden for them too, so this overrides whatever
        // `_isExternalComment` holds.
        if (!_internalComments || _userType == UserType.Collaborator)
        {
            isExternal = true;
        }

        // The external override above runs first, but this guard turns a repeated click during a
        // save into a no-op.
        if (_isSaving) return;
        _isSaving = true;

        // Blank or whitespace-only text sends nothing and leaves the form as it is, though the
        // view still scrolls.
        if (ClaimOrSettlementId != null && !string.IsNullOrWhiteSpace(_commentToSave.CommentText))
        {
            _commentToSave.ClaimOrSettlementId = ClaimOrSettlementId.Value;
            _commentToSave.ClaimOrSettlementName = ClaimOrSettlementName;
            _commentToSave.UserName = _userName!;
            _commentToSave.IsExternal = isExternal;

            Result<SaveCommentRequest.Comment> saveCommentResponse =
                await Mediator.Send(new SaveCommentRequest(_commentToSave));

            if (saveCommentResponse.IsSuccess)
            {
                SaveCommentRequest.Comment commentResponse = saveCommentResponse.Payload!;
                // The saved comment is appended from the server response instead of reloading the
                // thread.
                CommentsData.Add(new Comment(commentResponse.Id, commentResponse.CreatedAt,
                    commentResponse.UserId, commentResponse.UserName, commentResponse.CommentText,
                    commentResponse.CommentType, commentResponse.IsExternal));
                _lastCommentId = commentResponse.Id;
            }
            else
            {
                ToastService.RaiseError(CommentsText.UnableToSaveCommentMessage);
            }

            // Runs on both success and failure, so the text is discarded even when saving fails.
            _commentToSave = new();
            // The toggle goes back to internal for the next comment.
            _isExternalComment = false;
        }

        _isSaving = false;
        await ScrollToBottom(250);
    }

    private void HandleOpenConfirmDeleteModal(Guid commentId)
    {
        _commentIdToDelete = commentId;
        _deleteCommentConfirmModal.IsModalOpen = true;
    }
    
    private async Task DeleteComment()
    {
        // Refuses while a save or query is in flight, while another delete runs, or when no target
        // is known.
        if (_isSaving || _isDeletingComment || _commentIdToDelete == null || ClaimOrSettlementId == null) return;

        _isDeletingComment = true;

        Result deleteCommentResponse = await Mediator
            .Send(new DeleteCommentRequest((Guid)ClaimOrSettlementId, (Guid)_commentIdToDelete));

        if (deleteCommentResponse.IsSuccess)
        {
            // Compares the nullable selected id with each comment id; if it is already gone,
            // nothing is removed.
            Comment? comment = CommentsData.FirstOrDefault(o => _commentIdToDelete.Equals(o.Id));

            if (comment is not null)
            {
                CommentsData.Remove(comment);
                _lastCommentId = CommentsData.Count == 0 ? default(Guid?) : CommentsData.Last().Id;
            }

            // On failure the id is kept, although the dialog still closes below.
            _commentIdToDelete = default;
        }
        else
        {
            ToastService.RaiseError(CommentsText.UnableToDeleteCommentMessage);
        }

        _isDeletingComment = false;
        // The dialog closes whatever the outcome.
        _deleteCommentConfirmModal.IsModalOpen = false;
    }

    private async Task QueryClaimOrSettlement()
    {
        if (_isSaving) return;
        _isSaving = true;

        // Only the text is sent; the form model is not reset afterwards, so the query text stays
        // in the box.
        if (ClaimOrSettlementId != null && !string.IsNullOrWhiteSpace(_commentToSave.CommentText))
        {
            Result<QueryClaimOrSettlementRequest.Comment> saveCommentResponse =
                await Mediator.Send(new QueryClaimOrSettlementRequest(ClaimOrSettlementId.Value, _commentToSave.CommentText));

            if (saveCommentResponse.IsSuccess)
            {
                QueryClaimOrSettlementRequest.Comment commentResponse = saveCommentResponse.Payload!;
                CommentsData.Add(new Comment(commentResponse.Id, commentResponse.CreatedAt,
                    commentResponse.UserId, commentResponse.UserName, commentResponse.CommentText,
                    commentResponse.CommentType, commentResponse.IsExternal));
                _lastCommentId = commentResponse.Id;
                // The parent is notified only after a successful query.
                if (AfterQuery.HasDelegate)
                    await AfterQuery.InvokeAsync();
            }
            else
            {
                ToastService.RaiseError(CommentsText.UnableToQueryClaimMessage);
            }
        }

        _isSaving = false;
        await ScrollToBottom(250);
    }
    
    private void HandleToggleStateChanged(string selectedState)
    {
        // `"1"` selects an external comment; any other value selects an internal one.
        _isExternalComment = selectedState == "1";
    }

    /// <summary>
    /// Defers the scroll by `delay` milliseconds (250 after a submit) through `setTimeout`; the
    /// `?.` makes it do nothing when no `scrollTo` element exists.
    /// </summary>
    private async Task ScrollToBottom(int delay = 0) => await JsRuntime
        .InvokeVoidAsync("eval", $"setTimeout(() => document.getElementById('scrollTo')?.scrollIntoView(), {delay})");
}
