/*
 * Menu task that opens the support page, whose address Functions.CreateRedirectURL builds from the
 * "Support" key, with the shell's default handler.
 */
using System;
using System.Diagnostics;
using System.Windows;

using Valletra.PluginFramework;
using PelvaNia.Framework;
using PelvaNia.Utils;

using UTrace;

namespace PelvaNia
{
    class TechSupportMenuTask : MenuTask
    {
        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public TechSupportMenuTask()
        {
            // Only forced offline mode disables this task.
            if (RxCertificates.ForceOffline)
            { State = TaskState.Disabled; }
        }

        #endregion

        #region Public

        /// <summary>
        /// Executes task when menu item is activated
        /// </summary>
        public override void Execute()
        {
            try
            {
                // A failed launch is caught below and only logged, so activating the item does not
                // raise an error to the menu.
                Process.Start(Functions.CreateRedirectURL("Support"));
            }
            catch (Exception ex)
            {
                TraceOut.Error(ex);
            }
        }

        #endregion
    }
}
