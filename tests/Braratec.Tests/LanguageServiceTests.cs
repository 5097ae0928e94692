using Braratec.Services;
using Braratec.Shared;

namespace Braratec.Tests;

public class LanguageServiceTests
{
    [Fact]
    public void WithNoLanguageFileKeysStayTextAndLanguageChangedIsStillRaised()
    {
        var service = new LanguageService();
        var raised = 0;
        service.LanguageChanged += (_, _) => raised++;

        service.SetLanguage(LanguageType.ko);

        Assert.Equal(1, raised);
        Assert.Equal(LanguageType.ko, service.GetLanguage());
        Assert.Equal("拍照", service.GetText("拍照"));
        Assert.Equal(14, service.GetAllLanguage().Count);
    }
}
