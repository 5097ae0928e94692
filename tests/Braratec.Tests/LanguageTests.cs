using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.ViewModels;

namespace Braratec.Tests;

public class LanguageTests
{
    [Fact]
    public void XmlLanguageHelperLoadsKeyValuePairsAndNothingForAMissingFile()
    {
        var path = Path.Combine(TestEnvironment.Home, "ru.xml");
        File.WriteAllText(path, "<language><item><key>拍照</key><value>Фото</value></item><item><key>分钟</key><value> мин</value></item></language>");

        Assert.Equal(new Dictionary<string, string> { ["拍照"] = "Фото", ["分钟"] = " мин" }, XmlLanguageHelper.Load(path));
        Assert.Null(XmlLanguageHelper.Load(Path.Combine(TestEnvironment.Home, "missing.xml")));
    }

    [Fact]
    public void LanguageGivesTheCurrentLanguagesTextOrTheKey()
    {
        Assert.Equal("Photo", "拍照".Language());
        Assert.Equal("录像", LanguageExtension.Language("录像"));
    }

    [Fact]
    public void LanguageViewModelNamesTheAddComparisonContentLabelInTheCurrentLanguage()
    {
        var texts = new LanguageViewModel();

        Assert.Equal(("Photo", "Add content to compare"), (texts.拍照, texts.添加对比内容));
    }

    [Fact]
    public void PhotoFrameListsAreNamedInTheCurrentLanguage()
    {
        Assert.Equal(["Shuffle", "顺序播放"], PhotoFrameHelper.PlayOrders.Select(s => s.Name));
        Assert.Equal(("5 min", 300), (PhotoFrameHelper.PlayTimes[0].Name, PhotoFrameHelper.PlayTimes[0].Value));
        Assert.Equal(("Never", 0), (PhotoFrameHelper.PlayTimes[^1].Name, PhotoFrameHelper.PlayTimes[^1].Value));
    }
}
