// Stand-in for the Native Gallery plug-in: no gallery is shown. The user's pick is one line of the
// host's standard input (empty = cancelled); a path that names no file cannot be picked.
using System;
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public delegate void MediaPickCallback(string _path);

    public static void GetImageFromGallery(MediaPickCallback _callback, string _title = "", string _mime = "image/*")
    {
        _callback(Pick(_title, _mime));
    }

    public static void GetVideoFromGallery(MediaPickCallback _callback, string _title = "", string _mime = "video/*")
    {
        _callback(Pick(_title, _mime));
    }

    // Reads the host's pick; null when cancelled or when no such file exists.
    private static string Pick(string _title, string _mime)
    {
        Console.WriteLine(_title + " (" + _mime + "):");
        string path = Console.In.ReadLine()?.Trim();
        if (string.IsNullOrEmpty(path))
            return null;
        if (!File.Exists(path))
        {
            Debug.LogWarning("Gallery: " + path + " is not a file");
            return null;
        }
        return path;
    }
}
