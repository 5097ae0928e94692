using Braratec.Services;
using Braratec.Shared;

namespace Braratec.Tests;

public class LanguageServiceTests
{
    [Fact]
    public void SetLanguageSwitchesTheTextsFromTheProgramsLanguagesFolderAndRaisesLanguageChanged()
    {
        var service = new LanguageService();
        var raised = 0;
        service.LanguageChanged += (_, _) => raised++;

        service.SetLanguage(LanguageType.ko);
        Assert.Equal((1, LanguageType.ko, "사진"), (raised, service.GetLanguage(), service.GetText("拍照")));

        service.SetLanguage(LanguageType.en);
        Assert.Equal((2, "Photo", " min"), (raised, service.GetText("拍照"), service.GetText("分钟")));
        Assert.Equal("没有的键", service.GetText("没有的键"));
        Assert.Equal(14, service.GetAllLanguage().Count);
    }
}
