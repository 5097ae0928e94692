using Braratec.Core.Interfaces;
using Braratec.Services;
using Braratec.ViewModels;
using BraratecCore.Helpers;

namespace Braratec.Tests;

public class AlbumTests
{
    [Fact]
    public void AlbumAndPreviewRequestsReachTheWindowThroughThePictureService()
    {
        IPictureService pictures = new PictureService();
        var opened = new List<string>();
        pictures.OpenPhotoAlbumChanged += (_, _) => opened.Add("album");
        pictures.OpenPreviewPictureChanged += (_, path) => opened.Add(path);

        pictures.OpenPhotoAlbum();
        pictures.OpenPreviewPicture(@"C:\photos\1.jpg");

        Assert.Equal(["album", @"C:\photos\1.jpg"], opened);
    }

    [Fact]
    public async Task CameraModeAlbumListsTheAlbumFolderImagesAndDeletesTheChosenOne()
    {
        var folder = FolderHelper.PhotoAlbumFolder();
        foreach (var name in new[] { "a.jpg", "b.JPEG", "c.png", "notes.txt", "clip.mp4" })
            File.WriteAllText(Path.Combine(folder, name), "x");
        File.WriteAllText(Path.Combine(FolderHelper.PostilFolder(), "postil.jpg"), "x");

        var album = new PhotoAlbumViewModel();
        for (int i = 0; i < 200 && album.Photos.Count < 3; i++)
            await Task.Delay(10);

        Assert.True(album.IsCamera);
        Assert.Equal(new[] { "a.jpg", "b.JPEG", "c.png" }, album.Photos.Select(Path.GetFileName).Order());

        var chosen = Path.Combine(folder, "b.JPEG");
        album.SetCurrentPhotoCommand.Execute(chosen);
        album.DeletePhotoCommand.Execute(null);

        Assert.False(File.Exists(chosen));
        Assert.DoesNotContain(chosen, album.Photos);
        Assert.Equal(string.Empty, album.CurrentPhoto);
    }
}
