using ClaimsManagement.Client.Features.Auth;
using ClaimsManagement.Client.Features.Layout;
using ClaimsManagement.Client.Features.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using ClaimsManagement.Client.Infrastructure;
using MediatR;
using ClaimsManagement.Shared;

namespace ClaimsManagement.Client;

/// <summary>
/// Carries the same Authorize attribute as the other components; it has no members of its own.
/// </summary>
[Authorize]
public partial class _Imports
{
}
