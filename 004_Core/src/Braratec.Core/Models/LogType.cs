/*
 * Gives four log levels; Info is zero and so the default value.
 */
namespace Braratec.Core.Models;

public enum LogType
{
    Info,
    Debug,
    Warning,
    Error
}
