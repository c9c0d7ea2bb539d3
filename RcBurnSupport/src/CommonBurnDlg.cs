using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PelvaNia.Framework;
using RCEngineLib;
using Valletra.PluginFramework;
using Valletra.WPF.Windows;

namespace Valletra.RCPlugin.RcBurnSupport
{
    /// <summary>
    /// The drive dialogs of the disc plugins: eject, drive locking and the insert-media prompt.
    /// </summary>
    public static class CommonBurnDlg
    {
        /// <summary>
        /// Opens the tray when the drive holds a disc, otherwise closes it. A drive that a task
        /// is using is left alone and the task screen says who uses it.
        /// </summary>
        public static void HandleEjectButtonClick(DrivePx drive, RcTaskUI taskUI)
        {
            if (drive == null)
            {
                return;
            }
            string app;
            if (!drive.IsAvailable(out app))
            {
                PluginMgr.Current.ShowMessageBox(taskUI, DiscTaskHelper.CreateDriveBusyString(drive, app), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            drive.Eject(!drive.get_Disc(DiscInfoType.Basic).Valid);
        }

        /// <summary>
        /// Locks drive.Path for this task screen against the application's other tasks; the
        /// screen's UnlockPaths releases it. Locking a drive the screen already holds succeeds.
        /// On failure the screen shows why, and false is returned.
        /// </summary>
        public static bool TryLockPath(DrivePx drive, RcTaskUI taskUI)
        {
            if (taskUI.LockPath(drive.Path))
            {
                return true;
            }
            PluginMgr.Current.ShowMessageBox(taskUI, DiscTaskHelper.LoadString("RcsErrDriveLocked", drive.GetDescription(PluginMgr.Current.Language)),
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return false;
        }

        /// <summary>
        /// Asks for a disc of the needed media in the drive; OK means one was inserted.
        /// </summary>
        public static MessageBoxResult PromptForMedia(DrivePx drive, NeedMediaType mediaType)
        {
            return PromptForMediaWithText(drive, null, mediaType);
        }

        /// <summary>
        /// PromptForMedia, with a line above the request saying why it is asked (e.g. the disc
        /// inserted is not supported).
        /// </summary>
        public static MessageBoxResult PromptForMediaWithText(DrivePx drive, string text, NeedMediaType mediaType)
        {
            string prompt = DiscTaskHelper.LoadString((mediaType & NeedMediaType.NM_Blank) != 0 ? "RcsInsertBlankMedia" : "RcsInsertMedia",
                MediaNames(mediaType), drive.GetDescription(PluginMgr.Current.Language));
            if (!string.IsNullOrEmpty(text))
            {
                prompt = text + "\n\n" + prompt;
            }
            return MessageBoxWindow.Show(DiscTaskHelper.LoadString("RcsInsertMediaTitle"), prompt, MessageBoxButton.OKCancel, MessageBoxImage.Information);
        }

        /// <summary>
        /// The names of the media a request accepts: its bits are those of MediaPhysicalType,
        /// whose names RcsMediaNames lists in bit order. For example DVD+R and DVD+RW give
        /// "DVD+R, DVD+RW".
        /// </summary>
        private static string MediaNames(NeedMediaType mediaType)
        {
            string[] names = DiscTaskHelper.LoadString("RcsMediaNames").Split('|');
            List<string> accepted = new List<string>();
            for (int bit = 0; bit < names.Length; bit++)
            {
                if (((int)mediaType & (1 << bit)) != 0)
                {
                    accepted.Add(names[bit]);
                }
            }
            return accepted.Count == 0 ? DiscTaskHelper.LoadString("RcsMediaAny") : string.Join(", ", accepted.Distinct());
        }
    }
}
