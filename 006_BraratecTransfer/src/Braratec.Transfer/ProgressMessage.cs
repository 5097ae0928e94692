using System.Text.Json.Serialization;

namespace Braratec.Transfer
{
    /// <summary>
    /// 操作对象：Pc
    /// 
    /// 进度消息类
    /// 用于序列化和反序列化进度信息
    /// </summary>
    public sealed class ProgressMessage
    {
        /// <summary>
        /// 进度类型标识
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; } = "progress";
        /// <summary>
        /// 文件ID
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;
        /// <summary>
        /// 进度百分比 0-100 发生变化后传输
        /// </summary>
        [JsonPropertyName("progress")]
        public int Progress { get; set; }
        /// <summary>
        /// 已接收字节数
        /// </summary>
        [JsonPropertyName("receivedBytes")]
        public long ReceivedBytes { get; set; }
        /// <summary>
        /// 总字节数
        /// </summary>
        [JsonPropertyName("totalBytes")]
        public long TotalBytes { get; set; }

    }
}
