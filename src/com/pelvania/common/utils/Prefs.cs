namespace com.pelvania.common.utils
{
    /// <summary>
    /// Names of the PlayerPrefs keys the app keeps.
    /// </summary>
    public static class Prefs
    {
        public const string PPrefs_version428 = "version428";             // int: 4.2.8 first seen
        public const string PPrefs_multimedia = "multimedia";             // int: 1 = intro message not shown again
        public const string PPrefs_betaMaxProjects = "betaMaxProjects";   // int: 1 = beta message not shown again
        public const string PPrefs_hideDemoModels = "hideDemoModels";     // int: 1 = demo models hidden
        public const string PPrefs_starterKit = "starterKit";             // string: downloaded kits, "//" between names
        public const string PPrefs_AppVersion4 = "AppVersion4";           // float: 4 once the version-4 corrections ran
        public const string PPrefs_modelTypes = "modelTypes";             // int: 1 = model format reminder not shown again
        public const string PPrefs_pdfsToDelete = "pdfsToDelete";         // string: PDFs to delete later, ";;" after each
    }
}
