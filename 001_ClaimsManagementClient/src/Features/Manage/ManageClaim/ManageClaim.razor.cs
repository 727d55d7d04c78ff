/*
 * Routed Blazor page that loads one claim by its route id through MediatR and passes it to a view
 * chosen by the signed-in user's type. OnInitializedAsync sends the user to the tenant's claims
 * listing when no id is given; otherwise it reads the user key and calls GetClaim, which fills
 * _claim and clears _isLoading. BuildRenderTree passes _isLoading to DisplayOnceLoaded. Inside it,
 * PermissionsView gets three View entries: collaborators get CollaboratorManageClaim, and internal
 * users and admins get InternalUserManageClaim. Each child receives GetClaim as a callback so it
 * can reload the claim.
 */
using System;
using System.Threading.Tasks;
using ClaimsManagement.Client.Features.Manage.ManageClaim.ClaimCollaboratorUser;
using ClaimsManagement.Client.Features.Manage.ManageClaim.ClaimInternalUser;
using ClaimsManagement.Client.Features.Permissions;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Features.Shared.PermissionsView;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Extensions;
using ClaimsManagement.Shared.Features.Manage.ManageClaim;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Permissions;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using ManageClaimResources = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

namespace ClaimsManagement.Client.Features.Manage.ManageClaim;

[Authorize]
[Route("/{TenantIdentifier}/claim/{ClaimId:guid}")]
public class ManageClaim : ComponentBase
{
  /// <summary>
  /// Starts true so the first render, which happens before OnInitializedAsync finishes, is passed
  /// as loading.
  /// </summary>
  private bool _isLoading = true;

  [CascadingParameter]
  private TenantSettingMapping ActiveTenant { get; set; }

  [CascadingParameter]

  public Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;

  [Parameter]
  public string TenantIdentifier { get; set; }

  [Parameter]
  public Guid? ClaimId { get; set; }

  [Inject]
  private EnableToastService ToastService { get; set; } = null!;

  [Inject]
  private IMediator Mediator { get; set; } = null!;

  [Inject]
  private NavigationManager NavManager { get; set; } = null!;
  
  [Inject]
  private IPermissionsService PermissionsService { get; set; } = null!;

  private MappedClaimOrSettlement? _claim;

  private Guid _userId;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<DisplayOnceLoaded>(0);
    builder.AddComponentParameter(1, "LoadingWhile", _isLoading);
    builder.AddAttribute(2, "ChildContent", (RenderFragment)(loadedBuilder =>
    {
      loadedBuilder.OpenComponent<PermissionsView>(3);
      loadedBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(viewsBuilder =>
      {
        // Each AddView call uses its given sequence plus the next two (5–7, 9–11, 13–15), so the
        // separators take 8 and 12; any new view needs its own unused range of three.
        AddView(viewsBuilder, 5, userType => userType == UserType.Collaborator, ManageClaimContent<CollaboratorManageClaim>());
        viewsBuilder.AddMarkupContent(8, "\n    ");
        AddView(viewsBuilder, 9, userType => userType == UserType.User, ManageClaimContent<InternalUserManageClaim>());
        viewsBuilder.AddMarkupContent(12, "\n    ");
        AddView(viewsBuilder, 13, userType => userType is UserType.PlatformAdmin or UserType.TenantAdmin, ManageClaimContent<InternalUserManageClaim>());
      }));
      loadedBuilder.CloseComponent();
    }));
    builder.CloseComponent();
  }

  private static void AddView(RenderTreeBuilder builder, int sequence, Func<UserType, bool> matchUserType, RenderFragment content)
  {
    builder.OpenComponent<View>(sequence);
    builder.AddComponentParameter(sequence + 1, "MatchUserType", matchUserType);
    builder.AddAttribute(sequence + 2, "ChildContent", content);
    builder.CloseComponent();
  }

  /// <summary>
  /// The fragment reads _claim when it renders, not when it is created, so a claim reloaded by
  /// GetClaim shows on the next render.
  /// </summary>
  private RenderFragment ManageClaimContent<TComponent>() where TComponent : IComponent => builder =>
  {
    builder.OpenComponent<TComponent>(0);
    builder.AddComponentParameter(1, "Claim", _claim);
    builder.AddComponentParameter(2, "GetClaim", EventCallback.Factory.Create(this, new Func<Task>(GetClaim)));
    builder.CloseComponent();
  };

  protected override async Task OnInitializedAsync()
  {
    // Returning here keeps GetClaim from reading ClaimId!.Value while it is null.
    if (ClaimId == null)
    {
      NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/claims-listing", forceLoad: false);
      return;
    }
    
    var claimsPrincipal = await AuthenticationStateTask!;

    _userId = claimsPrincipal.User.GetUserKey();
    
    await GetClaim();

    // A deleted claim still loads and shows; the toast only tells the user it is deleted.
    if (_claim?.DeletedOn != null && ActiveTenant != null!)
    {
      ToastService.RaiseInformation(ManageClaimResources.DeletedClaimMessage);
    }
  }

  private async Task GetClaim()
  {
    // Only the first load, when no claim is held yet, is marked as loading; a reload requested by
    // a child view keeps showing the current claim.
    _isLoading = _claim == null;
    
    GetClaimRequest request = new(ClaimId!.Value);
    
    Result<MappedClaimOrSettlement> response = await Mediator.Send(request);

    // The request counts as found only if it succeeded and carried a non-null payload; any other
    // result goes to the not-found branch.
    if (response is { IsSuccess: true, Payload: not null })
    {
      _claim = response.Payload;
    }
    else
    {
      // Clears the loading flag and the held claim before sending the user back to this tenant's
      // listing.
      _isLoading = false;
      _claim = null;
      ToastService.RaiseError(ManageClaimResources.ClaimNotFoundMessage);
      NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/claims-listing", forceLoad: false);
      return;
    }

    _isLoading = false;
  }
}
