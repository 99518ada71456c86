namespace GARLADOR.DAL
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes the errors of the program to Errorlog.txt beside it
    /// </summary>
    public static class Errorlog
    {
        /// <summary>
        /// Appends one dated line with the error
        /// </summary>
        /// <param name="module"></param>
        /// <param name="function"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <param name="isTesting"></param>
        /// <param name="pharmacyName"></param>
        /// <param name="application"></param>
        public static void WriteError(string module, string function, string message, Exception ex, bool isTesting, string pharmacyName, string application)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "Errorlog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + module + " | " + function + " | " + message + " | " + ex.GetType().FullName + " | testing: " + isTesting + " | " + pharmacyName + " | " + application + Environment.NewLine);
        }
    }
}
