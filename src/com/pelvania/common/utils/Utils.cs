using System;
using UnityEngine;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// The app's fixed names: local folders and files, the web server's address and endpoints,
    /// the encryption keys of the data files and a few limits.
    /// </summary>
    public static class Utils
    {
        // ---------------------------------------------------------------
        // Local folders and files (folders end with "/")
        // ---------------------------------------------------------------
        public static readonly string local_path = Application.persistentDataPath + "/";
        public static readonly string local_server = local_path + "LocalServer/";
        public static readonly string local_server_archive = local_server + "Archive/";
        public static readonly string pdf_path = local_path + "PDF/";
        // Recordings wait here until they are stored in the archive.
        public static readonly string audio_path = local_path + "Audio/";
        public static readonly string banners_path = local_path + "Banners/";

        // Bundled files in StreamingAssets, and where the bundled server zip is copied to.
        public static readonly string local_assets_path = Application.streamingAssetsPath + "/";
        public static readonly string local_server_assets = local_assets_path + "LocalServer.zip";
        public static readonly string local_server_zip = local_path + "LocalServer.zip";
        // Blank picture shown for audio items, which have no thumbnail.
        public static readonly string audio_thumbnail = local_assets_path + "audio_thumbnail.png";

        public const string project_json = "projects.json";     // legacy plain form
        public const string project_data = "projects.data";     // encrypted with the projs keys
        public const string archive_json = "archive.json";      // legacy plain form
        public const string archive_data = "archive.data";      // encrypted with the archive keys
        public const string code_data = "code.data";            // encrypted with the code keys
        public const string banners_json = "banners.json";

        // ---------------------------------------------------------------
        // Web server: the base address comes from the APP_SERVER_URL setting (e.g.
        // http://127.0.0.1:8642/ for the stand-in server); endpoints are relative names appended to it.
        // ---------------------------------------------------------------
        public static readonly string server = ServerAddress();
        public const string version_file = "version.txt";
        public const string url_validate_invitation = "validate_invitation";
        public const string url_register = "register";
        public const string url_validate_code = "validate_code";
        public const string url_recover_code = "recover_code";
        public const string url_release_code = "release_code";
        public static readonly string win_exe = server + "downloads/setup.exe";
        public static readonly string banners_url = server + "banners/" + banners_json;
        public static readonly string banners_img_url = server + "banners/";
        public static readonly string demo3D_server = server + "demo3D/";
        public static readonly string demo3D_list = demo3D_server + "demo3D.json";
        // Names the app to the server in every form it posts; not a secret.
        public const string hash = "classroom-arvr-app";

        // ---------------------------------------------------------------
        // Keys of the encrypted data files (AES-256 key, HMAC-SHA256 key), see Encryption.
        // ---------------------------------------------------------------
        public static readonly byte[] encryption_key_projs = Convert.FromBase64String("8Ega0Yuu42BOYfT0YNdZptIMR8U+RZ/HjL6kxOaa72Y=");
        public static readonly byte[] encryption_auth_projs = Convert.FromBase64String("/HeNdJ/Ro6KlwmC1eLWIcPs+3xqyFG8mPUDRRcythRU=");
        public static readonly byte[] encryption_key_archive = Convert.FromBase64String("CrhTti0rwCtL6gCiXAKoTWAQyhKOYJlJXg9AVdzHIAY=");
        public static readonly byte[] encryption_auth_archive = Convert.FromBase64String("2X7W/6TTthhS+dmvo7lfZ3q+ebP0WJkpYtGoHASiWHE=");
        public static readonly byte[] encryption_key_code = Convert.FromBase64String("6KWEIhoSAzJ8ygTM6X1zWOZelT/jZyFwYWu17r6rcsM=");
        public static readonly byte[] encryption_auth_code = Convert.FromBase64String("kNkKIdVK9HC+RIFw3TfOMg1bYhRO8VaS1yrUPjxJFAk=");

        // ---------------------------------------------------------------
        // Limits and session state
        // ---------------------------------------------------------------
        // Seconds a loading overlay or message window may stay before it is closed.
        public const float max_loading_time = 30f;
        // Projects allowed in this (beta) build.
        public const int inapp_maxProjects = 2;
        // A guest build previews but never saves; this build is not one.
        public const bool guest = false;
        // Set by CodeValidator once a code has been validated in this session.
        public static bool logged = false;

        // The setting names the server; without it there is no server to reach.
        private static string ServerAddress()
        {
            string url = Environment.GetEnvironmentVariable("APP_SERVER_URL") ?? "";
            return url == "" || url.EndsWith("/") ? url : url + "/";
        }
    }
}
