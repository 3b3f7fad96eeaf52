/*
 * Holds process-wide constants: the identifier App uses to name its single-instance mutex, the
 * per-user data folders under LocalApplicationData, and web addresses.
 */
using System;
using System.Reflection;

namespace SydeLix.MultiFamily
{
    class Global
    {
        public static string AppType = "sydelix";
        public static string ApplicationId = "BB2FF1D1-0707-4730-918A-2DAC83A8B31D";

        /// <summary>
        /// Built once when the class is first used; the path ends in a backslash.
        /// </summary>
        readonly public static string DATA_PATH_PREFIX = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SydeLix\\MultiFamily\\";
        readonly public static string UPDATE_PATH_PREFIX = $"{DATA_PATH_PREFIX}\\Update";
        public static bool IsDebug { get; private set; } = false;

        /// <summary>
        /// Read from the executing assembly's version on every access, not cached.
        /// </summary>
        public static string Version => $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";
        public static string AppTitle => Properties.Resources.AppTitle;
        public static string UrlUpdate => "http://vendor.example/mms/update_detail/index.php";
        public static string UrlHelp => "http://vendor.example/mms/help";
        public static string UrlService => "http://vendor.example/mms/service";
    }
}
