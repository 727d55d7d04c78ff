/*
 * Wraps Blazored's IToastService so callers raise a toast just by picking a status. Every toast
 * renders the design Toast component with Status and Message parameters. Each one closes after a
 * timeout of 5, with no progress bar.
 */
using Blazored.Toast;
using Blazored.Toast.Services;
using Enable.Design.Toast;
using static Enable.Design.Toast.Toast;

namespace ClaimsManagement.Client.Infrastructure.Toast;

public class EnableToastService
{
    private readonly IToastService _toastService;

    public EnableToastService(IToastService toastService)
    {
        _toastService = toastService;
    }

    public void RaiseError(string message) => RaiseToast(message, ToastStatus.Error);

    public void RaiseInformation(string message) => RaiseToast(message, ToastStatus.Information);

    public void RaiseSuccess(string message) => RaiseToast(message, ToastStatus.Success);

    public void RaiseWarning(string message) => RaiseToast(message, ToastStatus.Warning);

    private void RaiseToast(string message, ToastStatus status)
    {
        // These parameter names are matched to the Toast component's parameters by name, so they
        // must match exactly.
        var parameters = new ToastParameters()
            .Add("Status", status)
            .Add("Message", message);

        _toastService.ShowToast<Enable.Design.Toast.Toast>(parameters: parameters, options =>
        {
            options.Timeout = 5;
            options.ShowProgressBar = false;
        });
    }
}
