/*
 * Error reply that System.Text.Json serializes with a type of error, a numeric code, an id and a
 * message text.
 */
using System.Text.Json.Serialization;

namespace Braratec.Transfer;
public sealed class ErrorMessage
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = "error";

    [JsonPropertyName("code")]
    public int Code { get; set; }

    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; set; } = "";
}
