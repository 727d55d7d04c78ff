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
    /// Waits for the element, then finds it and acts on it in one renderer turn, so a re-render in
    /// between cannot replace its handlers.
    /// </summary>
    public static void On<T>(this IRenderedComponent<T> page, string css, Action<IElement> act) where T : IComponent
    {
        page.WaitForElement(css, Wait);
        page.InvokeAsync(() => act(page.Find(css))).GetAwaiter().GetResult();
    }
}
