/*
 * Defines the JSON body and the MediatR request for dismissing notifications. The model carries
 * the keys to dismiss and an all flag under camelCase names, and the request's handler answers
 * with a Result.
 */
using MediatR;
using System.Text.Json.Serialization;

namespace ClaimsManagement.Shared.Infrastructure.Notifications;

public class DismissNotificationsModel
{
	public DismissNotificationsModel(Guid[] notificationKeys, bool dismissAll)
	{
		NotificationKeys = notificationKeys;
		DismissAll = dismissAll;
	}

	[JsonPropertyName("notificationKeys")]
	public Guid[] NotificationKeys { get; set; }

	[JsonPropertyName("dismissAll")]
	public bool DismissAll { get; set; }
}

public record DismissNotificationsRequest(DismissNotificationsModel DismissNotificationsModel) : IRequest<Result>
{
	/// <summary>
	/// The relative route at which this request is exposed.
	/// </summary>
	public const string RouteTemplate = "api/notifications/dismiss";
}
