using System.Net;
using System.Text;
using Braratec.Core.Models;
using Braratec.ViewModels;

namespace Braratec.Tests;

/// <summary>
/// The update dialog (UpdateControl) shows UpdateViewModel: the new version, then the download of UpdateInfo.Url
/// by DownLoadType (DownLoading, Completed → install, Failed → download again).
/// </summary>
public class UpdateViewModelTests
{
    [Fact]
    public async Task TheDialogShowsTheNewVersionAndDownloadsItsInstallerIntoTheUpdateFolder()
    {
        var installer = Encoding.UTF8.GetBytes("installer of 9.1.0");
        var url = $"http://127.0.0.1:{UpdateHelperTests.FreeLoopbackPort()}/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var answer = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.ContentLength64 = installer.Length;
            await context.Response.OutputStream.WriteAsync(installer);
            context.Response.Close();
        });
        var dialog = new UpdateViewModel(new UpdateInfo { Version = "9.1.0", IsConstraint = true, Url = url + "Braratec_9.1.0.exe" });
        Assert.Equal(("V9.1.0", UpdateDownLoadType.None), (dialog.VersionText, dialog.DownLoadType));

        await dialog.DownLoadCommand.ExecuteAsync(null);
        await answer;

        Assert.Equal((UpdateDownLoadType.Completed, 100d), (dialog.DownLoadType, dialog.Progress));
        Assert.Equal(installer, File.ReadAllBytes(Path.Combine(FolderHelper.CacheUpdateDir(), "Braratec_9.1.0.exe")));
    }
}
