/*
 * Backs a multi-select photo picker. One of four source flags chooses what is listed: all albums
 * together, or a single folder. Each flag change reloads Photos in the background. File paths are
 * gathered off the UI thread, and each item is then added on the dispatcher one at a time.
 * SelectPhotos holds the checked paths across reloads. Each MultPhoto's PropertyChanged handler
 * keeps SelectPhotos in step with its IsChecked, and every change to SelectPhotos sets Enable.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using BraratecCore.Helpers;
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Shared.Interfaces;

namespace Braratec.Controls.ViewModels
{
    public partial class SelectMultPhotoViewModel : ObservableObject
    {

        #region  
        [ObservableProperty]
        private string title;
        public Window? MainWindow { get; set; }
        /// <summary>
        /// Text key passed to ILanguageService to produce Title for the chosen source.
        /// </summary>
        private string dirType;
        /// <summary>
        /// Folder that LoadPhotos reads. The flag handlers overwrite it before each single-folder
        /// load.
        /// </summary>
        private string dir = "相机胶卷";

        [ObservableProperty]
        private string currentPhoto;
        [ObservableProperty]
        private bool isAll;
        [ObservableProperty]
        private bool isCamera;
        [ObservableProperty]
        private bool isWrite;
        [ObservableProperty]
        private bool isFastFileTransfer;
        [ObservableProperty]
        private bool loading;

        [ObservableProperty]
        private bool enable;

        [ObservableProperty]
        private ObservableCollection<MultPhoto> photos = new ObservableCollection<MultPhoto>();

        /// <summary>
        /// Checked file paths with no duplicates. It outlives reloads of Photos, so items created
        /// later start checked again.
        /// </summary>
        public ObservableCollection<string> SelectPhotos = new();
        #endregion
        /// <summary>
        /// MainWindow is set before IsAll, because setting IsAll starts LoadAllPhotos, which needs
        /// MainWindow's dispatcher. The load is awaited inside, so items arrive only after the
        /// CollectionChanged handler below is attached.
        /// </summary>
        public SelectMultPhotoViewModel(Window window) {
            MainWindow = window;
            IsAll = true;
            SelectPhotos.CollectionChanged += SelectPhotos_CollectionChanged;
        }

        private void SelectPhotos_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Enable = SelectPhotos.Count > 0;
        }

        /// <summary>
        /// Lists jpg, jpeg and png files from the album, annotation and fast-transfer folders,
        /// newest creation time first. Each folder is sorted and then the merged list is sorted
        /// again, so the folders interleave by date.
        /// </summary>
        public async Task LoadAllPhotos()
        {
            CancellationTokenSource cancel = null;
            try
            {
                Loading = true;
                CurrentPhoto = string.Empty;
                Photos.Clear();
                // The token from this source stops both the dispatcher calls and the delays once
                // the service cancels.
                cancel = Ioc.Default.GetService<ITaskCancelService>().GetCancellationTokenSource();
                await Task.Run(async () =>
                {
                    List<string> photos = new();
                    List<string> folders = new()
                {
                    FolderHelper.PhotoAlbumFolder(),
                    FolderHelper.PostilFolder(),
                    FolderHelper.PhotoFastFileTransfer(),
                };
                    foreach (var folder in folders)
                    {
                        var files = Directory.EnumerateFiles(folder)
                                    .Where(f =>
                                    {
                                        var ext = Path.GetExtension(f).ToLower();
                                        return ext?.Equals(".jpg", StringComparison.OrdinalIgnoreCase) == true ||
                                               ext?.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) == true ||
                                               ext?.Equals(".png", StringComparison.OrdinalIgnoreCase) == true;
                                    })
                                    .OrderByDescending(f => File.GetCreationTime(f)).ToList();
                        if (files != null && files.Count > 0) 
                        {
                            photos.AddRange(files);
                        }
                    }
                    if(photos != null && photos.Count > 0)
                    {
                        photos = photos.OrderByDescending(f => File.GetCreationTime(f)).ToList();
                        foreach (var item in photos)
                        {
                            // Items are added one per dispatcher call at Background priority with
                            // a 10 ms pause between them. The list fills gradually while the UI
                            // stays responsive: 200 photos take at least two seconds.
                            await MainWindow.Dispatcher.InvokeAsync(() =>
                            {
                                var multphoto = new MultPhoto();
                                multphoto.Photo = item;
                                // IsChecked is set before the handler is attached, so restoring
                                // the earlier selection does not feed back into SelectPhotos.
                                multphoto.IsChecked = SelectPhotos.Contains(item);
                                multphoto.PropertyChanged += MultPhoto_PropertyChanged;
                                Photos.Add(multphoto);
                            }, DispatcherPriority.Background, cancel.Token);
                            await Task.Delay(10, cancel.Token);
                        }
                    }

                });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // After a cancellation Loading is left true. A normal finish, an early return or
                // another exception clears it.
                if (cancel?.IsCancellationRequested != true) Loading = false;
            }
        }
        /// <summary>
        /// Same item pipeline as LoadAllPhotos, but for the single folder in dir.
        /// </summary>
        private async Task LoadPhotos()
        {
            CancellationTokenSource cancel = null;
            try
            {
                Loading = true;
                CurrentPhoto = string.Empty;
                Photos.Clear();
                // A missing folder leaves Photos empty. Because cancel is still null at this
                // point, the finally block clears Loading.
                if(!Directory.Exists(dir)) return;
                cancel = Ioc.Default.GetService<ITaskCancelService>().GetCancellationTokenSource();
                await Task.Run(async () =>
                {
                    var photos = Directory.EnumerateFiles(dir)
                                    .Where(f =>
                                    {
                                        var ext = Path.GetExtension(f).ToLower();
                                        return ext?.Equals(".jpg", StringComparison.OrdinalIgnoreCase) == true ||
                                               ext?.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) == true ||
                                               ext?.Equals(".png", StringComparison.OrdinalIgnoreCase) == true;
                                    })
                                    .OrderByDescending(f => File.GetCreationTime(f)).ToList();
                    if (photos != null && photos.Count > 0)
                    {

                        foreach (var item in photos)
                        {
                            await MainWindow.Dispatcher.InvokeAsync(() =>
                            {
                                var multphoto = new MultPhoto();
                                multphoto.Photo = item;
                                multphoto.IsChecked = SelectPhotos.Contains(item);
                                multphoto.PropertyChanged += MultPhoto_PropertyChanged;
                                Photos.Add(multphoto);
                            }, DispatcherPriority.Background, cancel.Token);
                            await Task.Delay(10, cancel.Token);
                        }
                    }

                });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (cancel?.IsCancellationRequested != true) Loading = false;
            }
        }

        /// <summary>
        /// Runs for any property change on an item, including Photo. It adds the path when the item
        /// is checked and removes it when unchecked, and the Contains checks keep the list free of
        /// duplicates.
        /// </summary>
        private void MultPhoto_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if(sender is MultPhoto photo)
            {
                if (photo.IsChecked)
                {
                    if(!SelectPhotos.Contains(photo.Photo))
                    {
                        SelectPhotos.Add(photo.Photo);
                    }
                }
                else
                {
                    if(SelectPhotos.Contains(photo.Photo))
                    {
                        SelectPhotos.Remove(photo.Photo);
                    }

                }
            }
        }

        /// <summary>
        /// Each handler acts only when its flag becomes true; a flag turning false does nothing.
        /// The load is not awaited, so the setter returns at once while items keep arriving.
        /// </summary>
        partial void OnIsAllChanged(bool value)
        {
            if (value)
            {
                dirType = "全部";
                Title = Ioc.Default.GetService<ILanguageService>().GetText(dirType);
                // dir is cleared, but LoadAllPhotos reads its fixed folder list, not dir.
                dir = "";
                LoadAllPhotos();
            }

        }
        /// <summary>
        /// Shows the album folder only, with the same loading steps as the other single-folder
        /// handlers.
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

    public partial class MultPhoto: ObservableObject
    {
        [ObservableProperty]
        private string photo;
        [ObservableProperty]
        private bool isChecked;
    }
}
