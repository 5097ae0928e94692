/*
 * Contract for opening photo windows on top of a native owner handle: preview, album, transfer,
 * frame, settings, playback, and picking one or several photos.
 */
namespace Braratec.Shared.Interfaces
{
    public interface IPhotoService
    {
        object OpenPreviewWindow(nint owner, string imagePath);
        object OpenPhotoAlbumWindow(nint owner);

        object OpenTransferView(nint owner);

        string OpenSelectSinglePhotoWindow(nint owner);

        List<string> OpenSelectMultPhotoWindow(nint owner);

        object OpenPhotoFrameWindow(nint owner);

        object OpenSettingWindow(nint owner);

        object OpenPlayPhotosWindow(nint owner);
    }
}
