/*
 * Manages the photos shown in a photo frame, kept as files in one folder. Photos always starts
 * with an "add" placeholder item, followed by at most MaxPhotoCount real photos. Existing files
 * are read on a background task and added one at a time through the window's dispatcher. New
 * photos are copied into the folder, and removing a photo deletes its file. A collection-change
 * handler keeps the count, the per-item indices and the play flag in step with the list.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using Braratec.Controls.PhotoFrames;
using Braratec.Shared.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using BraratecCore.Helpers;
using System.Windows.Controls;
using System.Windows.Interop;
using Braratec.Shared.Models;

namespace Braratec.Controls.ViewModels
{
    public partial class PhotoFrameViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool playEnable;
        [ObservableProperty]
        private int photoCount;
        [ObservableProperty]
        private bool isLoading;
        [ObservableProperty]
        private ObservableCollection<PhotoFrameModel> photos;

        public Window MainWindow { get; set; }
        /// <summary>
        /// This limit excludes the placeholder, so Photos can hold up to 51 items.
        /// </summary>
        public int MaxPhotoCount { get; private set; } = 50;
        public PhotoFrameViewModel(Window window)
        {
            MainWindow = window;
           
            Photos = new ObservableCollection<PhotoFrameModel>();
            Photos.Add(new PhotoFrameModel() { IsAdd = true });
            // The handler is attached after the placeholder is added, so PhotoCount and PlayEnable
            // keep their defaults until the first real photo arrives.
            Photos.CollectionChanged += Photos_CollectionChanged;
            LoadPhotos();
        }

        /// <summary>
        /// This is async void and is started from the constructor. Every exception is caught, and
        /// IsLoading is reset in finally, even on the early return.
        /// </summary>
        private async void LoadPhotos()
        {
            try
            {
                if (!Directory.Exists(FolderHelper.PhotoFrame())) return;
                // Cancelling this token stops the loop at the next Task.Delay. The resulting
                // OperationCanceledException is then caught silently.
                var cancel = Ioc.Default.GetService<ITaskCancelService>().GetCancellationTokenSource();
                IsLoading = true;
            
                await Task.Run(async () =>
                {
                    // Only .jpg, .jpeg and .png files are kept, with the oldest by creation time
                    // first.
                    var files = Directory.EnumerateFiles(FolderHelper.PhotoFrame())
                  .Where(f =>
                  {
                      var ext = Path.GetExtension(f).ToLower();
                      return ext != null && (
                           ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                           ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                           ext.Equals(".png", StringComparison.OrdinalIgnoreCase));
                  })
                  .OrderBy(File.GetCreationTime)
                  .ToList();
                    if (files != null && files.Count > 0)
                    {

                        foreach (var item in files)
                        {
                            // Photos is changed only on the UI thread, and each add is awaited
                            // before the next file is handled.
                            await MainWindow.Dispatcher.InvokeAsync(() =>
                            {
                                // The limit is checked at the moment of adding, so files beyond
                                // the 50th are skipped.
                                if (Photos.Count < MaxPhotoCount + 1)
                                {
                                    Photos.Add(new PhotoFrameModel()
                                    {
                                        Photo = item
                                    });
                                }
                            }, System.Windows.Threading.DispatcherPriority.Background);
                            // The short pause lets the UI render between adds, and it is also
                            // where cancellation takes effect.
                            await Task.Delay(10, cancel.Token);
                        }
                    }
                });
            }
            catch(OperationCanceledException)
            {

            }
            catch (Exception)
            {

            }
            finally
            {
                IsLoading = false;
            }
        }

        private void Photos_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // The placeholder is excluded from the count, so 4 items give a PhotoCount of 3.
            PhotoCount = Photos.Count > 0 ? Photos.Count - 1 : Photos.Count;
            for (int i = 0; i < Photos.Count; i++)
            {
                // Every item is renumbered after any change, so the placeholder stays at index 0.
                Photos[i].PhotoIndex = i;
            }
            PlayEnable = Photos.Count > 1;
        }
        [RelayCommand]
        private void ClearPhotos()
        {
            var dialog = new TipDialog(LangHelper.GetText("提示"), LangHelper.GetText("是否清空图片"))
            {
                Owner = MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            if (dialog.ShowDialog()==true)
            {
                // This always removes the item at index 1, so the placeholder at index 0 survives,
                // and each removal also deletes that photo's file.
                while (Photos.Count > 1)
                {
                    RemovePhoto(Photos[1]);
                }
            }
           
        }
        public void AddPhoto(PhotoFrameModel photoFrameModel)
        {
            // The check counts the placeholder, so adding stops once 50 real photos are present.
            if(Photos.Count >= MaxPhotoCount + 1)
                return;
            if (photoFrameModel != null && !string.IsNullOrEmpty(photoFrameModel.Photo) && File.Exists(photoFrameModel.Photo))
            {
                // The new file name comes from the current tick count plus the source file's
                // extension. The model's Photo is then pointed at the copy, not the original.
                var newpath = Path.Combine(FolderHelper.PhotoFrame(), $"{DateTime.Now.Ticks}{Path.GetExtension(photoFrameModel.Photo)}");

                File.Copy(photoFrameModel.Photo, newpath,true);
                photoFrameModel.Photo = newpath;
                Photos.Add(photoFrameModel);
            }
        }
        [RelayCommand]
        private void RemovePhoto(object obj)
        {
            // The placeholder is ignored. For any other item, the file is deleted first and the
            // item is then removed from the list.
            if (obj is PhotoFrameModel frame && !frame.IsAdd)
            {
                File.Delete(frame.Photo);
                Photos.Remove(frame);
            }
        }
        [RelayCommand]
        private void AddPhotos()
        {
            // The picker is given the main window's handle. Each chosen path goes through
            // AddPhoto, so the limit and the file-exists check apply, and any extra files are
            // skipped.
            var photos = Ioc.Default.GetService<IPhotoService>().OpenSelectMultPhotoWindow(new WindowInteropHelper(MainWindow).Handle);
            if (photos == null) return;
            foreach (var photo in photos)
            {
                AddPhoto(new PhotoFrameModel() { Photo = photo });
            }
        }
    }
}
