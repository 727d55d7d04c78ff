/*
 * Drives the workflow pages as a tenant admin and checks both the rendered page and the harness
 * store. It creates a workflow group from ticked users, builds an approval workflow with a group
 * step and a collaborator step, and is then refused deletion of the group because the workflow
 * uses it. It also checks that the step selection stays put while steps are reordered. Actions go
 * through PageActions, so each is retried while its element is not yet shown. Settle waits for the
 * page to stop re-rendering before fields are filled or rows clicked.
 */
using AngleSharp.Dom;
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Tests.Infrastructure;
using static ClaimsManagement.Tests.Client.PageActions;

namespace ClaimsManagement.Tests.Client;

public class WorkflowTests
{
    [Fact]
    public void A_new_group_and_a_workflow_using_it_are_listed_and_the_group_cannot_be_deleted()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/workflow");
        // Matches on part of the label, and the first matching button wins.
        IElement Button(string text) => page.FindAll("button").First(b => b.TextContent.Contains(text));

        page.WaitForAssertion(() => Assert.Contains("Category managers", page.Find("#WorkflowGroupsListing").TextContent), Wait);
        Do(page, () => Button("Create workflow group").Click());
        // Waits for all four row checkboxes; the zero-based rows 1 and 3 are ticked below, so the
        // store must then hold two users.
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("tbody tr input[type=checkbox]").Count));
        Settle(page);
        page.On("#name", e => e.Change("Approvers"));
        Do(page, () => page.FindAll("tbody tr input[type=checkbox]")[1].Change(true));
        // Each tick is confirmed by its count before the next one, so the second Change acts on a
        // page that has already taken the first.
        page.WaitForAssertion(() => Assert.Contains("1 selected", page.Markup));
        Do(page, () => page.FindAll("tbody tr input[type=checkbox]")[3].Change(true));
        page.WaitForAssertion(() => Assert.Contains("2 selected", page.Markup));
        page.On("form#addWorkflowGroupForm", e => e.Submit());
        // The store is read only once saving has returned to the listing address.
        page.WaitForAssertion(() => Assert.EndsWith("/harbour/workflow", app.Navigation.Uri));
        var group = app.Store.Read(d => d.WorkflowGroups.Single(g => g.Name == "Approvers"));
        Assert.Equal(2, group.Users.Count);

        // The click is retried inside WaitForAssertion until the button exists, using bUnit's
        // default timeout rather than the longer Wait.
        page.WaitForAssertion(() => Button("Create approval workflow").Click());
        page.WaitForElement("#stepName");
        Settle(page);
        page.On("#name", e => e.Change("Two step"));
        page.On("#stepName", e => e.Change("Draft"));
        page.On("button[create-workflow-step]", e => e.Click());
        page.On(".step-button button", e => e.Click());
        page.WaitForElement(".step-button.selected");
        page.On("#stepName", e => e.Change("Group approval"));
        page.On("#workflowGroup", e => e.Click());
        page.On(".modal input[type=search]", e => e.Focus());
        // The options are looked for only after the search input gets focus, and the click is
        // retried until Approvers is listed.
        page.WaitForAssertion(() => page.FindAll("li[role=option] button").First(b => b.TextContent == "Approvers").Click());
        // Waits for the modal to show a known member's name before confirming the group.
        page.WaitForAssertion(() => Assert.Contains("Will Writer", page.Find(".modal").TextContent));
        page.On(".modal-controls button.eds-button--prominent", e => e.Click());
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
        page.On("button[create-workflow-step]", e => e.Click());
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".step-button").Count));
        // The step's first button selects it, and the class check confirms the selection before
        // the step is renamed.
        Do(page, () => page.FindAll(".step-button")[1].QuerySelector("button")!.Click());
        page.WaitForAssertion(() => Assert.Contains("selected", page.FindAll(".step-button")[1].ClassName));
        page.On("#stepName", e => e.Change("Lead collaborators"));
        page.On("input[name=CollaboratorStep]", e => e.Change(true));
        page.On("form#addWorkflowForm", e => e.Submit());

        // A saved workflow opens at its own address, ending in a 36-character GUID.
        page.WaitForAssertion(() => Assert.Matches("/harbour/workflow/[0-9a-f-]{36}$", app.Navigation.Uri));
        var steps = app.Store.Read(d => d.ApprovalWorkflows.Single(w => w.Name == "Two step").Steps);
        // The middle entry is the group picked in the modal; the steps before and after it carry
        // no group.
        Assert.Equal([null, group.Id, null], steps.Select(s => s.WorkflowGroupId));
        Assert.True(steps[2].IsCollaboratorStep);

        app.Navigation.NavigateTo("/harbour/workflow");
        page.WaitForAssertion(() => Assert.Contains("Two step", page.Find("table").TextContent));
        page.WaitForAssertion(() => Assert.Contains("Approvers", page.Find("#WorkflowGroupsListing").TextContent));
        // Settle runs before the row click, so a later re-render of the listing cannot swallow it.
        Settle(page);
        Do(page, () => page.FindAll("#WorkflowGroupsListing tbody tr").First(r => r.TextContent.Contains("Approvers")).Click());
        // The edit form is open once its name field holds the group's name.
        page.WaitForAssertion(() => Assert.Equal("Approvers", page.Find("#name").GetAttribute("value")));
        Settle(page);
        page.On("#delete-button", e => e.Click());
        page.WaitForAssertion(() =>
        {
            Assert.Contains("This workflow group is used by an approval workflow and cannot be deleted", page.Markup);
            // No confirm button appears, so the in-use check stops the deletion before any
            // confirmation step.
            Assert.Empty(page.FindAll("#confirm-delete-button"));
        });
        // The group is still stored after the refused delete.
        Assert.True(app.Store.Read(d => d.WorkflowGroups.Any(g => g.Id == group.Id)));
    }

    [Fact]
    public void Moving_the_step_beside_the_selected_one_keeps_the_selection_on_it_when_creating_and_managing()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/workflow/create");
        page.WaitForElement("#stepName", Wait);
        Settle(page);
        // Each pass adds a step, selects the newest (last) one and names it, so steps A and B
        // exist after the loop.
        foreach (var name in new[] { "A", "B" })
        {
            page.On("button[create-workflow-step]", e => e.Click());
            Do(page, () => page.FindAll(".step-button > button:first-child").Last().Click());
            page.On("#stepName", e => e.Change(name));
        }
        KeepsSelectionWhenTheNextStepMovesUpAndBack(page, "A");

        // Opens an existing workflow from the harness data, which has three steps.
        app.Navigation.NavigateTo("/harbour/workflow/71000000-0000-0000-0000-000000000001");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".step-button").Count), Wait);
        Settle(page);
        KeepsSelectionWhenTheNextStepMovesUpAndBack(page, "Category manager review");
    }

    /// <summary>Selects step 1, moves step 2 up past it and then down again.</summary>
    private static void KeepsSelectionWhenTheNextStepMovesUpAndBack(IRenderedComponent<App> page, string selected)
    {
        // After each move, the selected class must still be on the step whose text matches
        // selected, whatever position that step now holds.
        Do(page, () => page.FindAll(".step-button > button:first-child")[0].Click());
        page.WaitForAssertion(() => Assert.Contains(selected, page.Find(".step-button.selected").TextContent));
        Do(page, () => page.FindAll(".step-button button[aria-label='Move up']")[1].Click());
        page.WaitForAssertion(() => Assert.Contains(selected, page.Find(".step-button.selected").TextContent));
        Do(page, () => page.FindAll(".step-button button[aria-label='Move down']")[0].Click());
        page.WaitForAssertion(() => Assert.Contains(selected, page.Find(".step-button.selected").TextContent));
    }

    /// <summary>Waits until the page stops re-rendering (its loads run again as the cascaded tenant settles).</summary>
    private static void Settle(IRenderedComponent<App> page)
    {
        // Samples the markup every 200 ms. Any change resets the count to zero, and three equal
        // samples in a row end the loop. For samples X, Y, Y, Y, Y the count goes 0, 0, 1, 2, 3
        // and the loop then stops. The right-hand tuple is evaluated in full first, so markup
        // there is still the previous sample.
        for (var (markup, still) = ("", 0); still < 3; Thread.Sleep(200))
        {
            (markup, still) = (page.Markup, markup == page.Markup ? still + 1 : 0);
        }
    }
}
