using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;

namespace ClaimsManagement.Tests.Client;

/// <summary>
/// The page tests of generation and calendars run one at a time, after the parallel ones, so their
/// load does not slow the others' short waits.
/// </summary>
[CollectionDefinition(nameof(PageActions), DisableParallelization = true)]
public class PageTestsCollection;

/// <summary>Acting on a page whose data still arrives: the app re-renders as its calls return.</summary>
internal static class PageActions
{
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Finds the element and acts on it in one renderer turn, so a re-render in between cannot
    /// replace its handlers; tried again, as <see cref="Do"/>, while the element is not (yet, or for
    /// a moment) shown.
    /// </summary>
    public static void On<T>(this IRenderedComponent<T> page, string css, Action<IElement> act) where T : IComponent
        => Do(page, () => act(page.Find(css)));

    /// <summary>
    /// Finds and raises on the renderer's thread, so the page's loads cannot re-render in between;
    /// tried again shortly while what it acts on is not (yet, or for a moment) shown.
    /// </summary>
    public static void Do<T>(IRenderedComponent<T> page, Action action) where T : IComponent
    {
        var until = DateTime.UtcNow + Wait;
        while (true)
        {
            try
            {
                page.InvokeAsync(action).GetAwaiter().GetResult();
                return;
            }
            catch (Exception) when (DateTime.UtcNow < until)
            {
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Reads a header sub-menu once it holds the expected entry, opening it again (as a user would)
    /// when a rebuild of the navigation, as the permissions arrive, has closed it.
    /// </summary>
    public static List<string> SubMenu<T>(this IRenderedComponent<T> page, string menu, string expected) where T : IComponent
    {
        List<string> entries = [];
        page.WaitForAssertion(() =>
        {
            if (page.FindAll(".navigation__submenu").Count == 0)
            {
                page.FindAll(".navigation__links button").Single(b => b.TextContent == menu).Click();
            }

            entries = page.FindAll(".navigation__submenu a").Select(a => a.TextContent).ToList();
            Assert.Contains(expected, entries);
        }, Wait);
        return entries;
    }
}
