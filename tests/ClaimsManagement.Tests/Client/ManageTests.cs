/*
 * Exercises the claim and settlement pages for internal users and collaborators: approving a draft
 * with a lead collaborator, querying and commenting, deleting after confirmation, where Approve is
 * hidden, downloads and resolving a query. Each test starts an AppHarness as a seeded user and
 * sometimes rewrites the seeded item through Store.Write before opening it. It then drives the
 * page and checks both the markup and the stored item. Item finds items by id across all tenants.
 */
using Bunit;
using ClaimsManagement.Server.Store;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Shared;
using ClaimsManagement.Tests.Infrastructure;
using static ClaimsManagement.Tests.Client.PageActions;
using General = ClaimsManagement.Languages.General.General;

namespace ClaimsManagement.Tests.Client;

/// <summary>
/// The claim page (/{tenant}/claim/{id}) for internal users and collaborators, on the seeded
/// Harbour claims: 01 Open at the category managers' step (Will Writer, Tessa Admin), 03 a Draft
/// of Cobalt (lead collaborator Max Mercer) not yet calculated, 07 of Alpha (lead collaborator Cole
/// Collaborator) approved and ready to post; settlement 01 of Alpha is at the same step as claim 01.
/// </summary>
public class ManageTests
{
    private static readonly Guid OpenClaim = Guid.Parse("90000000-0000-0000-0000-000000000001");
    private static readonly Guid DraftClaim = Guid.Parse("90000000-0000-0000-0000-000000000003");
    private static readonly Guid ReadyToPostClaim = Guid.Parse("90000000-0000-0000-0000-000000000007");
    private static readonly Guid MaxMercer = Guid.Parse("20000000-0000-0000-0000-000000000008");

    /// <summary>
    /// Claim page route under the Harbour tenant prefix.
    /// </summary>
    private static string ClaimUrl(Guid id) => $"/{AppHarness.Harbour}/claim/{id}";

    /// <summary>
    /// Single throws unless exactly one item has the id, so a missing seed item fails the test at
    /// once.
    /// </summary>
    private static ClaimOrSettlementEntity Item(StoreData data, Guid id) => data.ClaimsAndSettlements.Single(c => c.Id == id);

    [Fact]
    public void Internal_user_approves_a_draft_claim_with_a_lead_collaborator_and_sees_it_open()
    {
        using var app = new AppHarness("Tessa Admin");
        // Gives the draft a value before opening; the Approve test below shows that the draft
        // without this offers no Approve.
        app.Store.Write(data => { Item(data, DraftClaim).Agreements[0].Value = 20164.38m; });

        var page = app.Open(ClaimUrl(DraftClaim));
        page.On("#approve-claim-button", e => e.Click());
        // Ticks the lead collaborator's row in the picker that approving brings up.
        page.On("input[aria-label='Select row']", e => e.Change(true));
        page.On("#save-collaborators-button", e => e.Click());

        page.WaitForAssertion(() => Assert.Equal("Open", page.Find("[data-status]").GetAttribute("data-status")), Wait);
        var (status, collaborators) = app.Store.Read(data => (Item(data, DraftClaim).Status, Item(data, DraftClaim).CollaboratorIds.ToList()));
        Assert.Equal(ClaimStatus.Open, status);
        // Only the ticked lead collaborator was stored on the claim.
        Assert.Equal([MaxMercer], collaborators);
    }

