using System.Windows;

using Valletra.PluginFramework;

namespace PelvaNia
{
    /// <summary>
    /// Assumes the application's main window is a MainWindow; the cast throws otherwise.
    /// </summary>
    class AboutMenuTask : MenuTask
    {
        #region Public

        /// <summary>
        /// Executes task when menu item is activated
        /// </summary>
        public override void Execute()
        {
            ((MainWindow)Application.Current.MainWindow).OnAbout();
        }

        #endregion

    }
}
