// Stand-in for the MHLab PATCH asset's SettingsManager: the patcher's paths, addresses and launch settings.
namespace MHLab.PATCH.Settings
{
    public static class SettingsManager
    {
        public static string SELECTED_SOFTWARE = "";
        public static string PATCH_SOFTWARE = "";
        public static string PATCH_SOFTWARE_DIRECTORY = "";
        public static string DIRECTORY_TO_INSTALL = "";
        public static string APP_PATH = "";
        public static string LOGS_ERROR_PATH = "";

        public static string PATCHES_VERSIONS_FILE_DOWNLOAD_URL = "";
        public static string VERSIONS_FILE_DOWNLOAD_URL = "";
        public static string PATCHES_DOWNLOAD_URL = "";
        public static string BUILDS_DOWNLOAD_URL = "";
        public static string REPAIR_DOWNLOAD_URL = "";
        public static string REPAIR__INDEX_DOWNLOAD_URL = "";

        public static string LAUNCH_APP = "";
        public static string LAUNCH_ARG = "";
        public static string LAUNCH_COMMAND = "";
        public static bool USE_RAW_LAUNCH_ARG;
        public static string LAUNCHER_NAME = "";
        public static int PATCH_DOWNLOAD_RETRY_ATTEMPTS;

        public static bool ENABLE_FTP;
        public static string FTP_USERNAME = "";
        public static string FTP_PASSWORD = "";

        public static string PATCH_VERSION_PATH = "";
        public static string VERSION_FILE_LOCAL_PATH = "";

        /// <summary>
        /// Key of the encrypted "version" files; the same text as UpdateVersionText.ENCRYPTION_STRING,
        /// which reads those files too.
        /// </summary>
        internal const string VERSION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Rebuilds the settings derived from others: the launch command line from LAUNCH_ARG
        /// ("--LaunchArgs=" + argument) and the local version file under APP_PATH.
        /// </summary>
        public static void RegeneratePaths()
        {
            LAUNCH_COMMAND = "--LaunchArgs=" + LAUNCH_ARG;
            PATCH_VERSION_PATH = System.IO.Path.Combine(APP_PATH ?? "", "version");
            VERSION_FILE_LOCAL_PATH = PATCH_VERSION_PATH;
        }
    }
}
