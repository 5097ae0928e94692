/*
 * Gives two directions; Right is zero and so the default value.
 */
namespace Braratec.Core.Models;

public enum DirectionType
{
    Right,
    Left
}
