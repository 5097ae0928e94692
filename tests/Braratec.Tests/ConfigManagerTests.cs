using Braratec.Shared.Helpers;
using Braratec.Shared.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Braratec.Tests;

public class ConfigManagerTests
{
    private static string IniPath => Path.Combine(TestEnvironment.Home, ".config", "Evdevex", "Braratec", "Cache", "appini.ini");

    [Fact]
    public void AppIniSavedIsLoadedBackWithSectionsAndDefaults()
    {
        var saved = new AppIni { PhotoFrameImageName = 3, AutoPlay = false, PlayInterval = 5, HaveVoice = false, PlayTime = null };
        saved.Save();

        var text = File.ReadAllText(IniPath);
        Assert.Matches(@"\[PhotoFrame\]\s+PhotoFrameImageName=3\s+AutoPlay=False", text);
        Assert.Contains("[General]", text);
        Assert.DoesNotContain("PlayTime", text);

        var loaded = new AppIni();
        loaded.Load();
        Assert.Equal(3, loaded.PhotoFrameImageName);
        Assert.False(loaded.AutoPlay);
        Assert.Equal(5, loaded.PlayInterval);
        Assert.False(loaded.HaveVoice);
        Assert.Equal(0, loaded.PlayTime);
    }

    [Fact]
    public void CorruptIniIsDeletedAndLoadReturnsNoSettings()
    {
        var path = Path.Combine(TestEnvironment.Home, "corrupt.ini");
        File.WriteAllText(path, "[General]\nthis line is no setting\n");

        Assert.Null(new ConfigManager<AppIni>(path).Load());
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void AutoSaveConfigManagerWritesWhenAPropertyChanges()
    {
        var path = Path.Combine(TestEnvironment.Home, "autosave.ini");
        var manager = new AutoSaveConfigManager<ObservableSettings>(path);
        Assert.False(File.Exists(path));

        manager.Instance.Volume = 42;

        Assert.Equal(42, new ConfigManager<ObservableSettings>(path).Load().Volume);
    }

    public class ObservableSettings : ObservableObject
    {
        private int? _volume;

        public int? Volume { get => _volume; set => SetProperty(ref _volume, value); }
    }
}
