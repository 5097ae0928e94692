/*
 * Builds the media list for an album view. It scans one or several folders for .jpg, .jpeg, .png
 * and .mp4 files, orders them newest first by creation time, and fills Photos one item at a time
 * through the window's dispatcher. Setting IsAll, IsCamera, IsVideo, IsWrite or IsFastFileTransfer
 * to true sets Title and dir and starts a load. IsAll merges four folders; each of the other flags
 * scans the single folder held in dir. Each load first clears CurrentPhoto and Photos, raises
 * Loading, and does its file work on a pool thread under a token from ITaskCancelService. Commands
 * select an item and delete the selected file after a confirmation dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Braratec.Shared.Interfaces;
using BraratecCore.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;


namespace Braratec.Controls.ViewModels
{
    public partial class PhotoAlbumViewModel : ObservableObject
    {

        [ObservableProperty]
        private string title;

        /// <summary>
        /// Text key most recently passed to the language service to produce Title; each flag
        /// handler sets it.
        /// </summary>
        private string dirType;

        [ObservableProperty]
        private PhotoInfo currentPhoto;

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

        /// <summary>
        /// Must be set before any load runs, because items are added to Photos through its
        /// Dispatcher and it owns the delete dialog.
        /// </summary>
        public Window MainWindow { get; set; }
         
        /// <summary>
        /// Folder scanned by LoadPhotos. The flag handlers overwrite it, and LoadAllPhotos does not
        /// read it.
        /// </summary>
        private string dir = "相机胶卷";

        /// <summary>
        /// Bound collection that is changed on the UI thread, which is why the loaders marshal each
        /// Add through MainWindow.Dispatcher.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<PhotoInfo> photos=new ObservableCollection<PhotoInfo>();

        [ObservableProperty]
        private bool loading;

        public PhotoAlbumViewModel(Window window)
        {
            // MainWindow is assigned before IsAll because setting IsAll to true runs
            // OnIsAllChanged. That handler starts LoadAllPhotos, which needs
            // MainWindow.Dispatcher.
            MainWindow= window;
            IsAll=true;
        }

        public async Task LoadAllPhotos()
        {
            CancellationTokenSource cancel = null;
            try
            {
                Loading= true;
                // Both the dispatcher calls and the delays below observe this token, so a cancel
                // request stops the loop between items.
                cancel = Ioc.Default.GetService<ITaskCancelService>().GetCancellationTokenSource();
                CurrentPhoto = null;
                Photos.Clear();
                await Task.Run(async () =>
                {
                    List<string> paths = new List<string>();
                    var folders = new List<string>();
                    folders.Add(FolderHelper.PhotoAlbumFolder());
                    folders.Add(FolderHelper.VideoFolder());
                    folders.Add(FolderHelper.PostilFolder());
                    folders.Add(FolderHelper.PhotoFastFileTransfer());

                    foreach (var folder in folders)
                    {
                        // Lower-casing plus OrdinalIgnoreCase means "IMG.JPG" and "clip.MP4" both
                        // pass. Each folder's list is ordered only within that folder.
                        var files = Directory.EnumerateFiles(folder)
                                              .Where(f => Path.GetExtension(f).ToLower() is { } ext &&
                                                         (ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                                          ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                                                          ext.Equals(".png", StringComparison.OrdinalIgnoreCase) ||
                                                          ext.Equals(".mp4", StringComparison.OrdinalIgnoreCase)))
                                              .OrderByDescending(File.GetCreationTime).ToList();
                        if (files is not null && files.Count > 0)
                            paths.AddRange(files);
                    }
                    if (paths is not null && paths.Count > 0)
                    {
                        // The merged list is sorted again because the per-folder order does not
                        // interleave folders. For example, a video newer than every camera photo
                        // would otherwise appear after all of them.
                        paths = paths.OrderByDescending(f => File.GetCreationTime(f)).ToList();
                        foreach (var item in paths)
                        {
                            string newPath = item;
                            // For a video, the first frame becomes the cover. If extraction fails,
                            // Cover stays the video path itself; Path always stays the original
                            // file.
                            if (Path.GetExtension(item).Equals(".mp4", StringComparison.OrdinalIgnoreCase) && VideoTools.ExtractFirstFrameWithFFmpeg(item, out string cover))
                            {
                                newPath = cover;
                            }
                            // Items are added one at a time at Background priority, with a 10 ms
                            // pause between them, so the grid fills gradually while input is still
                            // handled. A cancelled token throws OperationCanceledException here or
                            // at the delay, and the catch below absorbs it.
                            await MainWindow.Dispatcher.InvokeAsync(() =>
                            {
                                Photos.Add(new PhotoInfo() { Path = item, Cover = newPath });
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
                // Loading is cleared only when the token was not cancelled, so a cancelled run
                // leaves it true. If the token was never obtained, cancel is null, the comparison
                // is not true, and Loading is cleared.
                if (cancel?.IsCancellationRequested != true) Loading = false;
            }
        }


        public async Task LoadPhotos()
        {
            CancellationTokenSource cancel = null;
            try
            {
                Loading = true;
                CurrentPhoto = null;
                Photos.Clear();
                // A missing folder leaves the list empty and returns. The finally block still
                // clears Loading because cancel is still null at this point.
                if (!Directory.Exists(dir))
                    return;
                cancel = Ioc.Default.GetService<ITaskCancelService>().GetCancellationTokenSource();

                await Task.Run(async () =>
                {
                    // Same filter and newest-first order as the per-folder scan in LoadAllPhotos,
                    // applied to dir alone.
                    var paths = Directory.EnumerateFiles(dir)
                                              .Where(f => Path.GetExtension(f).ToLower() is { } ext &&
                                                         (ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                                          ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                                                          ext.Equals(".png", StringComparison.OrdinalIgnoreCase) ||
                                                          ext.Equals(".mp4", StringComparison.OrdinalIgnoreCase)))
                                              .OrderByDescending(File.GetCreationTime).ToList();
                    if (paths is not null && paths.Count > 0)
                    {
                        foreach (var item in paths)
                        {
                            string newPath = item;
                            if (Path.GetExtension(item).Equals(".mp4", StringComparison.OrdinalIgnoreCase) && VideoTools.ExtractFirstFrameWithFFmpeg(item, out string cover))
                            {
                                newPath = cover;
                            }
                            await MainWindow.Dispatcher.InvokeAsync(() =>
                            {
                                Photos.Add(new PhotoInfo() { Path = item, Cover = newPath });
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
        /// Any argument that is not a PhotoInfo leaves the current selection unchanged.
        /// </summary>
        [RelayCommand]
        private void SetCurrentPhoto(object obj)
        {
            if(obj is PhotoInfo info)
                CurrentPhoto = info;
        }

        [RelayCommand]
        private void DeletePhoto()
        {
            // Nothing happens unless a selection exists and its file is still on disk.
            if(CurrentPhoto != null && !string.IsNullOrEmpty(CurrentPhoto.Path)&& File.Exists(CurrentPhoto.Path))
            {
                var type = LangHelper.GetText("照片");
                // The prompt wording is chosen by extension: .mp4 uses the video text, and every
                // other file uses the photo text.
                if (Path.GetExtension(CurrentPhoto.Path).Equals(".mp4", StringComparison.OrdinalIgnoreCase))
                {
                    type=LangHelper.GetText("视频");
                }
                var dlg = new TipDialog(LangHelper.GetText("提示"), LangHelper.GetText("是否删除")+type+"?") { Owner =MainWindow  };
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // If the delete throws, the method returns early, so the item stays in
                        // Photos and stays selected.
                        File.Delete(CurrentPhoto.Path);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Removal is by reference to the selected PhotoInfo object, which is then
                    // cleared.
                    Photos.Remove(CurrentPhoto);
                    CurrentPhoto= null;
                }
            }
        }


        /// <summary>
        /// Only a change to true triggers a load; clearing the flag does nothing. The load is
        /// started without being awaited, so the handler returns immediately while items keep
        /// arriving.
        /// </summary>
        partial void OnIsAllChanged(bool value)
        {
            if (value)
            {
                dirType = "全部";
                Title=Ioc.Default.GetService<ILanguageService>().GetText(dirType);
                dir = "";
                LoadAllPhotos();
            }
        }

        /// <summary>
        /// Same pattern as OnIsAllChanged, but dir is set to the camera folder before LoadPhotos
        /// runs, because LoadPhotos reads dir.
        /// </summary>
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

    }

    /// <summary>
    /// One entry in Photos. Path is the real file. Cover is the image to display: the same path for
    /// pictures, or the extracted frame for videos whose extraction succeeded.
    /// </summary>
    public class PhotoInfo
    {

        public string Cover { get; set; }

        public string Path { get; set; }

    }
}
