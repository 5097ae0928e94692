/*
 * Maps the public properties of a settings class to and from a SharpConfig file. Each property is
 * stored in the section named by its ConfigSectionAttribute, or in "General" when it has none.
 * Load fills a fresh instance from the file, and Save rewrites the file from an instance's
 * non-null properties. AutoSaveConfigManager keeps one loaded instance and calls Save whenever
 * that instance raises PropertyChanged. Reload swaps in a newly loaded instance.
 */
using SharpConfig;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Braratec.Core.Extensions;

namespace Braratec.Core.Helpers;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ConfigSectionAttribute(string section) : Attribute
{
    public string Section { get; } = section;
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
            // A missing file yields default, which is null for class types, so callers must supply
            // their own fallback.
            if (!File.Exists(_configPath)) return default!;

            var config = Configuration.LoadFromFile(_configPath);
            var instance = new T();

            foreach (var prop in typeof(T).GetProperties())
            {
                var sectionName = prop.GetCustomAttribute<ConfigSectionAttribute>()?.Section ?? "General";
                var section = config.Contains(sectionName) ? config[sectionName] : null;
                if (section == null) continue;

                var setting = section.Contains(prop.Name) ? section[prop.Name] : null;
                // Absent or empty entries leave the value set by T's constructor in place.
                if (setting == null || setting.IsEmpty) continue;

                // A value that cannot be converted to the property type is skipped alone, so one
                // bad entry does not discard the rest of the file.
                try
                {
                    var value = setting.GetValue(prop.PropertyType);
                    prop.SetValue(instance, value);
                }
                catch
                {
                    // ignored
                }
            }

            return instance;
        }
        catch (Exception e)
        {
            // Any other failure, such as an unparsable file, deletes the file so the next Load
            // starts from defaults.
            e.LogError();
            if (File.Exists(_configPath))
                File.Delete(_configPath);
            return default!;
        }
    }

    public void Save(T obj)
    {
        var config = new Configuration();

        foreach (var prop in typeof(T).GetProperties())
        {
            var value = prop.GetValue(obj);
            // Null properties are not written, so after a round trip they come back as constructor
            // defaults.
            if (value == null) continue;            // 跳过 null
            var sectionName = prop.GetCustomAttribute<ConfigSectionAttribute>()?.Section ?? "General";
            if (!config.Contains(sectionName))
                config.Add(new Section(sectionName));
            config[sectionName][prop.Name].SetValue(value);
        }

        // The Configuration is built fresh on every call, so the file is fully rewritten and
        // entries for properties T no longer has are dropped.
        config.SaveToFile(_configPath);
    }
}

/// <summary>
/// 自动保存配置管理器：属性更改即保存（需目标对象实现 INotifyPropertyChanged）
/// </summary>
public class AutoSaveConfigManager<T> where T : class, INotifyPropertyChanged, new()
{
    private readonly ConfigManager<T> _manager;
    private readonly string _configPath;
    private T _instance;
    private bool _suppress;

    public AutoSaveConfigManager(string configPath)
    {
        _configPath = configPath;
        _manager = new ConfigManager<T>(configPath);
        // Load returns null when the file is missing or failed to load, so a default instance is
        // created instead.
        _instance = _manager.Load() ?? new T();
        _instance.PropertyChanged += InstanceOnPropertyChanged;
    }

    public T Instance => _instance;

    private void InstanceOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Set only while Reload swaps instances.
        if (_suppress) return;
        try
        {
            _manager.Save(_instance);
        }
        catch (Exception ex)
        {
            ex.LogError();
        }
    }

    public void Reload()
    {
        _suppress = true;
        try
        {
            // The old object is detached first so that later edits to it no longer trigger saves.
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
