/*
 * Menu task that switches the main window to its "Online" view. It is shown on the UI only while
 * the EnableOnlineCategory setting is on, the same setting the general options page binds to a
 * check box.
 */
using System.Windows;

using Valletra.PluginFramework;

namespace PelvaNia
{
    class TutorialsMenuTask : MenuTask
    {
        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public TutorialsMenuTask()
        {
            DisplayOptions = DisplayOption.DisplayOnUI;
        }

        #endregion

        #region Public

        /// <summary>
        /// Executes task when menu item is activated
        /// </summary>
        public override void Execute()
        {
            ((MainWindow)Application.Current.MainWindow).Navigate("Online");
        }

        public override bool OnQueryDisplay()
        {
            return PelvaNia.Properties.Settings.Default.EnableOnlineCategory;
        }

        #endregion
    }
}
