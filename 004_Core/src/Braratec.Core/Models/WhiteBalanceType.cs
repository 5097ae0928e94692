/*
 * Gives three white-balance settings; Cold, not Normal, is zero and so the default value.
 */
namespace Braratec.Core.Models;

public enum WhiteBalanceType
{
    Cold,
    Normal,
    Hot
}
