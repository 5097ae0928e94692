// Stand-in for the SharpConfig INI library (not served by any registry reachable here).
// Only the members that Braratec's two ConfigManagers call: INI sections "[Name]" holding
// "Name=value" lines, read back into int/bool/double/string/enum properties, nullable ones included.
using System.ComponentModel;
using System.Globalization;

namespace SharpConfig
{
    public class Configuration
    {
        private readonly List<Section> _sections = new();

        public Section this[string name]
        {
            get
            {
                var section = _sections.Find(s => s.Name == name);
                if (section == null)
                {
                    section = new Section(name);
                    _sections.Add(section);
                }
                return section;
            }
        }

        public bool Contains(string sectionName) => _sections.Exists(s => s.Name == sectionName);

        public void Add(Section section) => _sections.Add(section);

        public static Configuration LoadFromFile(string path)
        {
            var config = new Configuration();
            Section current = null;
            var lineNumber = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                lineNumber++;
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#' || line[0] == ';')
                    continue;

                if (line[0] == '[')
                {
                    if (line[^1] != ']')
                        throw new FormatException($"{path}({lineNumber}): unclosed section name");
                    current = config[line[1..^1].Trim()];
                    continue;
                }

                var equals = line.IndexOf('=');
                if (equals <= 0 || current == null)
                    throw new FormatException($"{path}({lineNumber}): expected a setting \"Name=value\" inside a section");
                current[line[..equals].Trim()].RawValue = line[(equals + 1)..].Trim();
            }
            return config;
        }

        public void SaveToFile(string path)
        {
            using var writer = new StreamWriter(path, false);
            foreach (var section in _sections)
            {
                writer.WriteLine($"[{section.Name}]");
                foreach (var setting in section.Settings)
                    writer.WriteLine($"{setting.Name}={setting.RawValue}");
                writer.WriteLine();
            }
        }
    }

    public class Section
    {
        internal readonly List<Setting> Settings = new();

        public Section(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Setting this[string name]
        {
            get
            {
                var setting = Settings.Find(s => s.Name == name);
                if (setting == null)
                {
                    setting = new Setting(name);
                    Settings.Add(setting);
                }
                return setting;
            }
        }

        public bool Contains(string settingName) => Settings.Exists(s => s.Name == settingName);
    }

    public class Setting
    {
        public Setting(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal string RawValue { get; set; } = string.Empty;

        public bool IsEmpty => string.IsNullOrEmpty(RawValue);

        public void SetValue(object value)
        {
            RawValue = value switch
            {
                null => string.Empty,
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString()
            };
        }

        public object GetValue(Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (IsEmpty && target != type)
                return null;
            if (target == typeof(string))
                return RawValue;
            if (target.IsEnum)
                return Enum.Parse(target, RawValue, true);
            if (typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(RawValue, target, CultureInfo.InvariantCulture);
            return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(RawValue);
        }
    }
}
