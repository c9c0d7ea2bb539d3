using System.Windows;

using Valletra.PluginFramework;

namespace PelvaNia
{
    /// <summary>
    /// Assumes the main window is a MainWindow; the cast throws otherwise.
    /// </summary>
    class HelpMenuTask : MenuTask
    {
        #region Public


        /// <summary>
        /// Executes task when menu item is activated
        /// </summary>
        public override void Execute()
        {
            ((MainWindow)Application.Current.MainWindow).OnHelp();
        }


        #endregion

    }
}
