using Valletra.PluginFramework;

namespace PelvaNia
{
    class OptionsMenuTask : MenuTask
    {
        #region Public

        /// <summary>
        /// Executes task when menu item is activated
        /// </summary>
        public override void Execute()
        {
            // Looks up the option task stored under a fixed key; if no task has that key, no
            // dialog is shown.
            Task optDlgTask = PluginMgr.Current.OptionTaskList["BADF3284-E91C-4557-B751-94723EDE959B"];
            if (optDlgTask != null)
                PluginMgr.Current.ShowOptionsDlg(optDlgTask);
        }

        #endregion

    }
}
