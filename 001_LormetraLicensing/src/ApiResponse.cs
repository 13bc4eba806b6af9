namespace Lormetra.Licensing;

/// <summary>
/// Outcome of one licence-server call, as LicenseApiClient returns it: either the reply DTO
/// (Success, Data) or the error code, message, HTTP status (0 when none was received) and details.
/// </summary>
public sealed class ApiResponse<T> where T : class
{
    public bool Success { get; private init; }
    public T? Data { get; private init; }
    public string? ErrorCode { get; private init; }
    public string? ErrorMessage { get; private init; }
    public int StatusCode { get; private init; }
    public ApiErrorDetails? ErrorDetails { get; private init; }

    public static ApiResponse<T> Ok(T? data) => new ApiResponse<T> { Success = true, Data = data };

    public static ApiResponse<T> Fail(string code, string message, int statusCode, ApiErrorDetails? details) =>
        new ApiResponse<T> { ErrorCode = code, ErrorMessage = message, StatusCode = statusCode, ErrorDetails = details };
}
