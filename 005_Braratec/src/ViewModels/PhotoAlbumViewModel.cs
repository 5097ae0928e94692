/*
 * Lists image files from one of two folders, chosen by the configured device type, and lets the
 * user select and delete one. The constructor sets IsCamera or IsBooth, and their generated change
 * handlers set Title and the folder, then start LoadPhotos. Photos and CurrentPhoto are the state
 * bound to the view, and DeletePhoto acts on whatever path SetCurrentPhoto last stored.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Braratec.Core.Helpers;
using Braratec.Core.Models;
using Braratec.Shared.Interfaces;
using System.Collections.ObjectModel;
namespace Braratec.ViewModels;

public partial class PhotoAlbumViewModel : BaseViewModel
{
    [ObservableProperty]
    public partial string Title { get; set; }

    /// <summary>
    /// Folder scanned by LoadPhotos; the change handlers replace it with a helper-supplied path
    /// before any load runs.
    /// </summary>
    private string dir = "相机胶卷";

    /// <summary>
    /// Key passed to the language service to produce Title.
    /// </summary>
    private string dirType;

    [ObservableProperty]
    public partial ObservableCollection<string> Photos { get; set; } = [];

    [ObservableProperty]
    public partial string CurrentPhoto { get; set; }

    [ObservableProperty]
    public partial bool IsCamera { get; set; }

    [ObservableProperty]
    public partial bool IsBooth { get; set; }

    public PhotoAlbumViewModel()
    {
        // Setting either flag here runs its generated change handler, so loading starts during
        // construction; a type that matches neither case leaves both flags false and loads
        // nothing.
        switch (Ioc.Default.GetService<CameraIni>().BraratecType)
        {
            case BraratecType.Camera:
                IsCamera = true;
                break;
            case BraratecType.Booth:
                IsBooth = true;
                break;
        }
    }

    /// <summary>
    /// Resets the selection and the list first, so a missing folder leaves an empty album.
    /// </summary>
    private async Task LoadPhotos()
    {
        CurrentPhoto = string.Empty;
        Photos.Clear();
        if (!Directory.Exists(dir))
        {
            return;
        }

        // Keeps .jpg, .jpeg and .png files, ignoring case, and sorts them by creation time with
        // the newest first.
        var list = Directory.EnumerateFiles(dir)
            .Where(f =>
            {
                //获取文件扩展名
                string ext = Path.GetExtension(f).ToLower();
                //检查是否为图片文件
                return ext != null && (
                    ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                    ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                    ext.Equals(".png", StringComparison.OrdinalIgnoreCase)
                    );
            })
            .OrderByDescending(File.GetCreationTime)
            .ToList();
        if (list != null && list.Count > 0)
        {
            foreach (var item in list)
            {
                // Waits about 10 ms before each add, so the list fills one item at a time; 50
                // photos take at least half a second.
                await Task.Delay(10);
                Photos.Add(item);
            }
        }

    }

    partial void OnIsCameraChanged(bool value)
    {
        if (value)
        {
            dirType = "相机胶卷";
            Title = Ioc.Default.GetService<ILanguageService>().GetText(dirType);
            dir = FolderHelper.PhotoAlbumFolder();
            // Not awaited, so the handler returns while photos are still being added.
            LoadPhotos();
        }
    }

    partial void OnIsBoothChanged(bool value)
    {
        if (value)
        {
            dirType = "批注";
            Title = Ioc.Default.GetService<ILanguageService>().GetText(dirType);
            dir = FolderHelper.PostilFolder();
            LoadPhotos();
        }
    }

    [RelayCommand]
    private void SetCurrentPhoto(object obj)
    {
        // Ignores anything that is not a path to an existing file, leaving the previous selection
        // in place.
        if (obj is string photo && !string.IsNullOrEmpty(photo) && File.Exists(photo))
        {
            CurrentPhoto = photo;
        }
    }

    [RelayCommand]
    private void DeletePhoto()
    {
        if (!string.IsNullOrEmpty(CurrentPhoto) && File.Exists(CurrentPhoto))
        {
            // The file is deleted first, then the matching path string is removed from the list
            // and the selection is cleared.
            File.Delete(CurrentPhoto);
            Photos.Remove(CurrentPhoto);
            CurrentPhoto = string.Empty;

        }
    }
}
