namespace Braratec.Core.Models;

/// <summary>
/// Gives three modes, Select, Write and Erase; Select is zero and so the default value.
/// </summary>
public enum WriteType
{
    Select,
    Write,
    Erase
}
