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
                {LanguageType.ZH,"简体中文" },
                {LanguageType.US,"English" },
                {LanguageType.RU,"Русский" },
                {LanguageType.ES,"Español"},
                {LanguageType.HI,"हिन्दी"},
                {LanguageType.AR,"العربية"},
                {LanguageType.BN,"বাংলা"},
                {LanguageType.FR,"Français"},
                {LanguageType.ID,"Bahasa Indonesia"},
                {LanguageType.JP,"日本語"},
                {LanguageType.KR,"한국어"},
                {LanguageType.TH,"ไทย"},
                {LanguageType.VI,"Tiếng Việt"},
                {LanguageType.MS,"Bahasa Melayu"}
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
            var dic = XmlLanguageHelper.Load(Path.Combine(Environment.CurrentDirectory, $"Languages\\{_currentLanguage}.xml"));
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
            return key;
        }
    }
}
