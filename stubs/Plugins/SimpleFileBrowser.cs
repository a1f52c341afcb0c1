// Stand-in for the Simple File Browser plug-in (the app's copy, whose dialogs take two more
// captions: cancel and pick-folder). No dialog is drawn: the user's pick is one line of the host's
// standard input (empty = cancel), taken only when it names an existing file whose extension is in
// the current filter.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public delegate void OnSuccess(string[] _paths);
        public delegate void OnCancel();

        public enum PickMode { Files }

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;

            public Filter(string _name, params string[] _extensions)
            {
                name = _name;
                extensions = Array.ConvertAll(_extensions, _ext => _ext.ToLowerInvariant());
            }
        }

        // Outcome of the last dialog: Result holds the picked path when Success.
        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        private static Filter[] filters = new Filter[0];
        // Index of the filter in use; -1 is "all files".
        private static int currentFilter = -1;

        public static void SetFilters(bool _showAllFilesFilter, params Filter[] _filters)
        {
            filters = _filters ?? new Filter[0];
            currentFilter = _showAllFilesFilter || filters.Length == 0 ? -1 : 0;
        }

        // Makes the filter holding that extension the current one; false when none holds it.
        public static bool SetDefaultFilter(string _defaultFilter)
        {
            for (int i = 0; i < filters.Length; i++)
            {
                if (Array.IndexOf(filters[i].extensions, _defaultFilter.ToLowerInvariant()) >= 0)
                {
                    currentFilter = i;
                    return true;
                }
            }
            return false;
        }

        public static bool ShowLoadDialog(OnSuccess _onSuccess, OnCancel _onCancel, PickMode _pickMode, bool _allowMultiSelection,
            string _initialPath, string _initialFilename, string _title, string _loadButtonText, string _cancelButtonText, string _pickFolderText)
        {
            string path = Pick(_title);
            Success = path != null;
            Result = Success ? new string[] { path } : null;
            if (Success)
                _onSuccess?.Invoke(Result);
            else
                _onCancel?.Invoke();
            return true;
        }

        // Coroutine form: when it ends, Success and Result hold the pick.
        public static IEnumerator WaitForLoadDialog(PickMode _pickMode, bool _allowMultiSelection, string _initialPath, string _initialFilename,
            string _title, string _loadButtonText, string _cancelButtonText, string _pickFolderText)
        {
            ShowLoadDialog(null, null, _pickMode, _allowMultiSelection, _initialPath, _initialFilename, _title, _loadButtonText, _cancelButtonText, _pickFolderText);
            yield break;
        }

        // Reads the host's pick; null when cancelled or when the file would not be listed.
        private static string Pick(string _title)
        {
            string[] extensions = currentFilter < 0 ? null : filters[currentFilter].extensions;
            Console.WriteLine(_title + (extensions == null ? "" : " (" + string.Join(" ", extensions) + ")") + ":");
            string path = Console.In.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path))
                return null;
            if (!File.Exists(path) || (extensions != null && Array.IndexOf(extensions, Path.GetExtension(path).ToLowerInvariant()) < 0))
            {
                Debug.LogWarning("File browser: " + path + " is not a file of the current filter");
                return null;
            }
            return path;
        }
    }
}
