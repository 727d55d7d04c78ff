/*
 * Keeps the fixed Teams channel name used for sync exception logging.
 */
namespace ClaimsManagement.Shared.Infrastructure.Logging;

public class LoggingVariables
{
	public static readonly string SyncExceptionLoggingTeamsChannelName = "Claims Alerts - Syncs";
}
