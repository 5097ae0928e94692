using System.Text.Json.Serialization;

namespace Braratec.Transfer;

/// <summary>
/// 接收方对 transfer_request 的答复（transfer_response）
/// </summary>
public sealed class TransferResponseMessage
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = "transfer_response";

    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("accepted")]
    public bool Accepted { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; } = "";

    [JsonPropertyName("error")]
    public string Error { get; set; }
}
