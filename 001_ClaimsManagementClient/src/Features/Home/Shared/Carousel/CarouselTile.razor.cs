/*
 * Code-behind for a carousel that shows one entity from a supplied array at a time. An index
 * selects the current entity, and the next and previous steps wrap around the ends of the array
 * before refreshing it. A redirect then builds a settlement or claim route for the entity under
 * the active tenant.
 */
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Helpers;
using ClaimsManagement.Languages.Features.Home;
using ClaimsManagement.Shared.Features.Shared;
using Enable.EnumDisplayName;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Client.Features.Home.Shared.Carousel;

[Authorize]
public partial class CarouselTile : ComponentBase
{
    [Inject]
    private NavigationManager NavManager { get; set; }

    [CascadingParameter]
    private TenantSettingMapping ActiveTenant { get; set; }

    [Parameter]
    public string TenantIdentifier { get; set; } 

    [Parameter]
    [EditorRequired]
    public DataForCarouselTile[] Entities { get; set; }
    
    [Parameter]
    [EditorRequired]
    public bool IsSettlementsMode { get; set; }

    [Parameter]
    public RenderFragment Heading { get; set; }
    
    private DataForCarouselTile CurrentEntity { get; set; }
    /// <summary>
    /// Starts at 0, so OnInitialized shows the first entity.
    /// </summary>
    private int _currentIndex;

    protected override void OnInitialized() 
    {
        ChangeEntityDisplayed();
    }

    private void NextChangeIndex() 
    {
        _currentIndex = _currentIndex + 1;
        // With 3 entities, index 2 becomes 3 and resets to 0; if Entities is null the comparison
        // is false.
        if (_currentIndex == Entities?.Length)
        {
            _currentIndex = 0;
        }
        
        ChangeEntityDisplayed();
    }

    private void PreviousChangeIndex()
    {
        _currentIndex = _currentIndex - 1;
        // Index 0 becomes -1 and then wraps to Entities.Length - 1.
        if (_currentIndex < 0 && Entities != null)
        {
            _currentIndex = Entities.Length - 1;
        }

        ChangeEntityDisplayed();

    }

    private void ChangeEntityDisplayed()
    {
        if (Entities != null && Entities.Length > 0)
        {
            CurrentEntity = Entities[_currentIndex];
        }
    }

    private void RedirectToEntity()
    {
        var entityName = IsSettlementsMode ? "settlement" : "claim";
        // For example, /{tenant}/claim/{UrlData}, with CurrentEntity set by ChangeEntityDisplayed.
        NavManager.NavigateTo($"/{ActiveTenant.TenantIdentifier}/{entityName}/{CurrentEntity.UrlData}");
    }
}
