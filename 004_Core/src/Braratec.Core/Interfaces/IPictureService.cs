namespace Braratec.Core.Interfaces;

/// <summary>
/// 打开相册、预览图片的通知
/// </summary>
public interface IPictureService
{
    event EventHandler OpenPhotoAlbumChanged;
    event EventHandler<string> OpenPreviewPictureChanged;

    void OpenPhotoAlbum();
    void OpenPreviewPicture(string picturePath);
}
