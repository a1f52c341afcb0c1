// Stand-in for the 3D model importer plug-in: the model file is not parsed. Loading makes an empty
// GameObject named after the file, as long as the file exists and can be read.
using System;
using System.IO;
using UnityEngine;

public static class ModelLoader
{
    /// <summary>
    /// The model's root object, or null when the file cannot be read.
    /// </summary>
    public static GameObject Load(string _path)
    {
        try
        {
            File.ReadAllBytes(_path);
        }
        catch (Exception e)
        {
            Debug.LogError("Model loader: " + e.Message);
            return null;
        }
        return new GameObject(Path.GetFileName(_path));
    }
}
