// Stands in for the backend's answer shapes: the Result<T> envelope, status-only answers and bare values.
using ClaimsManagement.Shared;

namespace ClaimsManagement.Server.Endpoints.Shared;

/// <summary>
/// How api endpoints answer (camelCase JSON, enums as numbers):
/// Ok(payload) = 200 {"isSuccess":true,"isError":false,"payload":…};
/// Fail&lt;T&gt;(status) = that status with {"isSuccess":false,…,"payload":default} (use a non-2xx
/// status: several client handlers ignore the body flag); Done() = empty 200 for status-only
/// endpoints; Status(code) = empty answer with the code the client checks (400/403/409);
/// Bare(value) = the value without envelope.
/// </summary>
public static class ApiResults
{
    public static IResult Ok<T>(T payload)
        => Results.Json(Result<T>.Success(payload));

    public static IResult Fail<T>(int statusCode)
        => Results.Json(Result<T>.Error(), statusCode: statusCode);

    public static IResult Done()
        => Results.Ok();

    public static IResult Status(int statusCode)
        => Results.StatusCode(statusCode);

    public static IResult Bare<T>(T value)
        => Results.Json(value);
}
