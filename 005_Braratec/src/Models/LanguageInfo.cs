/*
 * Pairs a display name with a LanguageType and shows that name as its text.
 */
using Braratec.Shared;

namespace Braratec.Models
{
    public class LanguageInfo
    {
        public string LanguageName { get; set; }
        public LanguageType LanguageType { get; set; }

        public override string ToString()
        {
            return LanguageName;
        }
    }
}
