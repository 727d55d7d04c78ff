/*
 * A DelegatingHandler that stamps every outgoing request with an x-user-language header. The value
 * is the user's language preference, read through a JS interop call, so each request waits on one
 * JS round trip first.
 */
using Microsoft.JSInterop;
using ClaimsManagement.Client.Extensions;

namespace ClaimsManagement.Client.HttpHandlers;

public class UserLanguageHandler : DelegatingHandler
{
    private readonly IJSRuntime _jsRuntime;

    public UserLanguageHandler(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var language = await _jsRuntime.GetUserLanguagePreference(cancellationToken);
        
        request.Headers.Add("x-user-language", language);
        
        return await base.SendAsync(request, cancellationToken);
    }
}
