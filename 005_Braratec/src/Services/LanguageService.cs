/*
 * Holds the current UI language and its translated strings. The constructor restores the stored
 * language and loads it through SetLanguage. SetLanguage saves the choice, reads
 * Languages/<name>.xml under the app folder into a key-to-text dictionary and raises
 * LanguageChanged. GetText then looks strings up in that dictionary.
 */
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Shared;
using Braratec.Shared.Interfaces;

namespace Braratec.Services
{
    public class LanguageService : ILanguageService
    {
        private LanguageType _currentLanguage;
        Dictionary<string, string> languages = new();
        public LanguageService()
        {
            try
            {
                // The stored value is an int cast straight to the enum. Any exception here or
                // during loading is logged and construction continues, possibly with an empty
                // dictionary, so GetText then returns keys.
                _currentLanguage = (LanguageType)AutoStart.GetLanguage();
                SetLanguage(_currentLanguage);
            }
            catch (System.Exception ex)
            {
                LogExtension.LogError(ex);
            }
        }
        public event EventHandler? LanguageChanged;

        public Dictionary<LanguageType, string> GetAllLanguage()
        {
            return new Dictionary<LanguageType, string>
            {
                {LanguageType.zh,"简体中文" },
                {LanguageType.en,"English" },
                {LanguageType.ru,"Русский" },
                {LanguageType.es,"Español"},
                {LanguageType.hi,"हिन्दी"},
                {LanguageType.ar,"العربية"},
                {LanguageType.bn,"বাংলা"},
                {LanguageType.fr,"Français"},
                {LanguageType.id,"Bahasa Indonesia"},
                {LanguageType.ja,"日本語"},
                {LanguageType.ko,"한국어"},
                {LanguageType.th,"ไทย"},
                {LanguageType.vi,"Tiếng Việt"},
                {LanguageType.ms,"Bahasa Melayu"}
            };
        }

        public LanguageType GetLanguage()
        {
            return _currentLanguage;
        }

        public void SetLanguage(LanguageType languageType)
        {
            _currentLanguage = languageType;
            AutoStart.SetLanguage((int)languageType);
            // The enum name forms the file name, so LanguageType.en loads Languages/en.xml from
            // the application base directory.
            var dic = XmlLanguageHelper.Load(Path.Combine(AppContext.BaseDirectory, "Languages", $"{_currentLanguage}.xml"));
            // If the file yields null, the previous dictionary stays in use, yet the event below
            // still fires.
            if (dic != null)
            {
                languages = dic.ToDictionary();
            }
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }

        public string GetText(string key)
        {
            if (languages.TryGetValue(key, out var value))
            {
                return value;
            }
            // A missing key falls back to the key itself, so untranslated text shows its key
            // rather than failing.
            return key;
        }
    }
}
