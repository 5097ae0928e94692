/*
 * Keeps an editable list of frame photos whose first entry is an IsAdd placeholder rather than a
 * photo. AddPhoto copies each source image into the frame folder and stores the path of the copy,
 * while RemovePhoto and ClearPhotos delete those copies. Every change to the collection recomputes
 * PhotoCount and renumbers PhotoIndex.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Braratec.Core.Helpers;
using Braratec.Models;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
namespace Braratec.ViewModels;
public partial class PhotoFrameViewModel : BaseViewModel
{
    [ObservableProperty]
    public partial int PhotoCount { get; set; }

    [ObservableProperty]
    public partial ObservableCollection<PhotoFrameModel> Photos { get; set; }

    /// <summary>
    /// Limit on real photos; the placeholder does not count against it.
    /// </summary>
    public int MaxPhotoCount { get; private set; } = 999;

    public PhotoFrameViewModel()
    {
        Photos = [new PhotoFrameModel() { IsAdd = true }];
        // Subscribed after the initial assignment, so the handler first runs on the first add or
        // remove.
        Photos.CollectionChanged += Photos_CollectionChanged;
    }

    private void Photos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Subtracts the placeholder: with the placeholder and two photos, Count is 3 and
        // PhotoCount is 2.
        PhotoCount = Photos.Count > 0 ? Photos.Count - 1 : Photos.Count;

        for (int i = 0; i < Photos.Count; i++)
        {
            // Renumbering after each change keeps every PhotoIndex equal to its position, with the
            // placeholder at 0.
            Photos[i].PhotoIndex = i;
        }
    }

    [RelayCommand]
    private void ClearPhotos()
    {
        // i is decremented and then incremented on each pass, so it stays at 1; each pass removes
        // the element at index 1 until only the entry at index 0 is left.
        for (int i = 1; i < Photos.Count; i--, i++)
        {
            RemovePhoto(Photos[i]);
        }

    }

    public void AddPhoto(PhotoFrameModel photoFrameModel)
    {
        // Count includes the placeholder, so once there are 999 photos plus the placeholder (1000
        // entries), further adds are refused.
        if (Photos.Count >= MaxPhotoCount + 1)
        {
            return;
        }

        if (photoFrameModel != null
            && !string.IsNullOrEmpty(photoFrameModel.Photo)
            && File.Exists(photoFrameModel.Photo))
        {
            var targetDir = FolderHelper.PhotoFrame();
            // Names the copy by the current tick count plus the source extension, so a .png
            // becomes <ticks>.png in the frame folder; the model then points at the copy, not at
            // the source.
            var targetFile = Path.Combine(targetDir, $"{DateTime.Now.Ticks}{Path.GetExtension(photoFrameModel.Photo)}");
            File.Copy(photoFrameModel.Photo, targetFile, true);
            photoFrameModel.Photo = targetFile;
            Photos.Add(photoFrameModel);
        }

    }

    [RelayCommand]
    private void RemovePhoto(object obj)
    {
        if (obj is PhotoFrameModel photoFrameModel)
        {
            // The placeholder is never deleted or removed; for a photo, its copied file is deleted
            // before the entry leaves the list.
            if (photoFrameModel.IsAdd == false)
            {
                File.Delete(photoFrameModel.Photo);
                Photos.Remove(photoFrameModel);
            }
        }

    }

    [RelayCommand]
    private void AddPhotos()
    {
        // Ten entries from one fixed source file, each going through AddPhoto's checks, limit and
        // copy.
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
        AddPhoto(new PhotoFrameModel() { Photo = @"C:\SampleData\Users\demo\Pictures\sample.png" });
    }
}