    [Theory]
    [InlineData("claim", "90000000-0000-0000-0000-000000000001")]
    [InlineData("settlement", "91000000-0000-0000-0000-000000000001")]
    public void Collaborator_queries_an_item_of_their_partner_at_their_step_then_adds_a_comment(string itemPage, string id)
    {
        using var app = new AppHarness("Cole Collaborator");
        var item = Guid.Parse(id);
        // Moves the item to its collaborator step so the collaborator is at the current step and
        // may query it.
        app.Store.Write(data =>
        {
            var workflow = Item(data, item).Workflow!;
            workflow.CurrentStepId = workflow.Steps.Single(s => s.IsCollaboratorStep).Id;
        });

        var page = app.Open($"/{AppHarness.Harbour}/{itemPage}/{item}");
        // The label comes from the General resource, so the selector follows the page's text.
        page.On($"button[aria-label='{General.Query}']", e => e.Click());
        page.On("textarea#comment", e => e.Change("Please check the volume."));
        // Submitting the form sends the text as a query comment.
        page.On("#addClaimCommentForm", e => e.Submit());
        // The reload shows the item as queried: no Query or Cancel Query is offered any more.
        page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent == General.Query || b.TextContent == General.CancelQuery), Wait);
        // After the reload the same form adds a plain comment.
        page.On("textarea#comment", e => e.Change("Volumes agreed."));
        page.On("#addClaimCommentForm", e => e.Submit());

        // The two newest comments, in order: the query, then the plain comment.
        page.WaitForAssertion(() => Assert.Equal([("Please check the volume.", CommentType.Query), ("Volumes agreed.", CommentType.Comment)],
            app.Store.Read(data => Item(data, item).Comments.TakeLast(2).Select(c => (c.CommentText, c.CommentType)).ToList())), Wait);
        // The newest comment is shown in the element that holds #scrollTo.
        page.WaitForAssertion(() => Assert.Contains("Volumes agreed.", page.Find("#scrollTo").ParentElement!.TextContent));
    }

    [Fact]
    public void Delete_asks_again_after_cancel_and_a_comment_is_deleted_once_confirmed()
    {
        using var app = new AppHarness("Will Writer");

        var page = app.Open(ClaimUrl(OpenClaim));
        // Delete is cancelled twice with the modal's secondary button, showing that the dialog
        // opens again after a cancel.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            page.On("#delete-claim-button", e => e.Click());
            page.On(".modal .eds-button--secondary", e => e.Click());
        }

        page.On("#comments", e => e.Click());
        page.On("#delete-comment", e => e.Click());
        // The prominent modal button confirms the comment deletion.
        page.On(".modal .eds-button--prominent", e => e.Click());

        // The seeded open claim had a single comment, so none remain.
        page.WaitForAssertion(() => Assert.Empty(app.Store.Read(data => Item(data, OpenClaim).Comments)), Wait);
        // Cancelled twice, the claim itself stays.
        Assert.Null(app.Store.Read(data => Item(data, OpenClaim).DeletedOn));
    }

    [Fact]
    public void Approve_is_hidden_from_a_user_outside_the_current_step_on_a_claim_still_calculating_and_once_approved()
    {
        // The reader is not among the current step's users, so Approve must be absent.
        using (var reader = new AppHarness("Rita Reader"))
        {
            var page = reader.Open(ClaimUrl(OpenClaim));
            // Waiting for #name makes sure the page has loaded; otherwise an absent button would
            // prove nothing.
            page.WaitForElement("#name", Wait);
            Assert.Empty(page.FindAll("#approve-claim-button"));
        }

        using var admin = new AppHarness("Tessa Admin");
        var draft = admin.Open(ClaimUrl(DraftClaim));
        // Same wait on the draft, which is still calculating.
        draft.WaitForElement("#edit-claim-button", Wait);
        Assert.Empty(draft.FindAll("#approve-claim-button"));

        // An approved claim whose last step was the collaborator's offers that collaborator nothing.
        using var collaborator = new AppHarness("Cole Collaborator");
        // Puts the approved claim at its collaborator step, the step that was last.
        collaborator.Store.Write(data =>
        {
            var workflow = Item(data, ReadyToPostClaim).Workflow!;
            workflow.CurrentStepId = workflow.Steps.Single(s => s.IsCollaboratorStep).Id;
        });
        var approved = collaborator.Open(ClaimUrl(ReadyToPostClaim));
        approved.WaitForElement("#name", Wait);
        Assert.DoesNotContain(approved.FindAll("button"), b => b.TextContent == "Approve");
    }

    [Fact]
    public void A_reader_downloads_the_claims_file_and_its_calculation_evidence()
    {
        using var app = new AppHarness("Rita Reader");
        var page = app.Open(ClaimUrl(OpenClaim));
        // The open claim shows two download buttons: the claims file and its calculation evidence.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("button[title='Download file']").Count), Wait);

        Do(page, () => page.FindAll("button[title='Download file']")[0].Click());
        Do(page, () => page.FindAll("button[title='Download file']")[1].Click());
        // File names are the first argument of each triggerFileDownload call, in click order.
        page.WaitForAssertion(() => Assert.Equal(["supporting-figures.csv", "calculation-evidence.csv"],
            app.JSInterop.Invocations["triggerFileDownload"].Select(i => i.Arguments[0])));
    }

    [Fact]
    public void Query_then_resolve_by_continuing_takes_the_claim_back_to_open_at_the_same_step()
    {
        using var app = new AppHarness("Tessa Admin");
        // The step before the query, which the claim must return to.
        var step = app.Store.Read(data => Item(data, OpenClaim).Workflow!.CurrentStepId);

        var page = app.Open(ClaimUrl(OpenClaim));
        page.On("#query-claim-button", e => e.Click());
        page.On("textarea#comment", e => e.Change("Please check the volume."));
        page.On("#addClaimCommentForm", e => e.Submit());
        // Resolving opens a modal that shows the query text.
        page.On("#resolve-query-button", e => e.Click());
        page.WaitForAssertion(() => Assert.Contains("Please check the volume.", page.Find(".modal").TextContent), PageActions.Wait);
        page.On("#continueWorkflowComment", e => e.Change("Volume confirmed."));
        page.On("#continueClaimOrSettlementWorkflowCommentForm", e => e.Submit());

        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("#approve-claim-button")), Wait);
        var claim = app.Store.Read(data => Item(data, OpenClaim));
        // The claim is Open again, at the step it was queried on.
        Assert.Equal((ClaimStatus.Open, step), (claim.Status, claim.Workflow!.CurrentStepId));
        // The query and its resolution are the two newest comments.
        Assert.Equal([CommentType.Query, CommentType.Resolution], claim.Comments.TakeLast(2).Select(c => c.CommentType));
    }
}
