// Stand-in for the lzip zip plug-in (native zip library for Unity): the calls src makes, handed on
// to System.IO.Compression; not the plug-in.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

public static class lzip
{
    private static Encoding encoding = Encoding.UTF8;

    /// <summary>
    /// Code page of the entry names, e.g. 65001 for UTF-8.
    /// </summary>
    public static void setEncoding(int _codePage)
    {
        encoding = Encoding.GetEncoding(_codePage);
    }

    /// <summary>
    /// Extracts every entry of _zipArchive under _outPath, overwriting files; _progress[0] counts
    /// the zip's entries once extracted. Returns 1 on success, -1 on failure.
    /// </summary>
    public static int decompress_File(string _zipArchive, string _outPath, int[] _progress)
    {
        try
        {
            ZipFile.ExtractToDirectory(_zipArchive, _outPath, encoding, true);
            if (_progress != null && _progress.Length > 0)
            {
                using (ZipArchive archive = ZipFile.OpenRead(_zipArchive))
                {
                    _progress[0] = archive.Entries.Count;
                }
            }
            return 1;
        }
        catch (Exception _error)
        {
            Console.Error.WriteLine("lzip: " + _error.Message);
            return -1;
        }
    }
}
