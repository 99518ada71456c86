/*
 * Public static fields describe the running program; folder name, assembly version and machine
 * name are read once at class initialization, while IsTesting and PharmacyName keep their defaults
 * until assigned.
 */
namespace GlobalData
{
    using System;
    using System.IO;

    /// <summary>
    /// What the running program is
    /// </summary>
    public static class GlobalVariables
    {
        public static bool IsTesting = false;

        public static string PharmacyName = "";

        public static string ApplicationFolderName = Path.GetFileName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));

        public static string ApplicationVersion = typeof(GlobalVariables).Assembly.GetName().Version.ToString();

        public static string ComputerName = Environment.MachineName;
    }
}
