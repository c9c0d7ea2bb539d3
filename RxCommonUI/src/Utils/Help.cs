using System;
using System.Diagnostics;
using System.IO;

namespace Valletra.WPF.Utils
{
    /// <summary>
    /// Opens the help and tutorial files, which are installed beside the program.
    /// </summary>
    public static class Help
    {
        private const string HelpFile = "RC_Online_Help.chm";
        private const string TutorialFolder = "Tutorials";

        public static bool LaunchHelp()
        {
            return LaunchHelp(HelpFile);
        }

        /// <summary>
        /// Opens a help file, or a topic in it written as "file.chm::/topic.html". Returns false
        /// when the file is not there or could not be opened.
        /// </summary>
        public static bool LaunchHelp(string chmTopic)
        {
            int sep = chmTopic.IndexOf("::", StringComparison.Ordinal);
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sep < 0 ? chmTopic : chmTopic.Substring(0, sep));
            if (!File.Exists(file))
            {
                return false;
            }
            return Start("hh.exe", "\"" + file + (sep < 0 ? "" : chmTopic.Substring(sep)) + "\"");
        }

        public static bool LaunchTutorial()
        {
            return LaunchHelp();
        }

        /// <summary>
        /// Opens a tutorial page from the Tutorials folder beside the program.
        /// </summary>
        public static bool LaunchTutorial(string page)
        {
            string file = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TutorialFolder), page);
            return File.Exists(file) && Start(file, null);
        }

        private static bool Start(string fileName, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
