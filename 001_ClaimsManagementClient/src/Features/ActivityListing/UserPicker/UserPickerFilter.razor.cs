/*
 * Blazor component behind a user filter that loads user options through MediatR, shows them in a
 * MultiSelectFilter and reports choices to the parent as Guids. On initialisation it loads the
 * list with an empty search term, and every later search replaces that list. A single pick goes
 * through the filter component and is raised on both OnInitialUserSelection and
 * OnSingleUsersSelected. A multiple selection is raised as one Guid array on
 * OnMultipleUsersSelected. Reset clears the filter component first and only then raises
 * OnUsersCleared.
 */
using Enable.Design.Filters;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.ActivityListing.UserPicker;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ClaimsManagement.Languages.Features.ActivityListing;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.Toast;

namespace ClaimsManagement.Client.Features.ActivityListing.UserPicker
{
    [Authorize]
    public partial class UserPickerFilter : ComponentBase
    {
        [CascadingParameter]
        private TenantSettingMapping? ActiveTenant { get; set; }

        [Inject]
        private EnableToastService ToastService { get; set; } = null!;

        [Inject]
        private IMediator Mediator { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public bool IsMultiSelect { get; set; }

        [Parameter]
        public string? Id { get; set; }

        [Parameter]
        public string? Label { get; set; }

        [Parameter]
        [EditorRequired]
        public EventCallback OnUsersCleared { get; set; }

        [Parameter]
        [EditorRequired]
        public EventCallback<Guid> OnSingleUsersSelected { get; set; }

        [Parameter]
        [EditorRequired]
        public EventCallback<Guid[]> OnMultipleUsersSelected { get; set; }

        [Parameter]
        public EventCallback<Guid?> OnInitialUserSelection { get; set; }

        /// <summary>
        /// Options shown by the filter; each successful search replaces the whole array.
        /// </summary>
        private MultiSelectFilter.FilterRecord[] _users = [];
        /// <summary>
        /// Current choice; a single pick stores a one-item array.
        /// </summary>
        private MultiSelectFilter.FilterRecord[] _selectedUsers = [];
        /// <summary>
        /// Stays null until assigned; Reset and SelectUser dereference it, so both need the
        /// component to exist.
        /// </summary>
        private MultiSelectFilter? _multiSelectFilter;

        protected override async Task OnInitializedAsync()
        {
            await GetInitialUsers();
        }

        public async Task Reset()
        {
            await _multiSelectFilter.Reset();
            await OnUsersCleared.InvokeAsync();
        }

        private async Task GetInitialUsers()
        {
            await GetFilterUsers(string.Empty);
        }

        private async Task SearchForUsers(string search)
        {
            await GetFilterUsers(search);
        }

        private async Task GetFilterUsers(string search)
        {
            Result<GetUsersRequest.User[]> getUsersRequestResult = await Mediator.Send(new GetUsersRequest(search));

            if (getUsersRequestResult.IsSuccess)
            {
                // Each user's Key becomes the record Id as a string and its Name becomes the
                // label. The selection handlers parse that Id back into a Guid.
                MultiSelectFilter.FilterRecord[] filterRecords = getUsersRequestResult.Payload.Select(r => new MultiSelectFilter.FilterRecord(r.Key.ToString(), r.Name)).ToArray();
                _users = filterRecords;

                return;
            }

            // On failure the previous option list is kept and an error toast is shown.
            ToastService.RaiseError(ClaimsManagement.Languages.Features.ActivityListing.ActivityListing.UnableToLoadUsersText);
        }
        
        /// <summary>
        /// Marks the option through the filter component before storing it, then reports its Guid
        /// to OnInitialUserSelection and OnSingleUsersSelected without awaiting the callbacks.
        /// </summary>
        private void SelectUser(MultiSelectFilter.FilterRecord user)
        {
            _multiSelectFilter!.HandleOptionClick(user);

            _selectedUsers = [ user ];

            string userId = user.Id;
            OnInitialUserSelection.InvokeAsync(Guid.Parse(userId));
            OnSingleUsersSelected.InvokeAsync(Guid.Parse(userId));
        }

        private void HandleMultipleUserSelection(MultiSelectFilter.FilterRecord[] items)
        {
            _selectedUsers = items;
            // Guid.Parse throws if any record Id is not a Guid string.
            OnMultipleUsersSelected.InvokeAsync([.. items.Select(i => Guid.Parse(i.Id))]);
        }
    }
}
