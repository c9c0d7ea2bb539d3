using Valletra.PluginFramework;
using PelvaNia.Framework;

namespace PelvaNia
{
    class UpdatesMenuTask : MenuTask
    {
        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdatesMenuTask()
        {
            // Disabled when the update manager is off or the application is forced offline;
            // otherwise the task keeps the state the base class gives it.
            if(!RxCertificates.UpdateManagerEnabled || RxCertificates.ForceOffline)
            { State = TaskState.Disabled; }
        }

        #endregion

        #region Public

        /// <summary>
        /// Executes task when menu item is activated
        /// </summary>
        public override void Execute()
        {
            // Starts an update check through RxCertificates, passing false.
            RxCertificates.CheckForUpdates(false);
        }

        #endregion
    }
}
