/*
 * Menu task that opens the feedback page, whose address Functions.CreateRedirectURL builds from
 * the "Feedback" key, with the shell's default handler.
 */
using Valletra.PluginFramework;
using System;
using System.Diagnostics;
using System.Windows;
using PelvaNia.Framework;
using PelvaNia.Utils;
using UTrace;

namespace PelvaNia
{
    class FeedbackMenuTask : MenuTask
    {
        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public FeedbackMenuTask()
        {
            // Forced offline mode or a hidden feedback option disables the task; otherwise it
            // keeps the state the base class gives it.
            if (RxCertificates.ForceOffline || !RxCertificates.ShowFeedBack)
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
                // A failed launch is only logged, so activating the item does not raise an error
                // to the menu.
                Process.Start(Functions.CreateRedirectURL("Feedback"));
            }
            catch(Exception ex)
            {
                TraceOut.Error(ex);
            }
        }

        #endregion

    }
}
