using System;
using System.IO;
using System.Linq;
using System.Windows;
using RCEngineLib;
using Valletra.PluginFramework;

namespace Valletra.RCPlugin.RcBurnSupport
{
    /// <summary>
    /// Texts the disc plugins share: strings, sizes, times and drive messages.
    /// </summary>
    public static class DiscTaskHelper
    {
        private static ResourceDictionary _Strings;

        /// <summary>
        /// The string resource of that key, filled with the arguments when any are given. The
        /// application's resources (where a plugin may merge its own) come first, then this
        /// assembly's Strings.xaml.
        /// </summary>
        public static string LoadString(string key, params object[] args)
        {
            string text = Application.Current == null ? null : Application.Current.TryFindResource(key) as string;
            if (text == null)
            {
                if (_Strings == null)
                {
                    _Strings = (ResourceDictionary)Application.LoadComponent(new Uri("/RcBurnSupport;component/src/Strings.xaml", UriKind.Relative));
                }
                text = _Strings[key] as string;
            }
            return args.Length == 0 ? text : string.Format(text, args);
        }

        /// <summary>
        /// A size given in KB as KB, MB or GB, e.g. 512 KB, 700 MB, 4.38 GB.
        /// </summary>
        public static string FormatKB(long kb)
        {
            if (kb < 1024)
            {
                return LoadString("RcsSizeKB", kb);
            }
            if (kb < 1024 * 1024)
            {
                return LoadString("RcsSizeMB", kb / 1024.0);
            }
            return LoadString("RcsSizeGB", kb / (1024.0 * 1024.0));
        }

        /// <summary>
        /// A length in sectors (75 a second, as the engine gives track lengths) as m:ss, or
        /// h:mm:ss from an hour on. For example 22500 sectors are 5:00.
        /// </summary>
        public static string FormatTime(int sectors)
        {
            int seconds = sectors / 75;
            if (seconds >= 3600)
            {
                return string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
            }
            return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
        }

        /// <summary>
        /// The progress panel's extra line: the KB done of the pass's total.
        /// </summary>
        public static string FormatProgressTextKB(TaskProgressPx progress)
        {
            return LoadString("RcsProgressKB", FormatKB(progress.CompletedKB), FormatKB(progress.TotalKB));
        }

        /// <summary>
        /// The name without the characters a file or folder name cannot hold, and without the
        /// spaces and dots Windows drops at its end ("AC/DC..." gives "ACDC").
        /// </summary>
        public static string TrimBadPathChars(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            char[] bad = Path.GetInvalidFileNameChars();
            return new string(name.Where(c => !bad.Contains(c)).ToArray()).Trim().TrimEnd('.', ' ');
        }

        /// <summary>
        /// Names the task's busy drive and the program using it. Of a copy's two drives, the one
        /// that is not available is named.
        /// </summary>
        public static string CreateDriveBusyString(DiscTaskPx discTask)
        {
            DrivePx drive = discTask.drive;
            string app;
            DirectDiscCopyTaskPx copyTask = discTask as DirectDiscCopyTaskPx;
            if (drive.IsAvailable(out app) && copyTask != null && !copyTask.SourceDrive.IsAvailable(out app))
            {
                drive = copyTask.SourceDrive;
            }
            return CreateDriveBusyString(drive, app);
        }

        internal static string CreateDriveBusyString(DrivePx drive, string app)
        {
            return string.Format(PelvaNia.Properties.Resources.RcsErrorDriveBusy, drive.GetDescription(PluginMgr.Current.Language),
                string.IsNullOrEmpty(app) ? LoadString("RcsAnotherProgram") : app);
        }

        /// <summary>
        /// The advanced text of an error: its code and the drive's sense code and qualifier.
        /// </summary>
        public static string GetSenseError(TaskErrorPx error)
        {
            return LoadString("RcsSenseError", error.Error, error.ASC, error.ASCQ);
        }
    }
}
