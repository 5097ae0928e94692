/*
 * Adds a string extension method that passes the key to LanguageHelper's lookup.
 */
using Braratec.Transfer.Helper;

namespace Braratec.Transfer.Extensions
{
    public static class StringExtensions
    {
        public static string LanguageValue(this string key)
        {
            return LanguageHelper.LanguageValue(key);
        }
    }
}
