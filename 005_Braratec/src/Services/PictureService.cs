/*
 * Relays requests to open the photo album or preview a picture path as events; with no subscriber
 * attached, the calls do nothing.
 */
using System;
using Braratec.Core.Interfaces;

namespace Braratec.Services
{
    public class PictureService : IPictureService
    {
        public event EventHandler? OpenPhotoAlbumChanged;
        public event EventHandler<string>? OpenPreviewPictureChanged;

        public void OpenPhotoAlbum()
        {
            OpenPhotoAlbumChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OpenPreviewPicture(string picturePath)
        {
            OpenPreviewPictureChanged?.Invoke(this, picturePath);
        }
    }
}
