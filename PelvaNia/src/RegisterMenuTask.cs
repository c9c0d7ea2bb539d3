using Valletra.PluginFramework;
using PelvaNia.Framework;

namespace PelvaNia
{
    class RegisterMenuTask : MenuTask
    {
        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public RegisterMenuTask()
        {
            // Always shown on the UI, but disabled once registered or when forced offline.
            DisplayOptions = DisplayOption.DisplayOnUI;

            if (RxCertificates.Registered || RxCertificates.ForceOffline)
            { State = TaskState.Disabled; }
        }

        #endregion

        #region Public
        /// <summary>
        /// Query plugin to see if the menu option should be displayed based on other criteria... license owners, etc.
        /// </summary>
        /// <returns>true if it is OK to show menu</returns>
        public override bool OnQueryDisplay()
        {
            // Hides the item once registered, so a registered user sees it neither enabled nor
            // disabled.
            if (!RxCertificates.Registered)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void Execute()
        {
            RxCertificates.Register( true );
        }

        #endregion
    }
}
