// Stand-in for the app's backend: what every endpoint shares. Answers go in the envelope the app
// reads, { "code": 0, "message": "...", "data": ... }, with the app's result codes. A call that
// needs a user sends "Authorization: Bearer <token>"; a missing, unknown or ended token is refused
// with 401 and code 3 (invalid token), an expired one with 401 and code 2 (token expired). Request
// fields may come as a form or as a JSON object.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ParkingServer;

public enum ResultCode
{
    Success = 0,
    NoRecordFound = 1,
    TokenExpired = 2,
    InvalidToken = 3,
    InvalidRequest = 4,
    RecordExist = 5,
    RegisteredPhoneNumberAndEmailExist = 29,
    RegisteredPhoneNumberExist = 30,
    RegisteredEmailExist = 31
}

public static class Api
{
    /// <summary>
    /// Names go out exactly as the handlers spell them.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
    {
        PropertyNamingPolicy = null,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public static IResult Ok(object data = null) =>
        Envelope(ResultCode.Success, "Success", data);

    public static IResult Fail(ResultCode code, string message, int status = StatusCodes.Status200OK) =>
        Envelope(code, message, null, status);

    static IResult Envelope(ResultCode code, string message, object data, int status = StatusCodes.Status200OK) =>
        Results.Json(new { code = (int)code, message, data }, Json, statusCode: status);

    /// <summary>
    /// The server's clock as the app parses it: UTC without a zone.
    /// </summary>
    public static string ServerTime(DateTime utc) =>
        utc.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    public static long UnixTime(DateTime utc) =>
        new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();

    /// <summary>
    /// The request's top-level fields as text (numbers and bools in their JSON spelling).
    /// </summary>
    public static async Task<Dictionary<string, string>> ReadFields(HttpRequest request)
    {
        var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (request.HasFormContentType)
        {
            foreach (var field in await request.ReadFormAsync())
                fields[field.Key] = field.Value.ToString();
            return fields;
        }

        using var reader = new StreamReader(request.Body);
        string text = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text))
            return fields;

        try
        {
            using var document = JsonDocument.Parse(text);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return fields;
            foreach (var property in document.RootElement.EnumerateObject())
            {
                fields[property.Name] = property.Value.ValueKind switch
                {
                    JsonValueKind.String => property.Value.GetString(),
                    JsonValueKind.Null => null,
                    _ => property.Value.GetRawText()
                };
            }
        }
        catch (JsonException)
        {
            // Not JSON: no fields.
        }
        return fields;
    }

    public static string Field(this Dictionary<string, string> fields, string name) =>
        fields.TryGetValue(name, out var value) ? value?.Trim() : null;

    /// <summary>
    /// The caller's session, or the refusal to send back. allowExpired lets a session that ran out
    /// through (refresh and logout take those). Call with the state's Gate held.
    /// </summary>
    public static Session Authorize(HttpRequest request, State state, out IResult refusal, bool allowExpired = false)
    {
        refusal = null;
        string header = request.Headers.Authorization.ToString();
        string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;

        if (string.IsNullOrEmpty(token) || !state.Sessions.TryGetValue(token, out var session) || session.Ended)
        {
            refusal = Fail(ResultCode.InvalidToken, "Invalid token", StatusCodes.Status401Unauthorized);
            return null;
        }
        if (!allowExpired && session.ExpiresUtc <= DateTime.UtcNow)
        {
            refusal = Fail(ResultCode.TokenExpired, "Token expired", StatusCodes.Status401Unauthorized);
            return null;
        }
        return session;
    }
}
