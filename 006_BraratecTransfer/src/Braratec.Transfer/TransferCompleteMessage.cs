using System.Text.Json.Serialization;

namespace Braratec.Transfer;

/// <summary>
/// 接收方收完文件并校验 MD5 后的结果（transfer_complete）
/// </summary>
public sealed class TransferCompleteMessage
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = "transfer_complete";

    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("md5")]
    public string Md5 { get; set; } = "";

    [JsonPropertyName("message")]
    public string Message { get; set; } = "";
}
