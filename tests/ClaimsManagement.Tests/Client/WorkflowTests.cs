using AngleSharp.Dom;
using Bunit;
using ClaimsManagement.Client;
using ClaimsManagement.Tests.Infrastructure;

namespace ClaimsManagement.Tests.Client;

public class WorkflowTests
{
    [Fact]
    public void A_new_group_and_a_workflow_using_it_are_listed_and_the_group_cannot_be_deleted()
    {
        using var app = new AppHarness("Tessa Admin");
        var page = app.Open("/harbour/workflow");
        IElement Button(string text) => page.FindAll("button").First(b => b.TextContent.Contains(text));

        page.WaitForAssertion(() => Assert.Contains("Category managers", page.Find("#WorkflowGroupsListing").TextContent), TimeSpan.FromSeconds(10));
        Button("Create workflow group").Click();
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("tbody tr input[type=checkbox]").Count));
        Settle(page);
        page.Find("#name").Change("Approvers");
        page.FindAll("tbody tr input[type=checkbox]")[1].Change(true);
        page.WaitForAssertion(() => Assert.Contains("1 selected", page.Markup));
        page.FindAll("tbody tr input[type=checkbox]")[3].Change(true);
        page.WaitForAssertion(() => Assert.Contains("2 selected", page.Markup));
        page.Find("form#addWorkflowGroupForm").Submit();
        page.WaitForAssertion(() => Assert.EndsWith("/harbour/workflow", app.Navigation.Uri));
        var group = app.Store.Read(d => d.WorkflowGroups.Single(g => g.Name == "Approvers"));
        Assert.Equal(2, group.Users.Count);

        page.WaitForAssertion(() => Button("Create approval workflow").Click());
        page.WaitForElement("#stepName");
        Settle(page);
        page.Find("#name").Change("Two step");
        page.Find("#stepName").Change("Draft");
        page.Find("button[create-workflow-step]").Click();
        page.WaitForElement(".step-button button").Click();
        page.WaitForElement(".step-button.selected");
        page.Find("#stepName").Change("Group approval");
        page.Find("#workflowGroup").Click();
        page.WaitForElement(".modal input[type=search]").Focus();
        page.WaitForAssertion(() => page.FindAll("li[role=option] button").First(b => b.TextContent == "Approvers").Click());
        page.WaitForAssertion(() => Assert.Contains("Will Writer", page.Find(".modal").TextContent));
        page.Find(".modal-controls button.eds-button--prominent").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
        page.Find("button[create-workflow-step]").Click();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".step-button").Count));
        page.FindAll(".step-button")[1].QuerySelector("button")!.Click();
        page.WaitForAssertion(() => Assert.Contains("selected", page.FindAll(".step-button")[1].ClassName));
        page.Find("#stepName").Change("Lead collaborators");
        page.Find("input[name=CollaboratorStep]").Change(true);
        page.Find("form#addWorkflowForm").Submit();

        page.WaitForAssertion(() => Assert.Matches("/harbour/workflow/[0-9a-f-]{36}$", app.Navigation.Uri));
        var steps = app.Store.Read(d => d.ApprovalWorkflows.Single(w => w.Name == "Two step").Steps);
        Assert.Equal([null, group.Id, null], steps.Select(s => s.WorkflowGroupId));
        Assert.True(steps[2].IsCollaboratorStep);

        app.Navigation.NavigateTo("/harbour/workflow");
        page.WaitForAssertion(() => Assert.Contains("Two step", page.Find("table").TextContent));
        page.WaitForAssertion(() => Assert.Contains("Approvers", page.Find("#WorkflowGroupsListing").TextContent));
        Settle(page);
        page.FindAll("#WorkflowGroupsListing tbody tr").First(r => r.TextContent.Contains("Approvers")).Click();
        page.WaitForAssertion(() => Assert.Equal("Approvers", page.Find("#name").GetAttribute("value")));
        Settle(page);
        page.Find("#delete-button").Click();
        page.WaitForAssertion(() => Assert.Contains("This workflow group is used by an approval workflow and cannot be deleted", page.Markup));
        Assert.Empty(page.FindAll("#confirm-delete-button"));
        Assert.True(app.Store.Read(d => d.WorkflowGroups.Any(g => g.Id == group.Id)));
    }

    /// <summary>Waits until the page stops re-rendering (its loads run again as the cascaded tenant settles).</summary>
    private static void Settle(IRenderedComponent<App> page)
    {
        for (var (markup, still) = ("", 0); still < 3; Thread.Sleep(200))
        {
            (markup, still) = (page.Markup, markup == page.Markup ? still + 1 : 0);
        }
    }
}
