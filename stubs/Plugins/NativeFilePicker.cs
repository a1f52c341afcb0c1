// Stand-in for the Native File Picker plug-in: no picker is shown. The user's pick is one line of
// the host's standard input (empty = cancelled); a path that names no file cannot be picked.
using System;
using System.IO;
using UnityEngine;

public static class NativeFilePicker
{
    public delegate void FilePickedCallback(string _path);

    public static void PickFile(FilePickedCallback _callback, string[] _allowedFileTypes)
    {
        Console.WriteLine("Pick a file (" + string.Join(" ", _allowedFileTypes) + "):");
        string path = Console.In.ReadLine()?.Trim();
        if (string.IsNullOrEmpty(path))
        {
            path = null;
        }
        else if (!File.Exists(path))
        {
            Debug.LogWarning("File picker: " + path + " is not a file");
            path = null;
        }
        _callback(path);
    }
}
