// Stand-in for Enable.Design.Layout.Navigation.NavigationLink: a header link, or a menu of links (label to URL) when it has a sub-menu.
namespace Enable.Design.Layout.Navigation;

public class NavigationLink(string text, string? url, bool hasSubMenu)
{
    public string Text { get; } = text;

    public string? Url { get; } = url;

    public bool HasSubMenu { get; } = hasSubMenu;

    public IDictionary<string, string>? MenuItems { get; set; }
}
