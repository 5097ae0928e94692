using System.Text.RegularExpressions;
using System.Xml.Linq;
using Braratec.Shared;

namespace Braratec.Tests;

/// <summary>
/// The WPF windows load /Braratec.Controls;component/Languages/{LanguageType}.xaml (LangHelper) and
/// /Braratec.Transfer;component/Resources/Languages/{LanguageType}.xaml (LanguageHelper); a key missing there
/// shows an empty label ({DynamicResource}) or the Chinese key (GetText, LanguageValue) in that language.
/// </summary>
public class WpfLanguagesTests
{
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    [Theory]
    [InlineData("002_BraratecDesktop", @"src/Braratec.Controls/Languages", @"GetText\(""([^""]+)""\)", "是否删除")]
    [InlineData("006_BraratecTransfer", @"Resources/Languages", @"""([^""]+)""\.LanguageValue\(\)|LanguageValue\(""([^""]+)""\)", "断开连接，您传输的照片仍保存在本地？")]
    public void EveryLanguageHoldsEveryKeyTheWindowsLookUp(string part, string languages, string lookup, string knownKey)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Braratec.sln"))) root = Path.GetDirectoryName(root);
        var source = Path.Combine(root, part);

        // Language keys are the Chinese texts; other resource keys (brushes, styles) are left out.
        var files = Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories)
            .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}") && !f.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}")).ToList();
        var used = files.Where(f => f.EndsWith(".cs"))
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), lookup))
            .Concat(files.Where(f => f.EndsWith(".xaml"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"DynamicResource ([^}\s]+)")))
            .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
            .Where(key => key.Any(c => c > 0x2E80)).ToHashSet();
        Assert.Contains(knownKey, used);
        Assert.Contains("取消", used);

        foreach (var lang in Enum.GetValues<LanguageType>())
        {
            var file = Path.Combine(source, languages, lang + ".xaml");
            var texts = XDocument.Load(file).Root.Elements().ToDictionary(e => (string)e.Attribute(X + "Key"), e => e.Value);
            Assert.All(used, key => Assert.False(string.IsNullOrWhiteSpace(texts.GetValueOrDefault(key)), $"{lang}: {key}"));
        }
    }
}
