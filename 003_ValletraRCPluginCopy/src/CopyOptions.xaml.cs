using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Valletra.RCPlugin.Copy.Properties;

namespace Valletra.RCPlugin.Copy
{
    /// <summary>
    /// Interaction logic for CopyOptions.xaml
    /// </summary>
    public partial class CopyOptions : Sonic.PluginFramework.TaskUI, Sonic.PluginFramework.ISettingsCallback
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
        }

        #endregion
    }
}
