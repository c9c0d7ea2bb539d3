using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Valletra.RCPlugin.Copy.Properties;

namespace Valletra.RCPlugin.Copy
{
    /// <summary>
    /// Interaction logic for CopyOptions.xaml
    /// </summary>
    public partial class CopyOptions : Valletra.PluginFramework.TaskUI, Valletra.PluginFramework.ISettingsCallback
    {

        #region Constructors

        public CopyOptions()
        {
            InitializeComponent();

            // Create a databinding for the check box.
            Binding verifyBinding = new Binding("VerifyEnabled");
            verifyBinding.Source = Settings.Default;
            verifyBinding.Mode   = BindingMode.TwoWay;
            // With an Explicit trigger, ticking a box leaves Settings.Default unchanged until
            // OnSave pushes the value, so options that are never saved keep the stored setting.
            verifyBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            VerifyDiscsCheckBox.SetBinding(CheckBox.IsCheckedProperty, verifyBinding);

            Binding stageBinding = new Binding("StageEnabled");
            stageBinding.Source = Settings.Default;
            stageBinding.Mode   = BindingMode.TwoWay;
            stageBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            StageImageCheckBox.SetBinding(CheckBox.IsCheckedProperty, stageBinding);
            
        }

        #endregion

        #region Methods

        /// <summary>
        /// handle when the options are saved by rc.
        /// Simply store all user setable values.
        /// </summary>
        public void OnSave()
        {
            // Copies both pending check box states into Settings.Default; without these calls the
            // user's choices are dropped.
            VerifyDiscsCheckBox.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateSource();
            StageImageCheckBox.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateSource();
            // From the plugin cache MyPlugin is not loaded, so PluginMgr.SaveSettings does not save these.
            Settings.Default.Save();
        }

        /// <summary>
        /// handle when rc restores the default options.
        /// The check boxes show the settings' default values; like any change on this page they
        /// reach Settings.Default only when OnSave runs.
        /// </summary>
        public void OnRestoreDefaults()
        {
            VerifyDiscsCheckBox.IsChecked = bool.Parse((string)Settings.Default.Properties["VerifyEnabled"].DefaultValue);
            StageImageCheckBox.IsChecked = bool.Parse((string)Settings.Default.Properties["StageEnabled"].DefaultValue);
        }

        #endregion
    }
}
