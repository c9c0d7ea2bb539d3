/*
 * Menu task that opens a fixed web address with the default handler. It is disabled when the
 * application is forced offline or the RxCertificates music-information flag is off, and launch
 * errors are logged instead of thrown.
 */
using Valletra.PluginFramework;
using PelvaNia.Framework;
using System;
using System.Diagnostics;
using UTrace;

namespace PelvaNia
{
    class GracenoteMenuTask : MenuTask
    {
        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public GracenoteMenuTask()
        {
            if (RxCertificates.ForceOffline || !RxCertificates.GraceNoteMusicInformation)
            { State = TaskState.Disabled; }
        }

        #endregion

        public override void Execute()
        {
            try
            {
                Process.Start("http://www.gracenote.com");
            }
            catch (Exception ex)
            {
                TraceOut.Error(ex);
            }

        }
    }
}
