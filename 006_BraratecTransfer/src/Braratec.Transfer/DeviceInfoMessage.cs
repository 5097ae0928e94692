using System.Text.Json.Serialization;

namespace Braratec.Transfer;

/// <summary>
/// Represents information about a device, including its name and supported capabilities.
/// </summary>
/// <remarks>This class is typically used to serialize and deserialize device information when communicating with
/// external systems or APIs that require device details in a specific format. The properties are mapped to JSON fields
/// using the specified naming conventions.</remarks>
public sealed class DeviceInfoMessage
{
    /// <summary>
    /// Gets or sets the type name used to represent the object in serialized formats.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; set; } = "device_info";

    /// <summary>
    /// Gets or sets the name associated with the object.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    /// <summary>
    /// Gets or sets the capabilities supported by the API or service.
    /// </summary>
    [JsonPropertyName("capabilities")]
    public string[] Capabilities { get; set; } = [];
}
