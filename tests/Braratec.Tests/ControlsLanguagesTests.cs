using System.Text.RegularExpressions;
using System.Xml.Linq;
using Braratec.Shared;

namespace Braratec.Tests;

/// <summary>
/// LangHelper loads /Braratec.Controls;component/Languages/{LanguageType}.xaml; a key missing there shows
/// an empty label ({DynamicResource}) or the Chinese key (GetText) in that language.
/// </summary>
public class ControlsLanguagesTests
{
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    [Fact]
    public void EveryLanguageHoldsEveryKeyTheControlsLookUp()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Braratec.sln"))) root = Path.GetDirectoryName(root);
        var controls = Path.Combine(root, "002_BraratecDesktop", "src");

        var used = Directory.EnumerateFiles(controls, "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"GetText\(""([^""]+)""\)"))
            .Concat(Directory.EnumerateFiles(controls, "*.xaml", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"DynamicResource ([^}\s]+)")))
            .Select(m => m.Groups[1].Value).ToHashSet();
        Assert.Contains("是否删除", used);
        Assert.Contains("确定", used);

        foreach (var lang in Enum.GetValues<LanguageType>())
        {
            var file = Path.Combine(controls, "Braratec-Desktop", "Braratec.Controls", "Languages", lang + ".xaml");
            var texts = XDocument.Load(file).Root.Elements().ToDictionary(e => (string)e.Attribute(X + "Key"), e => e.Value);
            Assert.All(used, key => Assert.False(string.IsNullOrWhiteSpace(texts.GetValueOrDefault(key)), $"{lang}: {key}"));
        }
    }
}
