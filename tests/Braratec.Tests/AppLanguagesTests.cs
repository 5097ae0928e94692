using System.Text.RegularExpressions;
using Braratec.Core.Helpers;
using Braratec.Shared;

namespace Braratec.Tests;

/// <summary>
/// LanguageService loads Languages/{LanguageType}.xml beside the program; a key missing there shows the Chinese key.
/// </summary>
public class AppLanguagesTests
{
    [Fact]
    public void EveryLanguageFileParsesAndHoldsTheKeysOfTheChineseOneWhichHoldsEveryKeyTheAppLooksUp()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Braratec.sln"))) root = Path.GetDirectoryName(root);

        var used = new[] { "005_Braratec", "004_Core" }
            .SelectMany(part => Directory.EnumerateFiles(Path.Combine(root, part), "*.cs", SearchOption.AllDirectories))
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"GetText\(""([^""]+)""\)|Language\(""([^""]+)""\)|""([^""]+)""\.Language\(\)"))
            .Select(m => m.Groups.Values.Skip(1).First(g => g.Success).Value)
            .ToHashSet();
        Assert.Contains("下载完成，是否马上安装？", used);
        Assert.Contains("星期日", used);

        var chinese = XmlLanguageHelper.Load(Path.Combine(root, "005_Braratec", "Languages", "zh.xml"));
        Assert.Empty(used.Except(chinese.Keys));
        foreach (var lang in Enum.GetValues<LanguageType>())
        {
            var texts = XmlLanguageHelper.Load(Path.Combine(root, "005_Braratec", "Languages", $"{lang}.xml"));
            Assert.True(texts != null, $"{lang}.xml");
            Assert.Equal(chinese.Keys.Order(), texts.Keys.Order());
        }
    }
}
