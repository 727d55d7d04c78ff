/*
 * Holds the current page and area for breadcrumbs. SetCurrentPage raises OnChange only when either
 * value differs, so repeated calls with the same values notify no one.
 */
namespace ClaimsManagement.Client.State;

public class BreadcrumbsState
{
    public event Action OnChange;

    public string CurrentPage { get; private set; }

    public string Area { get; private set; }

    public void SetCurrentPage(string currentPage, string area)
    {
        if (this.CurrentPage != currentPage || this.Area != area)
        {
            this.CurrentPage = currentPage;
            this.Area = area;
            NotifyStateChanged();
        }
    }

    private void NotifyStateChanged() => OnChange?.Invoke();
}
