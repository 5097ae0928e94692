/*
 * Backs a WPF picker for a single photo: it fills the observable Photos list with image paths from
 * one chosen folder or from three folders merged, and tracks the selected path for display or
 * deletion. Setting one of the IsAll, IsCamera, IsVideo, IsWrite or IsFastFileTransfer flags to
 * true sets the title and folder, then starts a load that is not awaited. Both loaders clear the
 * list, scan on a worker thread and add paths back on the window's dispatcher one at a time. The
 * Loading flag and a cancellation source from ITaskCancelService are shared across that path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Braratec.Shared.Interfaces;
using BraratecCore.Helpers;

namespace Braratec.Controls.ViewModels;

public partial class SelectSinglePhotoViewModel : ObservableObject
{
    [ObservableProperty]
    private string title;

    /// <summary>
    /// Only LoadPhotos reads this folder path, and each category handler overwrites it before
    /// loading.
    /// </summary>
    private string dir = "相机胶卷";
    /// <summary>
    /// Holds the text key for the current category, which is also passed to ILanguageService to
    /// build Title.
    /// </summary>
    private string dirType;

    [ObservableProperty]
    private string currentPhoto;

    [ObservableProperty]
    private bool isAll;

    [ObservableProperty]
    private bool isCamera;

    [ObservableProperty]
    private bool isVideo;

    [ObservableProperty]
    private bool isWrite;

    [ObservableProperty]
    private bool isFastFileTransfer;

    [ObservableProperty]
    private ObservableCollection<string> photos = new();

    [ObservableProperty]
    private bool loading;

    /// <summary>
    /// 主窗口
    /// </summary>
    public Window MainWindow { get; set; }

    /// <summary>
    /// The window is needed because the loaders add photos through its Dispatcher and the delete
    /// dialog uses it as its owner.
    /// </summary>
    public SelectSinglePhotoViewModel(Window window)
    {
        // Must be assigned before IsAll is set, because that change handler starts LoadAllPhotos
        // at once and reads MainWindow.Dispatcher.
        MainWindow = window;
        // 初始化为显示所有照片
        IsAll = true;
    }

    /// <summary>
    /// 加载所有照片
    /// </summary>
    public async Task LoadAllPhotos()
    {
        CancellationTokenSource cancel = null;
        try
        {
            Loading = true;
            // Taken before the list is cleared, so the token that stops adding photos comes from
            // the shared cancel service.
            cancel = Ioc.Default.GetService<ITaskCancelService>().GetCancellationTokenSource();
            CurrentPhoto = string.Empty;
            Photos.Clear();
            await Task.Run(async () =>
            {
                List<string> dataList = new List<string>();
                
                // 从相机胶卷、批注和文件快传加载
                List<string> folders = new List<string>();
                // Photos come from the album, annotation and fast-transfer folders. Video files
                // are not included, and the dir field is ignored.
                folders.Add(FolderHelper.PhotoAlbumFolder());
                folders.Add(FolderHelper.PostilFolder());
                folders.Add(FolderHelper.PhotoFastFileTransfer());

                foreach (var folder in folders)
                {
                    var files = Directory.EnumerateFiles(folder)
                        .Where(f =>
                        {
                            var ext = Path.GetExtension(f).ToLower();
                            return ext switch
                            {
                                { } e when e.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                           e.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                                           e.Equals(".png", StringComparison.OrdinalIgnoreCase) => true,
                                _ => false
                            };
                        })
                        .OrderByDescending(f => File.GetCreationTime(f))
                        .ToList();
                    // Each folder is sorted on its own here, but the merged list is sorted again
                    // below, so only the final order counts.
                    if (files != null && files.Count > 0)
                    {
                        dataList.AddRange(files);
                    }
                }
                
                if (dataList != null && dataList.Count > 0)
                {
                    // Sorting again interleaves the three folders by creation time, newest first,
                    // e.g. album 10:00, annotation 10:05 becomes annotation then album.
                    dataList = dataList.OrderByDescending(f => File.GetCreationTime(f)).ToList();
                    foreach (var item in dataList)
                    {
                        // Each path is added on the UI thread at Background priority, with a 10 ms
                        // pause between adds. The list then grows while the window stays
                        // responsive: 200 photos take at least about two seconds.
                        await MainWindow.Dispatcher.InvokeAsync(() =>
                        {
                            Photos.Add(item);
                        }, DispatcherPriority.Background, cancel.Token);
                        await Task.Delay(10, cancel.Token);
                    }
                }
            });
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
        finally
        {
            // After a cancellation, Loading is left true. A normal finish or a swallowed exception
            // sets it to false.
            if (cancel?.IsCancellationRequested != true) Loading = false;
        }
    }

    public async Task LoadPhotos()
    {
        CancellationTokenSource cancel = null;
        try
        {
            Loading = true;
            CurrentPhoto = string.Empty;
            Photos.Clear();
            // An empty or missing dir returns early. Then cancel is still null, the
            // null-conditional gives null rather than true, and finally sets Loading to false.
            if (!Directory.Exists(dir))
                return;
            cancel = Ioc.Default.GetService<ITaskCancelService>().GetCancellationTokenSource();
            await Task.Run(async () =>
            {
                // Uses the same jpg, jpeg and png filter as LoadAllPhotos, newest creation time
                // first, even for the video folder.
                List<string> dataList = Directory.EnumerateFiles(dir)
                    .Where(f =>
                    {
                        var ext = Path.GetExtension(f).ToLower();
                        return ext switch
                        {
                            { } e when e.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                       e.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                                       e.Equals(".png", StringComparison.OrdinalIgnoreCase) => true,
                            _ => false
                        };
                    })
                    .OrderByDescending(f => File.GetCreationTime(f))
                    .ToList();
                if (dataList != null && dataList.Count > 0)
                {
                    foreach (var item in dataList)
                    {
                        await MainWindow.Dispatcher.InvokeAsync(() =>
                        {
                            Photos.Add(item);
                        }, DispatcherPriority.Background, cancel.Token);
                        await Task.Delay(10, cancel.Token);
                    }
                }
            });
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
        finally
        {
            if (cancel?.IsCancellationRequested != true) Loading = false;
        }
    }

    /// <summary>
    /// Each handler acts only when its flag turns true, so clearing a flag never reloads. The load
    /// is not awaited, and its exceptions are caught inside the loader.
    /// </summary>
    partial void OnIsAllChanged(bool value)
    {
        if (value)
        {
            dirType = "全部";
            Title = Ioc.Default.GetService<ILanguageService>().GetText(dirType);
            // Cleared because LoadAllPhotos picks its own folders and never reads dir.
            dir = "";
            LoadAllPhotos();
        }
    }

    partial void OnIsCameraChanged(bool value)
    {
        if (value)
        {
            dirType = "相机胶卷";
            Title = Ioc.Default.GetService<ILanguageService>().GetText(dirType);
            dir = FolderHelper.PhotoAlbumFolder();
            LoadPhotos();
        }
    }

    partial void OnIsVideoChanged(bool value)
    {
        if (value)
        {
            dirType = "视频";
            Title = Ioc.Default.GetService<ILanguageService>().GetText(dirType);
            dir = FolderHelper.VideoFolder();
            LoadPhotos();
        }
    }

    partial void OnIsWriteChanged(bool value)
    {
        if (value)
        {
            dirType = "批注";
            Title = Ioc.Default.GetService<ILanguageService>().GetText(dirType);
            dir = FolderHelper.PostilFolder();
            LoadPhotos();
        }
    }

    partial void OnIsFastFileTransferChanged(bool value)
    {
        if (value)
        {
            dirType = "文件快传";
            Title = Ioc.Default.GetService<ILanguageService>().GetText(dirType);
            dir = FolderHelper.PhotoFastFileTransfer();
            LoadPhotos();
        }
    }

    /// <summary>
    /// 显示照片
    /// </summary>
    [RelayCommand]
    private void SetCurrentPhoto(object obj)
    {
        // Only a non-empty string that names an existing file becomes the current photo. Other
        // arguments leave the selection unchanged.
        if (obj is string path && !string.IsNullOrEmpty(path) && File.Exists(path))
        {
            CurrentPhoto = path;
        }
    }

    /// <summary>
    /// 删除照片
    /// </summary>
    [RelayCommand]
    private void DeletePhoto()
    {
        var dialog = new TipDialog(LangHelper.GetText("提示"), LangHelper.GetText("是否删除照片")) { Owner = MainWindow };
        var result = dialog.ShowDialog();

        // ShowDialog returns a nullable bool, and a null result counts as a refusal.
        if (result ?? false)
        {
            if (!string.IsNullOrEmpty(CurrentPhoto) && File.Exists(CurrentPhoto))
            {
                // The file is deleted before the list entry is removed. If File.Delete throws,
                // Photos and CurrentPhoto are left unchanged.
                File.Delete(CurrentPhoto);
                Photos.Remove(CurrentPhoto);
                CurrentPhoto = string.Empty;
            }
        }
    }
}
