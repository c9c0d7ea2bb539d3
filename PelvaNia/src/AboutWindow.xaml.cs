/*
 * Builds the rows shown by an about dialog. The constructor sets the title and loads a header
 * image from the entry assembly's folder, preferring a copy in a language subfolder. It then fills
 * a list of ModuleInfo rows exposed through the Modules property. Rows come in a fixed order: the
 * entry application, two framework assemblies found among loaded assemblies by name, an engine
 * wrapper DLL beside the executable, a PX engine DLL from a common files folder or the system
 * folder, and then plugins with duplicate display names dropped. ModuleInfo fills its name,
 * version and file build from the file's version resource when a getter first finds that value
 * empty and the file present.
 */
namespace PelvaNia
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using PelvaNia.Framework;
    using Valletra.PluginFramework;

    using UTrace;
    using PelvaNia.Utils;
    using System.Collections.Generic;

    /// <summary>
    /// Generic about window.
    /// This window implements standard about window interface, for various Valletra desktop applications.
    /// </summary>
    public partial class AboutWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// PopulateModulesData adds to this list in place through the Modules getter, so adding
        /// rows raises no PropertyChanged; only replacing the whole list through the setter does.
        /// </summary>
        private List<ModuleInfo> _Modules = new List<ModuleInfo>();

        /// <summary>
        /// Constructor for the AboutWindow.
        /// </summary>
        /// <returns>None</returns>
        public AboutWindow()
        {
            // Failures while setting the title, loading the XAML or reading the header image are
            // logged and swallowed, so the window still opens without an image; module data is
            // filled after the try, so an exception there leaves the constructor.
            try
            {
                this.Title = PelvaNia.Properties.Resources.RcsMenuHelpAbout;

                InitializeComponent();

                _SetupHeaderImage();
            }
            catch (Exception ex)
            {
                TraceOut.Error(ex);
            }

            PopulateModulesData();
        }

        /// <summary>
        /// Set image source
        ///   - First try exe's Installation folder
        ///   - Then try resource DLL in the exe's Installation folder
        /// </summary>
        private void _SetupHeaderImage()
        {
            // Both candidate image paths are based on the entry assembly's folder, not on the
            // current working directory.
            string exeFolderPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string aboutImageFileName = "About.png";

            string imageFilePath = Path.Combine(exeFolderPath, aboutImageFileName);

            // The language-specific copy sits in a subfolder named by
            // RxCertificates.ThreeLetterWinLangName; when both files exist, the subfolder copy is
            // shown.
            string localeResourcesPath = Path.Combine(exeFolderPath, RxCertificates.ThreeLetterWinLangName);

            localeResourcesPath = Path.Combine(localeResourcesPath, aboutImageFileName);
            if (System.IO.File.Exists(localeResourcesPath))
            {
                imageFilePath = localeResourcesPath;
            }

            // If neither file exists, the image element keeps whatever source it already had.
            if (System.IO.File.Exists(imageFilePath))
            {
                BitmapImage bmpImage = new BitmapImage();
                if (bmpImage != null)
                {
                    // BitmapImage only accepts initialization properties such as UriSource between
                    // BeginInit and EndInit.
                    bmpImage.BeginInit();
                    bmpImage.UriSource = new Uri(imageFilePath);
                    bmpImage.EndInit();
                    _AboutGraphic.Source = bmpImage;
                }
            }
        }

        /// <summary>
        /// Handles a command binding by marking the routed command handled, so it goes no further,
        /// and moving keyboard focus to the OK button.
        /// </summary>
        private void cmdBindingActivate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            _OKBtn.Focus();
        }

        /// <summary>
        /// Gets or sets the modules.
        /// </summary>
        /// <value>The modules.</value>
        public List<ModuleInfo> Modules
        {
            get { return _Modules; }
            // Raises PropertyChanged so a binding picks up a list that has been replaced.
            set
            {
                _Modules = value;
                NotifyPropertyChanged("Modules");
            }
        }

        /// <summary>
        /// Gives "number, TLA" when both are set and just the number when only the number is set;
        /// gives an empty string whenever the number is empty, even if a TLA exists. For example,
        /// "1234" and "ABC" give "1234, ABC".
        /// </summary>
        private string GetAppBuildInfo()
        {
            string retStr = string.Empty;

            string buildNumber = Functions.BuildNumber;
            string buildTLA = Functions.BuildTLA;

            if (!string.IsNullOrEmpty(buildNumber))
            {
                if (!string.IsNullOrEmpty(buildTLA))
                {
                    retStr = string.Format("{0}, {1}", buildNumber, buildTLA);
                }
                else
                {
                    retStr = buildNumber;
                }
            }
            return retStr;
        }
        /// <summary>
        /// Uses the same combining rules as GetAppBuildInfo, applied to the suite build values.
        /// </summary>
        private string GetSuiteBuildInfo()
        {
            string retStr = string.Empty;

            string buildNumber = Functions.SuiteBuildNumber;
            string buildTLA = Functions.SuiteBuildTLA;

            if (!string.IsNullOrEmpty(buildNumber))
            {
                if (!string.IsNullOrEmpty(buildTLA))
                {
                    retStr = string.Format("{0}, {1}", buildNumber, buildTLA);
                }
                else
                {
                    retStr = buildNumber;
                }
            }
            return retStr;
        }

        private string GetCoreVersionString(string coreAssemblyVersion)
        {
            string retStr = string.Empty;

            if (!string.IsNullOrEmpty(Functions.SuiteBuildVersion))
            {
                string coreVerStr = coreAssemblyVersion;
                int lastDotIndex = coreVerStr.LastIndexOf('.');
                if (lastDotIndex > 0)
                {
                    coreVerStr = coreVerStr.Substring(0, lastDotIndex);
                }

                string suiteVerStr = Functions.SuiteBuildVersion;
                lastDotIndex = suiteVerStr.LastIndexOf('.');
                if (lastDotIndex > 0)
                {
                    suiteVerStr = suiteVerStr.Substring(lastDotIndex);
                }

                retStr = string.Format("{0}{1}", coreVerStr, suiteVerStr);
            }
            else
            {
                retStr = coreAssemblyVersion;
            }

            return retStr;
        }

        /// <summary>
        /// The core build text is the application build info, not the suite build info.
        /// </summary>
        private string GetCoreBuildString()
        {
            return GetAppBuildInfo();
        }

        private void PopulateModulesData()
        {
            // The entry application's row reads file values from the executable, but its name,
            // build and serial are set explicitly below.
            ModuleInfo entry = new ModuleInfo(Assembly.GetEntryAssembly());
            entry.DisplayName = RxCertificates.ProductName;
            entry.Build = GetCoreBuildString();
            // Reading entry.Version here triggers the file version read from the executable; the
            // result then takes the suite's last version component when a suite version exists.
            entry.Version = GetCoreVersionString(entry.Version);
            // The suite key comes first; the product CD key is used only when the suite key is
            // null or empty.
            if (!string.IsNullOrEmpty(RxCertificates.SuiteCDKey))
            {
                entry.SerialNumber = RxCertificates.SuiteCDKey;
            }
            else
            {
                entry.SerialNumber = RxCertificates.CDKey;
            }
            Modules.Add(entry);

            Assembly commonAssembly = null;
            Assembly coreAssembly = null;

            // Loaded assemblies are matched by simple name, ignoring case, and the loop stops as
            // soon as both have been found.
            Assembly[] assemblyList = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asm in assemblyList)
            {
                if (string.Compare(asm.GetName().Name, "RxCommonUI", true) == 0)
                {
                    commonAssembly = asm;
                }
                else if (string.Compare(asm.GetName().Name, "RcFramework", true) == 0)
                {
                    coreAssembly = asm;
                }

                if (commonAssembly != null && coreAssembly != null)
                {
                    break;
                }
            }

            // Only assemblies already loaded in the domain get a row; a framework DLL that is on
            // disk but not loaded is not listed.
            if (commonAssembly != null)
            {
                entry = new ModuleInfo(commonAssembly, "Valletra Common UI Framework");
                Modules.Add(entry);
            }
            if (coreAssembly != null)
            {
                entry = new ModuleInfo(coreAssembly, "Valletra Central Framework");
                Modules.Add(entry);
            }

            string rcEngine4Path = Path.Combine(Path.GetDirectoryName(
                Assembly.GetEntryAssembly().Location), "RCEngine4.dll");
            if (System.IO.File.Exists(rcEngine4Path))
            {
                entry = new ModuleInfo(rcEngine4Path);
                entry.DisplayName = "PX Engine Wrapper";
                Modules.Add(entry);
            }

            // Looks first in the "PX Storage Engine" folder under common program files and falls
            // back to the system folder when px.dll is not there; if it is missing from both, no
            // row is added.
            string cdCfgPath = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.CommonProgramFiles), "PX Storage Engine");

            if (!System.IO.File.Exists(Path.Combine(cdCfgPath, "px.dll")))
            {
                cdCfgPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }

            if (System.IO.File.Exists(Path.Combine(cdCfgPath, "px.dll")))
            {
                entry = new ModuleInfo(Path.Combine(cdCfgPath, "px.dll"));
                ModuleInfo pxDrv = new ModuleInfo(Path.Combine(cdCfgPath, "pxdrv.dll"));

                int lastDot = entry.Version.LastIndexOf('.');
                string versionStr = (lastDot >= 0) ? entry.Version.Remove(lastDot) : entry.Version;
                entry.Version = string.Format("{0}a, {1}", versionStr, pxDrv.FileBuild);
                entry.DisplayName = "PX Engine";
                Modules.Add(entry);
            }

            // Plugins are listed in PluginMgr order, and only the first plugin for each display
            // name is kept; names are compared with ordinary string equality, so names that differ
            // only in case both appear.
            List<string> modulesName = new List<string>();
            foreach (Plugin plugin in PluginMgr.Current.PluginList)
            {
                if (!(modulesName.Exists(str => (str == plugin.DisplayName))))
                {
                    entry = new ModuleInfo(plugin);
                    Modules.Add(entry);
                    modulesName.Add(plugin.DisplayName);
                }
            }
        }

        #region INotifyPropertyChanged Members //Interface needed for our Module List binding (XAML listbox)

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="property">The property changed.</param>
        protected void NotifyPropertyChanged(string property)
        {
            // Checking for null avoids raising the event when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        /// <summary>
        /// Module information for our About Window
        /// </summary>
        public class ModuleInfo
        {
            /// <summary>
            /// Fields start empty rather than null, so the getters' IsNullOrEmpty checks trigger
            /// the file read once a path is set.
            /// </summary>
            private string _DisplayName = string.Empty;
            private string _Version = string.Empty;
            private string _Build = string.Empty;
            private string _Copyright = string.Empty;
            private string _FilePath = string.Empty;
            private string _FileBuild = string.Empty;
            private string _SerialNumber = string.Empty;

            /// <summary>
            /// Constructor for ModuleInfo
            /// </summary>
            /// <returns>None</returns>
            public ModuleInfo()
            {
            }
            /// <summary>
            /// Constructor for ModuleInfo
            /// </summary>
            /// <returns>None</returns>
            public ModuleInfo(Assembly assembly)
            {
                // A null assembly leaves the path empty, so the getters never read a file and
                // return only values set explicitly.
                if (assembly != null)
                {
                    _FilePath = assembly.Location;
                }
            }

            /// <summary>
            /// Constructor for ModuleInfo
            /// </summary>
            /// <returns>None</returns>
            public ModuleInfo(Assembly assembly, string displayName)
            {
                if (assembly != null)
                {
                    _FilePath = assembly.Location;
                }
                DisplayName = displayName;
            }

            /// <summary>
            /// Constructor for ModuleInfo
            /// </summary>
            /// <returns>None</returns>
            public ModuleInfo(string filePath)
            {
                _FilePath = filePath;
            }

            /// <summary>
            /// Constructor for ModuleInfo
            /// </summary>
            /// <returns>None</returns>
            public ModuleInfo(Plugin plugin)
            {
                DisplayName = plugin.DisplayName;
                Build = plugin.Build;
                Version = plugin.Version;
                Copyright = PelvaNia.Properties.Resources.RcsCopyrightInfo;
            }

            /// <summary>
            /// Gets or sets the display name.
            /// </summary>
            /// <value>The display name.</value>
            public string DisplayName
            {
                get
                {
                    // The version resource is read on the first get that finds the name empty and
                    // the file present, and the trimmed ProductName is cached; if it trims to
                    // empty, the file is read again on every get.
                    if (string.IsNullOrEmpty(_DisplayName)
                        && !string.IsNullOrEmpty(_FilePath)
                        && System.IO.File.Exists(_FilePath))
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(_FilePath);
                        _DisplayName = info.ProductName.Trim();
                    }
                    return _DisplayName;
                }
                set 
                { 
                    _DisplayName = value; 
                }
            }

            public string FileBuild
            {
                get 
                {
                    if (string.IsNullOrEmpty(_FileBuild)
                        && !string.IsNullOrEmpty(_FilePath)
                        && System.IO.File.Exists(_FilePath))
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(_FilePath);
                        _FileBuild = string.Format("{0}", info.FileBuildPart);
                    }
                    
                    return _FileBuild; 
                }
                set { _FileBuild = value; }
            }

            /// <summary>
            /// Gets or sets the version.
            /// </summary>
            /// <value>The version.</value>
            public string Version
            {
                get
                {
                    if (string.IsNullOrEmpty(_Version)
                        && !string.IsNullOrEmpty(_FilePath)
                        && System.IO.File.Exists(_FilePath))
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(_FilePath);
                        // The trimmed FileVersion string is cached here; a non-empty value set
                        // earlier through the setter prevents this read entirely.
                        _Version = info.FileVersion.Trim();
                    }
                    return _Version;
                }
                set 
                { 
                    _Version = value; 
                }
            }

            /// <summary>
            /// Gets or sets the build.
            /// </summary>
            /// <value>The build.</value>
            public string Build
            {
                get { return _Build; }
                set { _Build = value; }
            }

            /// <summary>
            /// Gets or sets the copyright.
            /// </summary>
            /// <value>The copyright.</value>
            public string Copyright
            {
                get 
                {
                    if (string.IsNullOrEmpty(_Copyright)
                        && !string.IsNullOrEmpty(_FilePath)
                        && System.IO.File.Exists(_FilePath))
                    {
                        _Copyright = PelvaNia.Properties.Resources.RcsCopyrightInfo;
                    }
                    return _Copyright; 
                }
                set { _Copyright = value; }
            }

            /// <summary>
            /// The serial number is never derived from the file and stays empty unless it is
            /// assigned, as it is for the entry application's row.
            /// </summary>
            public string SerialNumber
            {
                get { return _SerialNumber; }
                set { _SerialNumber = value; }
            }
        }
    }
}
