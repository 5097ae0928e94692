using System.Text.Json.Serialization;

namespace Braratec.Transfer;

/// <summary>
/// 发送方请求发送一个文件（transfer_request）
/// </summary>
public sealed class TransferRequestMessage
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = "transfer_request";

    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("fileName")]
    public string FileName { get; set; } = "";

    [JsonPropertyName("fileSize")]
    public long FileSize { get; set; }

    [JsonPropertyName("fileType")]
    public string FileType { get; set; } = "";

    [JsonPropertyName("md5")]
    public string Md5 { get; set; } = "";

    /// <summary>
    /// binary / base64 / chunked
    /// </summary>
    [JsonPropertyName("mode")]
    public string Mode { get; set; } = TransferMode.Binary;

    [JsonPropertyName("totalChunks")]
    public int TotalChunks { get; set; }

    /// <summary>
    /// 扩展名（不带点），文件名没有扩展名时使用
    /// </summary>
    [JsonPropertyName("extensions")]
    public string Extensions { get; set; } = "";

    /// <summary>
    /// 本地文件路径，只在本端使用，不发送
    /// </summary>
    [JsonIgnore]
    public string LocalPath { get; set; } = "";
}
