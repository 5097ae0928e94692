/*
 * Maps a class's public properties to an INI-style file through SharpConfig. The key is the
 * property name, and the section comes from ConfigSectionAttribute or defaults to General.
 * ConfigManager fills a new instance on Load and writes the non-null values on Save.
 * AutoSaveConfigManager loads once at construction, then saves the whole object on every
 * PropertyChanged. Reload swaps in a newly loaded instance and moves the subscription to it.
 */
using System.ComponentModel;
using System.Reflection;
using SharpConfig;

namespace Braratec.Shared.Helpers
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ConfigSectionAttribute : Attribute
    {
        public string Section { get; }
        public ConfigSectionAttribute(string section)
        {
            Section = section;
        }
    }

    public class ConfigManager<T> where T : new()
    {
        private readonly string _configPath;

        public ConfigManager(string configPath)
        {
            _configPath = configPath;
        }

        public T Load()
        {
            try
            {
                // A missing file returns default, which is null for class types, not a fresh
                // instance; callers use ?? new T().
                if (!File.Exists(_configPath))
                    return default;

                var config = Configuration.LoadFromFile(_configPath);
                var obj = new T();

                foreach (var prop in typeof(T).GetProperties())
                {
                    string sectionName = prop.GetCustomAttribute<ConfigSectionAttribute>()?.Section ?? "General";
                    var section = config.Contains(sectionName) ? config[sectionName] : null;
                    var setting = section?.Contains(prop.Name) == true ? section[prop.Name] : null;

                    // Absent or empty keys leave the property at whatever new T() set.
                    if (setting != null && !setting.IsEmpty)
                    {
                        // A value that cannot be converted is skipped, so one bad key does not
                        // discard the rest.
                        try
                        {
                            var val = setting.GetValue(prop.PropertyType);
                            prop.SetValue(obj, val);      // null 포함 허용
                        }
                        catch { }
                    }
                }

                return obj;
            }
            catch (Exception)
            {
                // Any other failure, such as a file that will not parse, deletes the file so the
                // next Load starts from defaults.
                if (File.Exists(_configPath))
                    File.Delete(_configPath);
                return default;
            }
        }

        public void Save(T obj)
        {
            // The configuration is rebuilt from scratch each time, so the file ends up holding
            // only the current non-null properties.
            var config = new Configuration();

            foreach (var prop in typeof(T).GetProperties())
            {
                var value = prop.GetValue(obj);
                if (value == null) continue; // null은 저장하지 않음

                string sectionName = prop.GetCustomAttribute<ConfigSectionAttribute>()?.Section ?? "General";
                // The section is added the first time a property needs it.
                if (!config.Contains(sectionName))
                    config.Add(new Section(sectionName));

                config[sectionName][prop.Name].SetValue(value);
            }

            config.SaveToFile(_configPath);
        }
    }

    /// <summary>
    /// AppIni 같은 설정 객체를 관리하며,
    /// 생성자에서 자동으로 Load()로 초기화하고,
    /// Instance의 값이 바뀌면 즉시 파일에 Save() 합니다.
    /// </summary>
    public class AutoSaveConfigManager<T>
        where T : class, INotifyPropertyChanged, new()
    {
        private readonly ConfigManager<T> _manager;
        private readonly string _configPath;
        private T _instance;
        /// <summary>
        /// True only while Reload runs, so notifications raised during the swap do not trigger a
        /// save.
        /// </summary>
        private bool _suppress = false;

        /// <summary>
        /// 생성과 동시에 Load() 호출, 변경 시 자동 Save() 구독
        /// </summary>
        public AutoSaveConfigManager(string configPath)
        {
            _configPath = configPath;
            _manager = new ConfigManager<T>(configPath);

            // 1) 프로그램 시작 시 자동 로드
            _instance = _manager.Load() ?? new T();

            // 2) 프로퍼티 변경 알림 구독
            _instance.PropertyChanged += InstanceOnPropertyChanged;
        }

        /// <summary>
        /// 메모리에 유지되는 설정 객체
        /// </summary>
        public T Instance => _instance;

        private void InstanceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_suppress) return;
            // Save errors are swallowed; the in-memory values stay changed even if the file was
            // not written.
            try
            {
                // 변경되면 자동으로 Save 수행
                _manager.Save(_instance);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 외부에서 수동으로 설정을 다시 로드할 때 사용(옵션)
        /// </summary>
        public void Reload()
        {
            _suppress = true;
            try
            {
                // Detaches the old object so later changes to it no longer save, including changes
                // made through references taken from Instance before the reload.
                _instance.PropertyChanged -= InstanceOnPropertyChanged;
                _instance = _manager.Load() ?? new T();
                _instance.PropertyChanged += InstanceOnPropertyChanged;
            }
            finally
            {
                _suppress = false;
            }
        }
    }
}
