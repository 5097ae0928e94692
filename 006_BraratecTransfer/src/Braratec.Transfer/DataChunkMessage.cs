using System.Text.Json.Serialization;

namespace Braratec.Transfer;

/// <summary>
/// Represents a message containing a chunk of data.
/// </summary>
/// <remarks>The <see cref="DataChunkMessage"/> class is typically used to transmit large data in smaller,
/// manageable chunks. Each message includes metadata about the chunk, such as its index and the total number of
/// chunks, enabling reassembly of the data on the receiving end.</remarks>
public sealed class DataChunkMessage
{
    /// <summary>
    /// Gets or sets the type of the object, represented as a string.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; set; } = "data_chunk";

    /// <summary>
    /// Gets or sets the data associated with the object.
    /// </summary>
    [JsonPropertyName("data")]
    public string Data { get; set; } = "";

    /// <summary>
    /// Gets or sets the index of the data chunk being processed or represented.
    /// </summary>
    [JsonPropertyName("chunkIndex")]
    public int ChunkIndex { get; set; }

    /// <summary>
    /// Gets or sets the total number of chunks the data is divided into.
    /// </summary>
    [JsonPropertyName("totalChunks")]
    public int TotalChunks { get; set; }
}
