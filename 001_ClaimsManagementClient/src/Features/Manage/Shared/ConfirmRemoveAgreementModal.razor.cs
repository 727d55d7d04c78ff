/*
 * Asks the user to confirm removing one or more agreements, using the same SaveDialog wrapping and
 * IsModalOpen handling as ConfirmActionModal. The heading depends on IsSettlementsMode, and the
 * message depends on how many names AgreementsNames holds. The names themselves are listed only
 * when there are few enough to show. ConfirmAction is passed to SaveDialog as OnSave, and CanSave
 * is forwarded unchanged.
 */
using Enable.Design.Modal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GlobalTranslations = ClaimsManagement.Languages.Features.ManageClaim.ManageClaim;

namespace ClaimsManagement.Client.Features.Manage.Shared;

[Authorize]
public class ConfirmRemoveAgreementModal : ComponentBase
{
    /// <summary>
    /// Defaults to an empty array, so Count reads 0 and the message is null until the owner
    /// supplies names.
    /// </summary>
    [Parameter, EditorRequired] public ICollection<string> AgreementsNames { get; set; } = Array.Empty<string>();
    [Parameter, EditorRequired] public bool ShowSettlementsInsteadOfClaims { get; set; }
    [Parameter, EditorRequired] public bool IsSettlementsMode { get; set; }
    [Parameter, EditorRequired] public bool CanSave { get; set; }
    [Parameter, EditorRequired] public EventCallback ConfirmAction { get; set; }

    /// <summary>
    /// Set to true by the owner to open the dialog; setting it re-renders the dialog itself, as in
    /// ConfirmActionModal, rather than waiting for the owner's re-render to pass it on. SaveDialog
    /// writes it back to false through EnabledChanged.
    /// </summary>
    public bool IsModalOpen
    {
        get => _isModalOpen;
        set
        {
            _isModalOpen = value;
            StateHasChanged();
        }
    }

    private bool _isModalOpen = false;
    string? Heading
    {
        get
        {
            {
                return IsSettlementsMode
                    ? GlobalTranslations.ConfirmEditSettlementAgreementsHeading
                    : GlobalTranslations.ConfirmEditClaimAgreementsHeading;
            }
        }
    }

    /// <summary>
    /// Picks the message by count. A count of 1 gives the single-agreement text, and 2 to 5 insert
    /// the count into the small-number text, so 3 yields that text with 3. A count of 0 returns
    /// null and the paragraph renders empty. A count of 6 or more uses the settlement or claim
    /// large-number text, depending on IsSettlementsMode, again with the count inserted.
    /// </summary>
    string? GetConfirmEditClaimMessage() => AgreementsNames.Count switch
    {
        1 => GlobalTranslations.ConfirmEditSingleAgreementMessage,
        > 1 and <= 5 => string.Format(GlobalTranslations.ConfirmEditSmallNumberMessage, AgreementsNames.Count),
        < 1 => null,
        _ => string.Format(
            IsSettlementsMode
                ? GlobalTranslations.ConfirmEditSettlementLargeNumberMessage
                : GlobalTranslations.ConfirmEditClaimLargeNumberMessage, AgreementsNames.Count)
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SaveDialog>(0);
        builder.AddComponentParameter(1, "OnSave", EventCallback.Factory.Create(this, ConfirmAction));
        builder.AddComponentParameter(2, "CanSave", CanSave);
        builder.AddComponentParameter(3, "Enabled", IsModalOpen);
        builder.AddComponentParameter(4, "EnabledChanged", EventCallback.Factory.Create<bool>(this, value => IsModalOpen = value));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "p-6 bg-white rounded-t overflow-auto");
            content.AddAttribute(8, "id", "confirm-remove-agreements-modal");
            content.OpenElement(9, "h2");
            content.AddContent(10, Heading);
            content.CloseElement();
            content.AddMarkupContent(11, "\n        ");
            content.OpenElement(12, "p");
            content.AddContent(13, GetConfirmEditClaimMessage());
            content.CloseElement();
            // The cutoff of 6 matches the upper bound of 5 in GetConfirmEditClaimMessage, so names
            // are listed for every count that gets the single or small-number message. For a count
            // of 0, an empty list is rendered.
            if (AgreementsNames.Count < 6)
            {
                content.OpenElement(14, "ul");
                content.AddAttribute(15, "class", "list-[disc] mt-2 ml-8");
                content.AddAttribute(16, "id", "agreement-to-remove-list");
                // Every item reuses sequence numbers 17 to 19 with no key, so Blazor matches list
                // items by position when the names change.
                foreach (var name in AgreementsNames)
                {
                    content.OpenElement(17, "li");
                    content.AddAttribute(18, "class", "fs-exclude");
                    content.AddContent(19, name);
                    content.CloseElement();
                }
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
