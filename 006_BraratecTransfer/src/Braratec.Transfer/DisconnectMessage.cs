/*
 * Disconnect notice that System.Text.Json serializes as a type of disconnect plus a message.
 */
using System.Text.Json.Serialization;

namespace Braratec.Transfer;
public sealed class DisconnectMessage
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = "disconnect";

    [JsonPropertyName("message")]
    public string Message { get; set; } = "";
}
