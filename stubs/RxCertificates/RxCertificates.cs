// Stand-in for the licensing library (RxCertificates): the product's licence, trial, registration and
// update checks. No licence exists here, so CheckPermissionToLaunch never grants a launch and the
// application stops at its licence gate. The other members answer from this machine: the UI culture,
// the product name of the entry assembly, empty keys; registration and update checks do nothing.
using System;
using System.Globalization;
using System.Reflection;

namespace PelvaNia.Framework
{
    public static class RxCertificates
    {
        /// <summary>
        /// Verdict of the licence check. Only NoException and TrialLaunch let the application start.
        /// </summary>
        public enum LaunchException
        {
            NoException,
            TrialLaunch,
            TrialExpired,
            TrialTimeLockDetected,
            LicenseNotFound
        }

        /// <summary>
        /// There is no licence to find, so the answer is always LicenseNotFound. The update check
        /// that may go with it does nothing.
        /// </summary>
        public static LaunchException CheckPermissionToLaunch(bool checkForUpdates)
        {
            if (checkForUpdates)
            {
                CheckForUpdates(true);
            }
            return LaunchException.LicenseNotFound;
        }

        /// <summary>
        /// The LCID of the current user interface culture.
        /// </summary>
        public static ushort GetUserLanguage()
        {
            return (ushort)CultureInfo.CurrentUICulture.LCID;
        }

        /// <summary>
        /// The product name of the entry assembly, or its name when it has none.
        /// </summary>
        public static string ProductName
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyProductAttribute));
                return (product != null && !String.IsNullOrEmpty(product.Product)) ? product.Product : entry.GetName().Name;
            }
        }

        public static string ThreeLetterWinLangName
        {
            get { return CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName; }
        }

        // Serial numbers come with a licence; there is none.
        public static string CDKey
        {
            get { return String.Empty; }
        }

        public static string SuiteCDKey
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Registered only with a serial number.
        /// </summary>
        public static bool Registered
        {
            get { return !String.IsNullOrEmpty(CDKey) || !String.IsNullOrEmpty(SuiteCDKey); }
        }

        // The features below are granted by a licence; without one they are off.
        public static bool ShowOnlineCategory
        {
            get { return Registered; }
        }

        public static bool GraceNoteMusicInformation
        {
            get { return Registered; }
        }

        public static bool UpdateManagerEnabled
        {
            get { return Registered; }
        }

        public static bool ShowFeedBack
        {
            get { return Registered; }
        }

        public static bool ShowUEIP
        {
            get { return Registered; }
        }

        /// <summary>
        /// Offline when this machine has no network connection.
        /// </summary>
        public static bool ForceOffline
        {
            get { return !System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// Shutdown blocking stays allowed.
        /// </summary>
        public static bool ForceShutdown
        {
            get { return false; }
        }

        /// <summary>
        /// Online registration is not available here; nothing happens.
        /// </summary>
        public static void Register(bool showUI)
        {
        }

        /// <summary>
        /// The online update check is not available here; nothing happens.
        /// </summary>
        public static void CheckForUpdates(bool silent)
        {
        }
    }
}
