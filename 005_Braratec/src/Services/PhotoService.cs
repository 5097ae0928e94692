/*
 * Opens the photo-related windows for a caller that only holds a native owner window handle,
 * returning them as object or returning their chosen result, so the interface needs no window
 * types. Every method first requires a non-zero owner handle and returns null, an empty string or
 * false without it.
 */
using Braratec.Controls.PhotoFrames;
using Braratec.Shared;
using Braratec.Shared.Interfaces;
using Braratec.Transfer;
using Braratec.Views.Wins;
using System;
using System.Collections.Generic;
using System.IO;

namespace Braratec.Services
{
    public class PhotoService : IPhotoService
    {
        public object OpenPreviewWindow(IntPtr owner, string imagePath)
        {
            // A missing or empty path, or a file that does not exist, gives null before any window
            // is made.
            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
            {
                return null;
            }
            if (owner != IntPtr.Zero)
            {
                PreviewWindow preview = PreviewWindow.CreateWithOwner(owner, imagePath);
                preview.Activate();
                return preview;
            }
            return null;
        }

        public object OpenPhotoAlbumWindow(IntPtr owner)
        {
            if (owner != IntPtr.Zero)
            {
                return PhotoAlbumWindow.CreateWithOwner(owner);
            }
            return null;
        }

        public string OpenSelectSinglePhotoWindow(IntPtr owner)
        {
            if (owner != IntPtr.Zero)
            {
                SelectSinglePhotoWindow window = SelectSinglePhotoWindow.CreateWithOwner(owner);
                // ShowDialog blocks until the picker closes; cancelling leaves the result not
                // true, so the method returns string.Empty.
                if (window.ShowDialog() == true)
                {
                    return window.SelectedPhoto;
                }
            }
            return string.Empty;
        }

        public List<string> OpenSelectMultPhotoWindow(IntPtr owner)
        {
            if (owner != IntPtr.Zero)
            {
                SelectMultPhotoWindow window = SelectMultPhotoWindow.CreateWithOwner(owner);
                if (window.ShowDialog() == true)
                {
                    return window.SelectedPhotos;
                }
            }
            // Unlike the single picker, a cancelled or ownerless multi-select returns null instead
            // of an empty list.
            return null;
        }

        public object OpenPhotoFrameWindow(IntPtr owner)
        {
            if (owner != IntPtr.Zero)
            {
                // Returned without Activate or ShowDialog here, so the caller decides when to show
                // it; the settings window below is handled the same way.
                return SelectPhotoFrameWindow.CreateWithOwnerWithoutShowing(owner);
            }
            return null;
        }

        public object OpenSettingWindow(IntPtr owner)
        {
            if (owner != IntPtr.Zero)
            {
                return PhotoFrameSetting.CreateWithOwnerWithoutShowing(owner);
            }
            return null;
        }

        public object OpenPlayPhotosWindow(IntPtr owner)
        {
            if (owner != IntPtr.Zero)
            {
                var window = PlayPhotosWindow.CreateWithOwner(owner);

                window.Activate();
                return window;
            }
            return null;
        }

        public object OpenTransferView(IntPtr owner)
        {
            if (owner != IntPtr.Zero)
            {
                var view = TransferView.CreateWithOwner(owner);
                // Reads DialogResult right after creation and boxes it as object; with no owner
                // the method returns false.
                return view.DialogResult;
            }
            return false;
        }
    }
}
