/*
 * Posts a MediatR approval-workflow creation request to the server as JSON and returns the
 * server's Result carrying the new workflow's Guid. A non-success status code and any thrown
 * exception both become Result.Error, so callers check the Result instead of catching.
 */
using System.Net.Http.Json;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Workflow.CreateApprovalWorkflow;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ClaimsManagement.Client.Features.Workflow.CreateApprovalWorkflow;

public class CreateApprovalWorkflowHandler : IRequestHandler<CreateApprovalWorkflowRequest, Result<Guid>>
{
	private readonly HttpClient _httpClient;

	private readonly ILogger<CreateApprovalWorkflowHandler> _logger;

	public CreateApprovalWorkflowHandler(HttpClient httpClient, ILogger<CreateApprovalWorkflowHandler> logger)
	{
		_httpClient = httpClient;
		_logger = logger;
	}

	public async Task<Result<Guid>> Handle(CreateApprovalWorkflowRequest request, CancellationToken cancellationToken)
	{
		try
		{
			HttpResponseMessage httpResponseMessage = await _httpClient.PostAsJsonAsync("api/workflow/create", request, cancellationToken);
			if (httpResponseMessage.IsSuccessStatusCode)
			{
				// The server's own Result body is passed through unchanged, and the null-forgiving
				// operator assumes the body is not JSON null.
				return (await httpResponseMessage.Content.ReadFromJsonAsync<Result<Guid>>(cancellationToken))!;
			}
			return Result<Guid>.Error();
		}
		catch (Exception exc)
		{
			_logger.LogError(exc, "Error dispatching CreateApprovalWorkflowHandler");
			return Result<Guid>.Error();
		}
	}
}
