/*
 * Gives the user-facing strings as static read-only properties that return fixed text, plus
 * ...Format methods that pass their arguments to string.Format. Properties whose text holds {0} or
 * {1} are not filled in here: the caller formats them with its values, in that order. The
 * ...Format methods take strings only, so a caller turns numbers or paths into text first.
 */
namespace PelvaNia.Properties
{
    /// <summary>
    /// The strings the application and its plugins share. The ...Format members fill their
    /// arguments into the text.
    /// </summary>
    public class Resources
    {
        public static string RcsCancelConfirm { get { return "Do you want to cancel the task that is running?"; } }
        public static string RcsCopyrightInfo { get { return "Copyright \u00A9 Valletra. All rights reserved."; } }
        public static string RcsMenuHelpAbout { get { return "About"; } }
        /// <summary>
        /// A file dialog filter is made of description and pattern pairs split by bars, so this
        /// gives two entries: project files matching either extension, and all files.
        /// </summary>
        public static string RcsProjectLoadFilter { get { return "Projects (*.rox;*.valletra)|*.rox;*.valletra|All files (*.*)|*.*"; } }
        public static string RcsStagedFiles { get { return "This project has staged files that have not been written to a disc yet."; } }
        public static string RcsStagedExitPrompt { get { return "Do you want to go back to the project? Click No to exit without writing them."; } }
        public static string RcsTrialOverMsg { get { return "The trial period has ended. Do you want to buy the full version now?"; } }
        public static string RcsWaitingForBurnWhenShutdown { get { return "{0} is writing to a disc. Shutting down now may leave the disc unusable."; } }
        /// <summary>
        /// {0} is the drive and {1} what is using it, in that order; swapping the arguments gives a
        /// wrong sentence.
        /// </summary>
        public static string RcsErrorDriveBusy { get { return "The drive {0} is in use by {1}. Close that program and try again."; } }
        public static string RcsCanceling { get { return "Canceling..."; } }
        /// <summary>
        /// Example: string.Format(RcsConverting, 3, 12) gives "Converting track 3 of 12...".
        /// </summary>
        public static string RcsConverting { get { return "Converting track {0} of {1}..."; } }
        public static string RcsTaskCompleteSuccess { get { return "The task completed successfully."; } }
        public static string RcsUnknownAlbum { get { return "Unknown Album"; } }
        public static string RcsUnknownArtist { get { return "Unknown Artist"; } }
        public static string RcsNoDriveDetected { get { return "No drive was detected. Check that the drive is connected and that a disc is inserted."; } }
        /// <summary>
        /// Ends with a space so that the caller can append the code directly.
        /// </summary>
        public static string RcsErrorCode { get { return "Error code: "; } }
        public static string RcsErrorVerify { get { return "The disc could not be verified."; } }
        public static string RcsErrorWriteHDD { get { return "The files could not be written to the hard disk."; } }
        public static string RcsErrWriteErrorRetry { get { return "An error occurred while writing. Do you want to try again?"; } }

        /// <summary>
        /// names arrives as one string, so the caller joins the task names itself. A null argument
        /// formats as empty text, and braces inside an argument are copied as they are, not read as
        /// placeholders.
        /// </summary>
        public static string RcsTasksBusyFormat(string names)
        {
            return string.Format("These tasks are still running: {0}. Cancel them or wait until they finish before closing.", names);
        }

        public static string RcsProjectCancelledBySuspendFormat(string product, string driveTexts)
        {
            return string.Format("{0} cancelled the work on {1} because the computer is going to sleep.", product, driveTexts);
        }

        public static string RcsCannotOpenProjectFormat(string taskName)
        {
            return string.Format("\"{0}\" is busy. Wait until it finishes before starting or opening a project.", taskName);
        }

        public static string RcsProjectLoadErrorFormat(string path)
        {
            return string.Format("The project \"{0}\" could not be opened.", path);
        }

        public static string RcsPromptForProjectSaveFormat(string taskName)
        {
            return string.Format("Do you want to save the changes to the \"{0}\" project?", taskName);
        }

        /// <summary>
        /// dir fills the first quotes and file the second; the folder and file variants differ only
        /// in that noun.
        /// </summary>
        public static string RcsConfirmFolderReplaceFormat(string dir, string file)
        {
            return string.Format("The folder \"{0}\" already contains a folder named \"{1}\". Do you want to replace it?", dir, file);
        }

        public static string RcsConfirmFileReplaceFormat(string dir, string file)
        {
            return string.Format("The folder \"{0}\" already contains a file named \"{1}\". Do you want to replace it?", dir, file);
        }
    }
}
