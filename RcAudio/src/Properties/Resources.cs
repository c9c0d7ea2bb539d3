/*
 * Serves fixed English message text through static read-only properties that hold no state, so
 * each read returns the same literal; the one method puts a caller-supplied size string into its
 * sentence.
 */
namespace RcAudio.Properties
{
    /// <summary>
    /// The strings of the convert task. The ...Format member fills its argument into the text.
    /// </summary>
    internal class Resources
    {
        internal static string Audio_Insert_AudioDisc { get { return "Insert an audio CD into the selected drive."; } }
        internal static string Convert_BadTarget { get { return "The destination folder is not valid or cannot be created. Choose another folder."; } }
        internal static string Convert_ErrorDestFileInUse { get { return "The destination is on the disc being converted. Choose a folder on your computer."; } }
        internal static string Convert_ErrorReadingDisc { get { return "The audio CD could not be read."; } }
        internal static string Convert_NoTracksSelected { get { return "No tracks are selected. Select at least one track to convert."; } }
        internal static string Convert_SelectedTrack { get { return "Selected track"; } }
        internal static string Convert_SelectedTracks { get { return "Selected tracks"; } }
        internal static string Convert_SelectPath { get { return "Select the folder for the converted files"; } }

        /// <summary>
        /// size arrives as ready-made text, so its units and rounding are the caller's choice; a
        /// null size leaves the gap empty, since string.Format writes nothing for a null argument.
        /// </summary>
        internal static string Convert_ErrorSpaceNeededFormat(string size)
        {
            return string.Format("There is not enough free space in the destination folder. Converting the selected tracks needs {0}.", size);
        }
    }
}
