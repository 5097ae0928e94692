using System;
using System.IO;
 
namespace BraratecCore.Helpers;
 
public class FolderHelper
{
    private static string rootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evdevex", "Braratec");

    private static string storageDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "BraratecImages");

    public static string CacheFolder()
    {
        string folder = Path.Combine(rootDir, "Cache");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    public static string PhotoAlbumFolder()
    {
        string folder = Path.Combine(storageDir, "PhotoAlbums");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    public static string VideoFolder()
    {
        string folder = Path.Combine(storageDir, "Videos");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    public static string PostilFolder()
    {
        string folder = Path.Combine(storageDir, "Postils");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    public static string PhotoFrame()
    {
        string folder = Path.Combine(storageDir, "PhotoFrame");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    public static string PhotoFastFileTransfer()
    {
        string folder = Path.Combine(storageDir, "FastFileTransfer");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    public static string CacheImageDir()
    {
        string folder = Path.Combine(rootDir, "Cache", "Images");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    public static string CacheUpdateDir()
    {
        string folder = Path.Combine(rootDir, "Cache", "Updates");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    public static string GetCacheImageName()
    {
        return Path.Combine(CacheImageDir(), $"{DateTime.Now:yyyyMMdd_HHmmss_fff}.png");
    }

    public static string GetCacheImageNameJpg()
    {
        return Path.Combine(CacheImageDir(), $"{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg");
    }
}
