using System;
using System.Globalization;
using Microsoft.Win32;

namespace PelvaNia.Utils
{
    /// <summary>
    /// The web addresses the application and the plugins open, and the product's build and model
    /// information. Every address is built on the RedirectURL setting with the page type and the user's language.
    /// </summary>
    public static class Functions
    {
        private const string ProductKeyName = @"SOFTWARE\Valletra\ValletraCentral50";

        /// <summary>
        /// The address of a redirect page, e.g. "Purchase", "Feedback" or "Support".
        /// </summary>
        public static string CreateRedirectURL(string redirectParam)
        {
            return BuildURL("type=" + Uri.EscapeDataString(redirectParam));
        }

        /// <summary>
        /// The "learn more" page of a grayed task (redirectParam is its tpid) in a category.
        /// </summary>
        public static string CreateLearnMoreURL(string CategoryType, string redirectParam)
        {
            return BuildURL("type=LearnMore&category=" + Uri.EscapeDataString(CategoryType) + "&tpid=" + Uri.EscapeDataString(redirectParam));
        }

        /// <summary>
        /// The address the gray plugin configuration is downloaded from; redirectParam is its version.
        /// </summary>
        public static string CreateDownloadXmlURL(string redirectParam)
        {
            return BuildURL("type=DownloadConfig&ver=" + Uri.EscapeDataString(redirectParam));
        }

        private static string BuildURL(string query)
        {
            return String.Format("{0}?{1}&lang={2}", Properties.Settings.Default.RedirectURL, query, CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName);
        }

        /// <summary>
        /// The computer's model name from its BIOS, or "none" when it is not known.
        /// </summary>
        public static string GetModelName()
        {
            string model = Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", null) as string;
            return String.IsNullOrEmpty(model) ? "none" : model;
        }

        /// <summary>
        /// UEIP is opt-in: on only when the installer set Preference\EnableUEIP to 1 under HKLM.
        /// </summary>
        public static bool GetDefaultEnableUEIP()
        {
            object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ProductKeyName + @"\Preference", "EnableUEIP", null);
            return (value is int) && ((int)value == 1);
        }

        // The build information the installer writes under the product key; empty when absent.
        public static string BuildNumber
        {
            get { return GetProductValue("BuildNumber"); }
        }

        public static string BuildTLA
        {
            get { return GetProductValue("BuildTLA"); }
        }

        public static string SuiteBuildNumber
        {
            get { return GetProductValue("SuiteBuildNumber"); }
        }

        public static string SuiteBuildTLA
        {
            get { return GetProductValue("SuiteBuildTLA"); }
        }

        public static string SuiteBuildVersion
        {
            get { return GetProductValue("SuiteBuildVersion"); }
        }

        private static string GetProductValue(string name)
        {
            string value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ProductKeyName, name, null) as string;
            return value ?? String.Empty;
        }
    }
}
