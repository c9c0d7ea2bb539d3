/*
 * Options page for general settings. Each check box is bound two-way to a property of the
 * application Settings object, so a click updates that setting at once. OnSave then copies the
 * chosen values to PluginMgr.Current, writes the online-category flag to the current user's
 * registry and asks the main window to rerun its UEIP setup. The constructor builds the controls,
 * then the bindings, then the visibility rules, which hide online-related boxes when PluginMgr
 * disables online use or RxCertificates turns a feature off.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using Valletra.PluginFramework;
using PelvaNia.Framework;
using System.Windows.Controls.Primitives;

using System.Windows.Markup;

using Valletra.WPF.Utils;
using UTrace;
using PelvaNia.Utils;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PelvaNia
{
    public partial class GeneralOptions : RcTaskUI, ISettingsCallback
    {
        #region Ctor


        /// <summary>
        /// Constructor
        /// </summary>
        public GeneralOptions()
        {
            // The steps run in this order because the bindings and visibility rules need the named
            // controls that InitializeComponent creates. An exception stops the remaining steps
            // and is only logged, so the page can still open without them.
            try
            {
                InitializeComponent();
                _SetupBindings();
                _SetupVisibility();
            }
            catch (Exception e)
            {
                TraceOut.Error(e);
            }
        }

        #endregion

        #region Event Handlers


        /// <summary>
        /// CommandBinding.Executed event handler
        /// </summary>
        /// <param name="sender">Who sent the event</param>
        /// <param name="e">Event data</param>
        void cmdBindingHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only HelpArgs parameters are handled; Handled is set to whether the help topic in
            // the chm file was launched, so a failed launch leaves the request unhandled.
            if ((e.Parameter != null) && (e.Parameter is HelpArgs))
            {
                (e.Parameter as HelpArgs).Handled = Valletra.WPF.Utils.Help.LaunchHelp("RC_Online_Help.chm::/RC_main_getting_started.html");
            }
        }

        private void EnableUEIPLearnMore_Click(object sender, RoutedEventArgs e)
        {
            UEIPLearnMore UEIPLearnMoreDialog = new UEIPLearnMore();
            // Shown modally, so this page waits until the dialog closes.
            UEIPLearnMoreDialog.ShowDialog();
        }  

        #endregion

        #region Private
        private void _SetupVisibility()
        {
            // One visibility is shared by all online-related boxes: visible unless PluginMgr has
            // online use disabled. The checks below can only narrow it, never widen it.
            Visibility cascadedVisibility = !PluginMgr.Current.VLPDisableOnline ? Visibility.Visible : Visibility.Collapsed;
            _EnableTouchPoints.Visibility = cascadedVisibility;
            _EnableUEIP.Visibility = cascadedVisibility;
            _EnableUEIPLearnMore.Visibility = cascadedVisibility;

            // The updates box is shown only when the update manager is enabled and online use is
            // allowed.
            if( RxCertificates.UpdateManagerEnabled )
            {
                _CheckForUpdatesOnLaunch.Visibility = cascadedVisibility;
            }
            else
            {
                _CheckForUpdatesOnLaunch.Visibility = Visibility.Collapsed;
            }

            if (!RxCertificates.ShowOnlineCategory)
            {
                _EnableOnlineCategory.Visibility = Visibility.Collapsed;
            }
            else
            {
                _EnableOnlineCategory.Visibility = cascadedVisibility;
            }

            // This runs after the shared assignment above, so a false ShowUEIP collapses both UEIP
            // controls even when online use is allowed.
            if (!RxCertificates.ShowUEIP)
            {
                _EnableUEIP.Visibility = Visibility.Collapsed;
                _EnableUEIPLearnMore.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each helper ties IsChecked on one check box to the Settings property of the same
        /// meaning, two-way with PropertyChanged, so the setting changes on every click rather than
        /// on focus loss; the six helpers differ only in control and property name.
        /// </summary>
        private void _SetupBindings()
        {
            _SetupEnableAnimationsBinding();
            _SetupEnableOnlineContentBinding();
            _SetupEnableUEIPBinding();
            _SetupEnableTouchPointsBinding();
            _SetupPromptToSaveOnExitBinding();
            _SetupCheckForUpdatesOnLaunchBinding();
        }

        private void _SetupPromptToSaveOnExitBinding()
        {
            System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding();
            myBinding.Source = PelvaNia.Properties.Settings.Default;
            myBinding.Path = new PropertyPath("PromptToSaveOnExit");
            myBinding.Mode = BindingMode.TwoWay;
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            _PromptToSaveOnExit.SetBinding(CheckBox.IsCheckedProperty, myBinding);
        }

        private void _SetupCheckForUpdatesOnLaunchBinding()
        {
            System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding();
            myBinding.Source = PelvaNia.Properties.Settings.Default;
            myBinding.Path = new PropertyPath("CheckForUpdatesOnLaunch");
            myBinding.Mode = BindingMode.TwoWay;
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            _CheckForUpdatesOnLaunch.SetBinding(CheckBox.IsCheckedProperty, myBinding);
        }

        private void _SetupEnableTouchPointsBinding()
        {
            System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding();
            myBinding.Source = PelvaNia.Properties.Settings.Default;
            myBinding.Path = new PropertyPath("EnableTouchPoints");
            myBinding.Mode = BindingMode.TwoWay;
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            _EnableTouchPoints.SetBinding(CheckBox.IsCheckedProperty, myBinding);        
        }

        private void _SetupEnableOnlineContentBinding()
        {
            System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding();
            myBinding.Source = PelvaNia.Properties.Settings.Default;
            myBinding.Path = new PropertyPath("EnableOnlineCategory");
            myBinding.Mode = BindingMode.TwoWay;
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            _EnableOnlineCategory.SetBinding(CheckBox.IsCheckedProperty, myBinding);
        }

        private void _SetupEnableAnimationsBinding()
        {
            System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding();
            myBinding.Source = PelvaNia.Properties.Settings.Default;
            myBinding.Path = new PropertyPath("EnableAnimations");
            myBinding.Mode = BindingMode.TwoWay;
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            _EnableAnimations.SetBinding(CheckBox.IsCheckedProperty, myBinding);
        }

        private void _SetupEnableUEIPBinding()
        {
            System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding();
            myBinding.Source = PelvaNia.Properties.Settings.Default;
            myBinding.Path = new PropertyPath("EnableUEIP");
            myBinding.Mode = BindingMode.TwoWay;
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            _EnableUEIP.SetBinding(CheckBox.IsCheckedProperty, myBinding);
        }

        /// <summary>
        /// Windows Internet API call; reservedValue must be 0, and the flags written to
        /// connectionDescription are not used here.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        /// <summary>
        /// Returns true if there is an online network connection.
        /// </summary>
        private bool IsConnected()
        {
            int connectDescription;
            return InternetGetConnectedState(out connectDescription, 0);
        }
        #endregion 

        #region Interfaces

        /// <summary>
        /// Called when the Apply button is pressed.
        /// </summary>
        public void OnSave()
        {
            // The check boxes already hold the bound Settings values; these lines push them to
            // PluginMgr so the running application picks them up.
            PluginMgr.Current.EnableAnimations = _EnableAnimations.IsChecked.Value;
            PluginMgr.Current.EnableOnlineCategory = _EnableOnlineCategory.IsChecked.Value;

            // Turning touch points off is always stored, but turning them on is stored only when
            // IsConnected reports a connection; offline, PluginMgr keeps its previous value
            // although the bound Settings property already holds true.
            if (IsConnected() || (_EnableTouchPoints.IsChecked.Value == false))
            {
                PluginMgr.Current.EnableTouchPoints = _EnableTouchPoints.IsChecked.Value;
            }

            // Mirrors the online-category choice into the current user's registry.
            _WriteEnableOnlineContentRegKey(_EnableOnlineCategory.IsChecked.Value);

            //We can be pretty sure the MainWindow is where we want to be here.
            ((MainWindow)Application.Current.MainWindow).SetupEnableUEIP( false );
        }


        /// <summary>
        /// Called when the Restore Defaults button is pressed
        /// </summary>
        public void OnRestoreDefaults()
        {
        }
        #endregion

        /// <summary>
        /// CreateSubKey opens the key or creates it if missing, and the bool is written as a DWORD,
        /// so true becomes 1 and false 0. Registry errors are logged and ignored, so the rest of
        /// OnSave still runs.
        /// </summary>
        private void _WriteEnableOnlineContentRegKey(bool regValue)
        {
            try
            {
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey("Software\\Valletra\\ValletraCentral50\\Preference");
                if (regKey != null)
                {
                    regKey.SetValue("EnableOnlineCategory", regValue, RegistryValueKind.DWord);
                    regKey.Close();
                }
            }
            catch (Exception ex)
            {
                TraceOut.Error(ex);
            }
        }
    }
}
