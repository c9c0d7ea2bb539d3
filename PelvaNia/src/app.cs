/*
 * Starts a single-instance WPF desktop application and runs its startup sequence. Main claims a
 * named mutex. If another process already holds it, that instance's main window is restored and
 * brought forward and this process returns; otherwise an unmanaged splash opens and App is
 * constructed and run. App's constructor suppresses critical-error dialogs, merges style
 * dictionaries and picks the UI culture. OnStartup then checks launch permission, swaps the
 * unmanaged splash for a WPF one, seeds first-run settings, loads plugins from a standalone
 * definition or by discovery, starts services in two phases around showing the main window, and
 * routes command-line arguments. State is shared through Settings.Default and PluginMgr.Current
 * and is saved on exit.
 */
using Microsoft.Win32;
using Valletra.PluginFramework;
using Valletra.WPF.Windows;
using Valletra.WPF.Windows.Interop;
using PelvaNia.Framework;
using PelvaNia.Properties;
using PelvaNia.Utils;
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace PelvaNia
{
    /// <summary>
    /// Application object whose ReadOnlySettings are registered with the plugin manager by
    /// InitializeAppSettings.
    /// </summary>
    public class App : Valletra.WPF.Windows.ApplicationBase, IReadOnlySettingsProvider
    {
        /// <summary>
        /// Passed to SetErrorMode so Windows fails a call that would raise a critical-error dialog
        /// instead of showing that dialog.
        /// </summary>
        const int SEM_FAILCRITICALERRORS = 1;
        [DllImport("kernel32.dll")]
        public static extern Int32 SetErrorMode(Int32 nMode);
        /// <summary>
        /// Error mode in force before the constructor changed it; the finalizer passes it back to
        /// SetErrorMode.
        /// </summary>
        int _nPreMode;
        /// <summary>
        /// Construction time; the startup trace lines report seconds elapsed from it.
        /// </summary>
        DateTime _StartTime;

        public App()
        {
            // SetErrorMode returns the previous mode, which is kept here for restoring later.
            _nPreMode = SetErrorMode(SEM_FAILCRITICALERRORS);

            _StartTime = DateTime.Now;
            UTrace.TraceOut.Info("{0} Entering App constructor", _StartTime);
            // In explicit shutdown mode, closing the splash or the main window does not end the
            // application. It runs until Shutdown is called, as the permission-check failures in
            // OnStartup do.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed since app contructor called", (DateTime.Now - _StartTime).TotalSeconds));
            UTrace.TraceOut.Info("{0} Loading PluginMgr.xaml", DateTime.Now);
            // The dictionaries are merged in this order. In WPF, when two merged dictionaries
            // define the same key, the one added later wins, so the two common style dictionaries
            // loaded next take precedence over this one.
            Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("PluginMgr.xaml", UriKind.Relative)) as ResourceDictionary);
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed since app contructor called", (DateTime.Now - _StartTime).TotalSeconds));
            UTrace.TraceOut.Info("{0} Loading WindowStyles.xaml", DateTime.Now);
            Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("/RxCommonStyles;component/WindowStyles.xaml", UriKind.Relative)) as ResourceDictionary);
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed since app contructor called", (DateTime.Now - _StartTime).TotalSeconds));
            UTrace.TraceOut.Info("{0} Loading ValletraCentralStyles.xaml", DateTime.Now);
            Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("/RxCommonStyles;component/ValletraCentralStyles.xaml", UriKind.Relative)) as ResourceDictionary);
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed since app contructor called", (DateTime.Now - _StartTime).TotalSeconds));

            #region Set culture for setup Launch
            UTrace.TraceOut.Info("{0} Checking for Culture in registry", DateTime.Now);

            // Get culture info from registry and set culture as such.

            string strCulture = null;

            // The returned language code is matched against fixed values, each mapped to a culture
            // name. Codes listed without a culture, and any code not listed at all, leave
            // strCulture null.
            ushort lcid = RxCertificates.GetUserLanguage();
            switch (lcid)
            {
                case 0x409:
                    strCulture = "en-us";
                    break;
                case 0x406:
                    strCulture = "da-DK";
                    break;
                case 0x414:
                    strCulture = "nb-NO";
                    break;
                case 0x41D:
                    strCulture = "sv-SE";
                    break;
                case 0x415:
                    strCulture = "pl-PL";
                    break;
                case 0x419:
                    strCulture = "ru-RU";
                    break;
                case 0x410:
                    strCulture = "it-IT";
                    break;
                case 0x407:
                    strCulture = "de-DE";
                    break;
                case 0x0C0A:
                    strCulture = "es-ES";
                    break;
                case 0x040C:
                    strCulture = "fr-fr";
                    break;
                case 0x411:
                    strCulture = "ja-JP";
                    break;
                case 0x413:
                    strCulture = "nl-NL";
                    break;
                case 0x416:
                    strCulture = "pt-BR";
                    break;
                case 0x412:
                    strCulture = "ko-KR";
                    break;
                case 0x0804:
                    strCulture = "zh-CN";
                    break;
                case 0x0404:
                    strCulture = "zh-TW";
                    break;
                case 0x405:
                case 0x408:
                case 0x40A:
                case 0x40B:
                case 0x40D:
                case 0x40E:
                case 0x40F:
                case 0x417:
                case 0x418:
                case 0x41A:
                case 0x41B:
                case 0x41C:
                    // the above cases imply a language we do not support.
                    break;
            }
            UTrace.TraceOut.Info("Current culture information... {0}", strCulture);
            // Only a mapped code changes anything. For example, a code mapped to "ja-JP" makes
            // resources load in that culture, while a null culture keeps the system default.
            if (!String.IsNullOrEmpty(strCulture))
            {
                CultureInfo ci = new CultureInfo(strCulture);
                UTrace.TraceOut.Info("Setting thread culture to {0}", ci.EnglishName);
                // Only the UI culture is set. Resource lookup follows it, while number and date
                // formatting stay with the thread's existing CurrentCulture.
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            }
            UTrace.TraceOut.Info("{0} Leaving App constructor", DateTime.Now);
            #endregion

        }
        /// <summary>
        /// Runs when the garbage collector finalizes the App object. It releases the
        /// single-instance mutex and restores the saved error mode.
        /// </summary>
        ~App()
        {
            UTrace.TraceOut.Info("{0} Releasing Running Mutex", DateTime.Now);
            AppMain.ReleaseRunningMutex();
            SetErrorMode(_nPreMode);// set back to default mode
        }
        /// <summary>
        /// Attached to the plugin manager in OnStartup, so plugins build links and read the model
        /// name through the Functions helpers.
        /// </summary>
        string App_OnCreateLearnMoreURL(string CategoryType, string redirectParam)
        {
            return Functions.CreateLearnMoreURL(CategoryType, redirectParam);
        }
        string App_OnCreateDownloadxmlURL(string redirectParam)
        {
            return Functions.CreateDownloadXmlURL(redirectParam);
        }
        string App_OnGetModelName()
        {
            return Functions.GetModelName();
        }
        /// <summary>
        /// Runs in a fixed order: permission check, splash, first-launch settings, plugin loading,
        /// first service phase, main window and navigation, IPC server channel, show, second
        /// service phase, then deferred file arguments. Every failed permission check shuts down
        /// before any window is created.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            UTrace.TraceOut.Info("{0} Calling base.OnStartup", DateTime.Now);
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed since app contructor called", (DateTime.Now - _StartTime).TotalSeconds));
            base.OnStartup(e);

            UTrace.TraceOut.Info("{0} Entering OnStartup", DateTime.Now);
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed since app contructor called", (DateTime.Now - _StartTime).TotalSeconds));

            #region check certificate to see if we are allowed to launch
            try
            {
                // Receives the check-for-updates setting. Only the NoException and TrialLaunch
                // results let startup continue.
                RxCertificates.LaunchException rvalue = RxCertificates.CheckPermissionToLaunch(Settings.Default.CheckForUpdatesOnLaunch);
                UTrace.TraceOut.Info(string.Format("CheckPermissionToLaunch returned LaunchException.{0}.", rvalue.ToString()));
                switch (rvalue)
                {
                    case RxCertificates.LaunchException.TrialExpired:
                        UTrace.TraceOut.Error("Product has Expired");
                        PromptUserToBuy();
                        this.Shutdown();
                        return;
                    // TrialTimeLockDetected shares the default branch, so it and every unlisted
                    // result shut down without a prompt. Only TrialExpired offers the purchase
                    // prompt first.
                    case RxCertificates.LaunchException.TrialTimeLockDetected:
                    default:
                        UTrace.TraceOut.Error("No permission to launch, exiting.");
                        this.Shutdown();
                        return;
                    case RxCertificates.LaunchException.NoException:
                    case RxCertificates.LaunchException.TrialLaunch:
                        break;
                }
            }
            catch (Exception exc)
            {
                UTrace.TraceOut.Error(exc);
                // Both the exception and its inner exception are logged before shutting down.
                if (exc.InnerException != null)
                {
                    UTrace.TraceOut.Error(exc.InnerException);
                }
                UTrace.TraceOut.Error("RxCertificates threw an exception, exiting.");
                this.Shutdown();
                return;
            }
            #endregion

            #region Show Splash
            UTrace.TraceOut.Info("{0} Create Splash Window", DateTime.Now);
            // The WPF splash is shown before the unmanaged one opened in Main is closed, so a
            // splash stays on screen throughout.
            SplashWindow splash = new SplashWindow();
            UTrace.TraceOut.Info("{0} Splash window show", DateTime.Now);
            splash.Show();
            UTrace.TraceOut.Info("{0} Unmanagedsplash close", DateTime.Now);
            AppMain.CloseUnmanagedSplashScreen();
            #endregion

            //Initialize IsFirstLaunch flag
            Settings.Default.IsFirstLaunch = String.IsNullOrEmpty(Settings.Default.FirstLaunchDate);

            //Set default UEIP settings
            if (Settings.Default.IsFirstLaunch)
            {
                // Only on a first launch is the UEIP choice set to the default from Functions;
                // later launches keep the stored choice.
                Settings.Default.EnableUEIP = Functions.GetDefaultEnableUEIP();
            }

            //Create UserToken GUID, if necessary
            if (string.IsNullOrEmpty(Settings.Default.UEIP_GUID))
            {
                // A new random GUID is created once and saved immediately; later launches reuse
                // the stored one.
                Settings.Default.UEIP_GUID = Guid.NewGuid().ToString();
                Settings.Default.Save();
                UTrace.TraceOut.Info("Generated new User UEIP GUID: {0}", Settings.Default.UEIP_GUID);
            }
            else
            {
                UTrace.TraceOut.Info("Found User UEIP GUID: {0}", Settings.Default.UEIP_GUID);
            }
            // Saves the UEIP choice even when the GUID already existed.
            Settings.Default.Save();

            // create first launch date
            if (String.IsNullOrEmpty(Settings.Default.FirstLaunchDate))
            {
                // Written only after IsFirstLaunch was computed from this date being empty, so
                // this run still counts as a first launch, including in InitializePlugins. Later
                // runs find the date and get false.
                Settings.Default.FirstLaunchDate = DateTime.Now.ToString();
                Settings.Default.Save();
                UTrace.TraceOut.Info("Generated new first launch TimeStamp: {0}", Settings.Default.FirstLaunchDate.ToString());
            }

            DateTime dtAppSettings = DateTime.Now;
            UTrace.TraceOut.Info("{0} Initialize App Settings", dtAppSettings);
            // Registers the application's read-only settings with the plugin manager before any
            // plugin is loaded.
            InitializeAppSettings();
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed initializing App Settings", (DateTime.Now - dtAppSettings).TotalSeconds));

            #region Initialize Plugins
            DateTime dtPlugins = DateTime.Now;
            UTrace.TraceOut.Info("{0} Initialize Plugins", dtPlugins);

            // Sets the registry location and the folder next to the executable that the plugin
            // manager loads from. InitializeStandalonePlugin and the assembly resolver both read
            // PluginDirectory, so it must be set first.
            PluginMgr.Current.PluginRegistryKey = @"Software\Valletra\ValletraCentral50\Plugins";
            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            PluginMgr.Current.PluginDirectory = System.IO.Path.Combine(path, "Plugins");
            // The plugins reference each other (e.g. RcBurnSupport): every such reference gets the one
            // copy the framework loads from the plugin folder.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // if we find a standalone.xml then we need to load the plugin(s) it defined and configure ourselves accordingly
            StandalonePluginDefinition spd = FindStandalonePluginDefinition();
            // Becomes true only when the standalone definition loaded its main plugin; otherwise
            // normal plugin discovery runs below.
            bool bInitialized = false;
            if (spd.IsValid)
            {
                bInitialized = InitializeStandalonePlugin(spd);
            }
            // Attached whichever loading path was taken.
            PluginMgr.Current.OnCreateLearnmoreURL += new PluginMgr.CreateLearnMoreURLDelegate(App_OnCreateLearnMoreURL);
            PluginMgr.Current.OnCreateDownloadXmlURL += new PluginMgr.CreateURLDelegate(App_OnCreateDownloadxmlURL);
            PluginMgr.Current.OnGetModelName += new PluginMgr.GetModelName(App_OnGetModelName);
            if (!bInitialized)
            {
                // Discovery runs only when standalone loading did not succeed. Plugins already
                // added by a partial standalone load stay registered.
                InitializePlugins();
            }
            // The application's own tasks: the menu tasks, the category guide pages and the general options.
            PluginMgr.Current.AddPlugin(new AppPlugin());
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed initializing Plugins.", (DateTime.Now - dtPlugins).TotalSeconds));
            #endregion

            #region Start Plugin Services
            DateTime dtStartupServices = DateTime.Now;
            UTrace.TraceOut.Info("{0} Startup Plugin Services (AtStartup) ", dtStartupServices);
            // The first service phase runs before the main window exists; the AfterStartup phase
            // follows once the window is shown.
            PluginMgr.Current.StartupServices(StartupKind.AtStartup);
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed starting services.", (DateTime.Now - dtStartupServices).TotalSeconds));
            #endregion

            #region MainWindow
            UTrace.TraceOut.Info("{0} Create Main Window ", DateTime.Now);
            MainWindow mainWindow = new MainWindow();
            // Assigning MainWindow makes Application.Current.MainWindow this window, which the
            // casts below and ProcessCommandLine rely on.
            MainWindow = mainWindow;

            bool bRunCmdLineProcess = false;
            // Standalone mode navigates straight to the definition's task and does not look at
            // command-line arguments.
            if (bInitialized)
            {
                (Application.Current.MainWindow as MainWindow).StandaloneModeShowMenu = spd.ShowMenu;
                (Application.Current.MainWindow as MainWindow).StandaloneMode = true;
                (Application.Current.MainWindow as MainWindow).Navigate(spd.TaskKey);
            }
            else
            {
                // A file argument is handled only after the window is shown and the splash is
                // closed, over the startup page shown here. A launch argument is handled here. If
                // neither applies or navigation fails, the saved startup page is used, or Home.
                bRunCmdLineProcess = CheckCommandLineFilesOnly(e.Args);
                // When a file argument is present, the short-circuit skips ProcessCommandLine
                // here. With "launch X" alone, X is navigated to, and the startup page is used if
                // that fails. With "launch X" plus a file, the startup page shows now, and the
                // deferred call later navigates to X, since launch is checked first there.
                if (bRunCmdLineProcess || !ProcessCommandLine(e.Args))
                {
                    string startupKey = Settings.Default.StartupKey;
                    if (!String.IsNullOrEmpty(startupKey))
                    {
                        //Navigate to startup page
                        (Application.Current.MainWindow as MainWindow).Navigate(startupKey);
                    }
                    else
                    {
                        //Navigate to home page
                        (Application.Current.MainWindow as MainWindow).Navigate("Home");
                    }
                }
            }
            // Opened before the window is shown. A second instance started with arguments opens
            // the client side in SetAlreadyRunningRcFxForeground.
            RcInterProcessCommunication.OpenServerChannel();
            UTrace.TraceOut.Info("{0} Show Main Window", DateTime.Now);
            mainWindow.Show();

            // Maximizes after Show when the saved setting asks for it.
            if (Settings.Default.WindowMaxSize)
            {
                mainWindow.WindowState = System.Windows.WindowState.Maximized;
            }
            UTrace.TraceOut.Info("{0} Close splash", DateTime.Now);
            splash.Close();
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed starting up", (DateTime.Now - _StartTime).TotalSeconds));
            #endregion

            #region Start services
            dtStartupServices = DateTime.Now;
            UTrace.TraceOut.Info("{0} Startup Plugin Services (AfterStartup)", dtStartupServices);
            PluginMgr.Current.StartupServices(StartupKind.AfterStartup);
            UTrace.TraceOut.Info(String.Format("{0} seconds elapsed Startup Plugin Services (AfterStartup)", (DateTime.Now - dtStartupServices).TotalSeconds));

            if (bRunCmdLineProcess)
            {
                // The file argument is handled only now, after the window is visible and the
                // splash is closed.
                ProcessCommandLine(e.Args);
            }
            #endregion

            // Added last, after both service phases.
            mainWindow._NWMenu.AddDriveListMenuItem();
        }
        /// <summary>
        /// Plugin settings are saved before the application's own; the method always reports
        /// success.
        /// </summary>
        public override bool SaveSettings()
        {
            PluginMgr.Current.SaveSettings();
            Settings.Default.Save();
            return true;
        }
        /// <summary>
        /// Reloads in the same order as SaveSettings, then overrides the online-category setting.
        /// It is forced false when the certificate hides the category or the plugin manager
        /// disables online; otherwise it is taken from the registry.
        /// </summary>
        public override bool ReloadSettings()
        {
            PluginMgr.Current.ReloadSettings();
            Settings.Default.Reload();

            if ((!RxCertificates.ShowOnlineCategory) || PluginMgr.Current.VLPDisableOnline)
            {
                Settings.Default.EnableOnlineCategory = false;
            }
            else
            {
                LoadOnlineCategorySettingFromRegistry();
            }

            return true;
        }

        /// <summary>
        /// The per-user registry value takes precedence. The machine-wide value is read only when
        /// the per-user key or value is missing. Example: stored true, no per-user value and a
        /// machine value of 0 gives false, which is then saved.
        /// </summary>
        private static void LoadOnlineCategorySettingFromRegistry()
        {
            bool bEnableOnlineCategory = Settings.Default.EnableOnlineCategory;

            try
            {
                object setting = null;
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Valletra\ValletraCentral50\Preference");
                if (key != null)
                {
                    setting = key.GetValue("EnableOnlineCategory");
                    // An integer 1 means true and any other integer means false. A value of
                    // another type still leaves setting non-null, so the stored choice is kept and
                    // the machine-wide value is not read.
                    if ((setting != null) && (setting is int))
                    {
                        bEnableOnlineCategory = ((int)setting == 1 ? true : false);
                        UTrace.TraceOut.Info("Found HKCU EnableOnlineCategory value of {0}", bEnableOnlineCategory);
                    }
                    key.Close();
                }

                if (setting == null)
                {
                    // check for group policy setting
                    bEnableOnlineCategory = GetDefaultOnlineCategorySettingFromRegistry(bEnableOnlineCategory);
                }
            }
            catch (Exception exc)
            {
                // Failures are logged, and whatever value was found so far is still applied below.
                UTrace.TraceOut.Error(exc);
            }

            // Saves only when the registry changed the value.
            if (bEnableOnlineCategory != Settings.Default.EnableOnlineCategory)
            {
                UTrace.TraceOut.Info("Overriding EnableOnlineCategory value with registry value of {0}", bEnableOnlineCategory);
                Settings.Default.EnableOnlineCategory = bEnableOnlineCategory;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Returns defaultValue unless the machine-wide key holds an integer value; then 1 gives
        /// true and any other integer gives false. Errors are logged and also yield defaultValue.
        /// </summary>
        internal static bool GetDefaultOnlineCategorySettingFromRegistry(bool defaultValue)
        {
            bool bEnableOnlineCategory = defaultValue;

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Valletra\ValletraCentral50\Preference");
                UTrace.TraceOut.Info("checking HKLM EnableOnlineCategory value.");
                if (key != null)
                {
                    object setting = key.GetValue("EnableOnlineCategory");
                    if ((setting != null) && (setting is int))
                    {
                        bEnableOnlineCategory = ((int)setting == 1 ? true : false);
                        UTrace.TraceOut.Info("Found HKLM EnableOnlineCategory value of {0},{0}", bEnableOnlineCategory, Settings.Default.EnableOnlineCategory);
                    }
                    key.Close();
                }
            }
            catch (Exception exc)
            {
                UTrace.TraceOut.Error(exc);
            }

            return bEnableOnlineCategory;
        }

        /// <summary>
        /// Resets every settings property to its declared default and reapplies the online-category
        /// rules. It then puts back the UEIP GUID, startup page and first-launch data, so the next
        /// start is not treated as a first launch. Settings are not saved here.
        /// </summary>
        public override bool RestoreDefaultSettings()
        {
            //Temporarily store user settings to be restored after we save defaults.
            string uuidToken = Settings.Default.UEIP_GUID;
            string startupkey = Settings.Default.StartupKey;
            bool isFirstLaunch = Settings.Default.IsFirstLaunch;
            string firstLaunchDate = Settings.Default.FirstLaunchDate;

            Type type = Settings.Default.GetType();
            if (type != null)
            {
                // Each settings property is matched to the public property of the same name. A
                // non-null default is read as a string and converted with the property type's
                // TypeConverter, a null default sets null, and a name with no matching property is
                // skipped.
                foreach (SettingsProperty property in Settings.Default.Properties)
                {
                    TypeConverter TypeConverter = TypeDescriptor.GetConverter(property.PropertyType);
                    PropertyInfo pi = type.GetProperty(property.Name);
                    if (pi != null)
                    {
                        if (property.DefaultValue == null)
                            pi.SetValue(Settings.Default, null, null);
                        else
                            pi.SetValue(Settings.Default, TypeConverter.ConvertFromString((string)property.DefaultValue), null);
                    }
                }
            }

            // Forced off as in ReloadSettings. Otherwise the online-category default that was just
            // reset serves as the fallback for this call.
            if ((!RxCertificates.ShowOnlineCategory) || PluginMgr.Current.VLPDisableOnline)
            {
                Settings.Default.EnableOnlineCategory = false;
            }
            else
            {
                Settings.Default.EnableOnlineCategory = PelvaNia.MainWindow.GetDefaultOnlineCategorySettingFromRegistry(Settings.Default.EnableOnlineCategory);
            }

            //Restore user settings.
            Settings.Default.UEIP_GUID = uuidToken;
            Settings.Default.StartupKey = startupkey;
            Settings.Default.IsFirstLaunch = isFirstLaunch;
            Settings.Default.FirstLaunchDate = firstLaunchDate;  
            // The UEIP choice is not restored. It is set to the default from Functions, and the
            // main window's SetupEnableUEIP is then called with false.
            Settings.Default.EnableUEIP = Functions.GetDefaultEnableUEIP();

            (this.MainWindow as MainWindow).SetupEnableUEIP(false);

            return true;
        }

        /// <summary>
        /// Services are stopped before settings are saved, then the base handler runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            UTrace.TraceOut.Info("Exiting Application");

            PluginMgr.Current.StopServices();
            SaveSettings();
            base.OnExit(e);
        }
        /// <summary>
        /// The definition file sits beside the executable; the returned object's IsValid reports
        /// whether it was usable.
        /// </summary>
        private StandalonePluginDefinition FindStandalonePluginDefinition()
        {
            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string filePath = System.IO.Path.Combine(path, "standalone.xml");
            return new StandalonePluginDefinition(filePath);
        }
        /// <summary>
        /// Returns true only when the plugin folder exists, the definition is valid, no existing
        /// dependency file fails to load, and the main assembly loads.
        /// </summary>
        private bool InitializeStandalonePlugin(StandalonePluginDefinition spd)
        {
            bool bInitialized = false;

            if (Directory.Exists(PluginMgr.Current.PluginDirectory))
            {
                if (spd.IsValid)
                {
                    UTrace.TraceOut.Info(string.Format("Starting application in Standalone mode"));
                    string filePath;
                    bool bLoaded = true; // require all plugins to be found

                    // load the dependencies first
                    foreach (string dependency in spd.Dependencies)
                    {
                        filePath = System.IO.Path.Combine(PluginMgr.Current.PluginDirectory, dependency);
                        // A dependency file that does not exist is skipped without changing
                        // bLoaded; only a file that exists but fails to load stops the loop. For
                        // example, a missing dependency A followed by a loadable dependency B
                        // still allows the main plugin to load.
                        if (File.Exists(filePath))
                        {
                            Plugin Dependency = Plugin.Load(filePath);
                            if (Dependency != null)
                            {
                                PluginMgr.Current.AddPlugin(Dependency);
                            }
                            else
                            {
                                bLoaded = false;
                                break; // abort if we can't find a dependency
                            }
                        }
                    }

                    // if the dependency load(s) fail(s) then fall back to normal startup (no need to load a plugin we will fail to function with)
                    if (bLoaded)
                    {
                        // load the assembly that represents our functionality
                        filePath = System.IO.Path.Combine(PluginMgr.Current.PluginDirectory, spd.Assembly);
                        if (File.Exists(filePath))
                        {
                            Plugin StandaloneFunctionality = Plugin.Load(filePath);
                            if (StandaloneFunctionality != null)
                            {
                                // Dependencies were added first, so they are registered before the
                                // plugin that uses them.
                                PluginMgr.Current.AddPlugin(StandaloneFunctionality);
                                bInitialized = true; // go standalone
                            }
                        }
                    }
                }
            }

            return bInitialized;
        }
        /// <summary>
        /// Answers a reference to a plugin with the assembly of that name already loaded, else
        /// loads it from the plugin folder the way the framework does.
        /// </summary>
        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only the simple name is compared, so a loaded assembly is returned whatever version,
            // culture or key the request names.
            string name = new AssemblyName(args.Name).Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == name)
                {
                    return assembly;
                }
            }
            string filePath = System.IO.Path.Combine(PluginMgr.Current.PluginDirectory, name + ".dll");
            // Returning null leaves the runtime's own load failure in place.
            return File.Exists(filePath) ? Assembly.LoadFile(filePath) : null;
        }
        void InitializePlugins()
        {
            // The second argument is true only on a first launch, as computed in OnStartup.
            PluginMgr.Current.FindPlugins(true, Settings.Default.IsFirstLaunch);
        }
        void InitializeAppSettings()
        {
            PluginMgr.Current.ReadOnlySettings.Add("RcAppSettings", ReadOnlySettings);
        }
        /// <summary>
        /// Each read builds a new ReadOnlySettings object.
        /// </summary>
        public IReadOnlySettings ReadOnlySettings
        {
            get
            {
                return new ReadOnlySettings();
            }
        }
        /// <summary>
        /// Shows a modal dialog; only a Yes answer opens the purchase redirect link through the
        /// shell.
        /// </summary>
        private void PromptUserToBuy()
        {
            MessageBoxWindow win = new MessageBoxWindow();
            win.Title = RxCertificates.ProductName;
            win.ButtonStyle = MessageBoxButton.YesNo;
            win.ImageStyle = MessageBoxImage.Asterisk;
            win.MessageText = PelvaNia.Properties.Resources.RcsTrialOverMsg;
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.ShowDialog();
            if (win.MessageBoxResult == MessageBoxResult.Yes)
            {
                Process.Start(Utils.Functions.CreateRedirectURL("Purchase"));
            }
        }

        /// <summary>
        /// Returns true whenever a file argument ("@") is present, even when a launch argument is
        /// also given.
        /// </summary>
        bool CheckCommandLineFilesOnly(string[] args)
        {
           bool retval = false;
           CmdLineParser parser = new CmdLineParser();
           parser.ProcessCommandLine(args);
           
            // now see if someone is trying to open a file
           if (parser["@"] != null)
           {
               retval = true;
           }

           return retval;
        }

        /// <summary>
        /// A launch argument takes precedence over a file argument, and only the first entry of
        /// either is used. Returns true when navigation to the task succeeds or a file was handed
        /// to the main window; an absent or empty list gives false. Requires
        /// Application.Current.MainWindow to be a MainWindow.
        /// </summary>
        public static bool ProcessCommandLine(string[] args)
        {
            bool bRetVal = false;

            // get command line arguments
            CmdLineParser parser = new CmdLineParser();
            parser.ProcessCommandLine(args);

            // look for the task request
            if (parser["launch"] != null)
            {
                // launch a specific task
                ArrayList tasks = (ArrayList)(parser["launch"]);
                if (tasks.Count > 0)
                {
                    string task = tasks[0] as string; //only launch one at a time for now
                    UTrace.TraceOut.Info("Attempting to navigate to command line arg {0}", task);
                    bRetVal = (Application.Current.MainWindow as MainWindow).Navigate(task);
                }
            }
            else if (parser["@"] != null)
            {
                ArrayList fileList = (ArrayList)(parser["@"]);
                if (fileList.Count > 0)
                {
                    string[] files = { fileList[0] as string }; // just get the first file

                    //<! RCEX specific command line processing
                    (Application.Current.MainWindow as MainWindow).HandleFiles(files);
                    bRetVal = true;
                }
            }

            return bRetVal;
        }
    }

    /// <summary>
    /// Holds the entry point and process-wide state: the single-instance mutex and the unmanaged
    /// splash screen.
    /// </summary>
    public static class AppMain
    {
        /// <summary>
        /// Show-window command that ShowWindow uses to restore a minimized window.
        /// </summary>
        const int SW_RESTORE = 9;
        const int SW_SHOW = 1;

        /// <summary>
        /// Held from Main until App's finalizer releases it.
        /// </summary>
        static Mutex RunningMutex;
        internal static void OpenUnmanagedSplashScreen()
        {
            _unmanagedSpashScreen = new UnmanagedSplashScreen();
            _unmanagedSpashScreen.Open();
        }
        internal static void CloseUnmanagedSplashScreen()
        {
            // The field is cleared after closing, so a second call does nothing.
            if (_unmanagedSpashScreen != null)
            {
                _unmanagedSpashScreen.Close();
                _unmanagedSpashScreen = null;
            }
        }

        /// <summary>
        /// WPF requires the entry thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        [DebuggerNonUserCode]
        public static void Main()
        {
            UTrace.TraceOut.Info(string.Format("{0} Checking for previous instance.", DateTime.Now));
            // A false result means another process already owns the named mutex.
            if (!RegisterRunningMutex())
            {
                SetAlreadyRunningRcFxForeground();
                return;
            }

            UTrace.TraceOut.Info(string.Format("{0} Showing unmanaged splash screen.", DateTime.Now));
            AppMain.OpenUnmanagedSplashScreen();
            StartApplication();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]   // Delay loading this method, otherwise we wont be able to find our custom Splash
        static void StartApplication()
        {
            App app = new App();
            app.Run();
        }
        /// <summary>
        /// Brings the first other process with the same name forward, restoring it first if it is
        /// minimized. If this launch has arguments beyond the program path, it also opens the
        /// client channel to the running instance's server channel.
        /// </summary>
        static void SetAlreadyRunningRcFxForeground()
        {
            Process current = Process.GetCurrentProcess();
            Process[] runningProcesses =
                Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            foreach (Process process in runningProcesses)
            {
                // Ignore ourself
                if (process.Id != current.Id)
                {
                    // Get the main window for the process
                    IntPtr hWnd = MainWindowFinder.MainWindow(process.Id);
                    if (Win32.IsIconic(hWnd)) // if it is iconic, bring it back noramlly
                    {
                        Win32.ShowWindow(hWnd, AppMain.SW_RESTORE);
                    }
                    Win32.SetForegroundWindow(hWnd);

                    int paramNum = 0;
                    // GetCommandLineArgs includes the program path, so a count above 1 means
                    // arguments were passed.
                    string[] saCommandLine = Environment.GetCommandLineArgs();
                    foreach (string paramText in saCommandLine)
                    {
                        paramNum++;
                    }
                    if (paramNum > 1)
                    {
                        RcInterProcessCommunication.OpenClientChannel();
                    }

                    // Only the first matching other process is handled.
                    break;
                }
            }
        }
        private static bool RegisterRunningMutex()
        {
            bool bAcquired = false;
            // The first argument requests initial ownership. bAcquired is true only when this call
            // created the mutex, and false when another process already has it.
            RunningMutex = new Mutex(true, "{37B021F9-4AE0-41C5-960C-EF657B4A7EC9}", out bAcquired);
            return bAcquired;
        }
        internal static void ReleaseRunningMutex()
        {
            // The field is cleared after closing, so repeated calls do nothing.
            if (RunningMutex != null)
            {
                RunningMutex.Close();
                RunningMutex = null;
            }
        }

        private static UnmanagedSplashScreen _unmanagedSpashScreen;

        #region class MainWindowFinder
        // http://stackoverflow.com/questions/17942/bring-a-window-to-the-front-in-c
        // http://www.codeguru.com/imaging_multimedia/imaging/article.php/c8541
        internal class MainWindowFinder
        {
            /// <summary>
            /// Result of the latest search; zero when no window matched.
            /// </summary>
            IntPtr bestHandle;
            /// <summary>
            /// Process whose window is sought, set before enumeration starts.
            /// </summary>
            int processId;
            /// <summary>
            /// Called by EnumWindows for each top-level window. Returning true continues the
            /// enumeration; returning false stops it at the first owner-less, visible, sized window
            /// of the sought process.
            /// </summary>
            private bool EnumWindowsCallback(IntPtr handle, IntPtr extraParameter)
            {
                // This local shadows the field: it receives the window's owning process, which is
                // compared against this.processId.
                int processId = 0;
                Win32.GetWindowThreadProcessId(handle, out processId);
                if (processId != this.processId || !IsMainWindow(handle))
                {
                    return true; // Not a window we are looking for
                }
                bestHandle = handle;
                return false; // Window found, stop iterating
            }
            /// <summary>
            /// Resets the result, enumerates all top-level windows, and returns the first match or
            /// zero.
            /// </summary>
            public IntPtr FindMainWindow(int processId)
            {
                bestHandle = (IntPtr)0;
                this.processId = processId;
                Win32.EnumThreadWindowsCallback callback = new Win32.EnumThreadWindowsCallback(EnumWindowsCallback);
                Win32.EnumWindows(callback, IntPtr.Zero);
                // Keeps the delegate reachable until EnumWindows returns, so it is not collected
                // while native code can still call it.
                GC.KeepAlive(callback);

                return bestHandle;
            }
            private bool IsMainWindow(IntPtr handle)
            {
                // Window must be owner-less, visible and have a size
                // (Checking for the size eliminates the hidden MDI parent windows)                
                if (Win32.GetWindow(handle, Win32.GW_OWNER) != IntPtr.Zero || !Win32.IsWindowVisible(handle))
                {
                    return false;
                }

                RECT r;
                // A failed GetWindowRect call rejects the window, as does a zero or negative width
                // or height.
                if (!Win32.GetWindowRect(handle, out r) || r.Width <= 0 || r.Height <= 0)
                {
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Builds a fresh finder for each call, so separate searches share no state.
            /// </summary>
            public static IntPtr MainWindow(int processId)
            {
                return (new MainWindowFinder()).FindMainWindow(processId);
            }
        }
        #endregion
    }
}
