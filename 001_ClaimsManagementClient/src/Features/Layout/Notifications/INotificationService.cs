/*
 * Declares a notification service whose only member, Start, is asynchronous and returns no result.
 */
using MediatR;
using ClaimsManagement.Client.Features.Shared;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using ClaimsManagement.Shared.Features.Layout;

namespace ClaimsManagement.Client.Features.Layout.Notifications
{
    public interface INotificationService
    {
        Task Start();
    }
}
