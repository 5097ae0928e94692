using System;
using System.IO;
 
namespace BraratecCore.Helpers;
 
public class FolderHelper
{
    private static string rootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evdevex", "Braratec");

    private static string storageDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "BraratecImages");

    public static string CacheFolder()
    {
        string text = Path.Combine(rootDir, "Cache");
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }

        return text;
    }

    public static string PhotoAlbumFolder()
    {
        string text = Path.Combine(storageDir, "PhotoAlbums");
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }

        return text;
    }

    public static string VideoFolder()
    {
        string text = Path.Combine(storageDir, "Videos");
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }

        return text;
    }

    public static string PostilFolder()
    {
        string text = Path.Combine(storageDir, "Postils");
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }

        return text;
    }

    public static string PhotoFrame()
    {
        string text = Path.Combine(storageDir, "PhotoFrame");
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }

        return text;
    }

    public static string PhotoFastFileTransfer()
    {
        string text = Path.Combine(storageDir, "FastFileTransfer");
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }

        return text;
    }

    public static string CacheImageDir()
    {
        string text = Path.Combine(rootDir, "Cache", "Images");
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }

        return text;
    }

    public static string CacheUpdateDir()
    {
        string text = Path.Combine(rootDir, "Cache", "Updates");
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }

        return text;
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
