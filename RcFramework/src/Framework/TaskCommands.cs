using System.Windows.Input;
using Valletra.PluginFramework;

namespace PelvaNia.Framework
{
    /// <summary>
    /// Commands the progress, complete and error panels send to a task screen's CommandTarget,
    /// and the host's close query.
    /// </summary>
    public static class RcTaskCommands
    {
        public static readonly RoutedCommand ProgressCancel = new RoutedCommand("ProgressCancel", typeof(RcTaskCommands));
        public static readonly RoutedCommand Done = new RoutedCommand("Done", typeof(RcTaskCommands));
        public static readonly RoutedCommand MakeAnother = new RoutedCommand("MakeAnother", typeof(RcTaskCommands));
        public static readonly RoutedCommand DiscLabeler = new RoutedCommand("DiscLabeler", typeof(RcTaskCommands));
        public static readonly RoutedCommand Save = new RoutedCommand("Save", typeof(RcTaskCommands));
        public static readonly RoutedCommand ErrorOk = new RoutedCommand("ErrorOk", typeof(RcTaskCommands));
        public static readonly RoutedCommand ErrorRetry = new RoutedCommand("ErrorRetry", typeof(RcTaskCommands));
        public static readonly RoutedCommand ErrorCancel = new RoutedCommand("ErrorCancel", typeof(RcTaskCommands));
        public static readonly RoutedCommand ErrorExplain = new RoutedCommand("ErrorExplain", typeof(RcTaskCommands));

        /// <summary>
        /// Asks a screen whether it may close; the parameter is a QueryCloseArgs.
        /// </summary>
        public static readonly RoutedCommand QueryClose = new RoutedCommand("QueryClose", typeof(RcTaskCommands));
    }

    /// <summary>
    /// The same commands under the names some screens use.
    /// </summary>
    public static class TaskCommands
    {
        public static readonly RoutedCommand ProgressCancel = RcTaskCommands.ProgressCancel;
        public static readonly RoutedCommand Done = RcTaskCommands.Done;
        public static readonly RoutedCommand CompleteDone = RcTaskCommands.Done;
        public static readonly RoutedCommand ErrorOk = RcTaskCommands.ErrorOk;
        public static readonly RoutedCommand ErrorRetry = RcTaskCommands.ErrorRetry;
        public static readonly RoutedCommand ErrorCancel = RcTaskCommands.ErrorCancel;
    }

    /// <summary>
    /// The same commands, with the host's activate, help and tutorial commands.
    /// </summary>
    public static class RcCommands
    {
        public static readonly RoutedCommand ProgressCancel = RcTaskCommands.ProgressCancel;
        public static readonly RoutedCommand Done = RcTaskCommands.Done;
        public static readonly RoutedCommand ErrorExplain = RcTaskCommands.ErrorExplain;
        public static readonly RoutedCommand ErrorOk = RcTaskCommands.ErrorOk;
        public static readonly RoutedCommand ErrorRetry = RcTaskCommands.ErrorRetry;
        public static readonly RoutedCommand ErrorCancel = RcTaskCommands.ErrorCancel;
        public static readonly RoutedCommand Activate = PluginCommands.ActivateCommand;
        public static readonly RoutedCommand Help = PluginCommands.HelpCommand;
        public static readonly RoutedCommand Tutorial = PluginCommands.TutorialCommand;
    }

    /// <summary>
    /// Parameter of RcTaskCommands.QueryClose; the screen sets CanClose.
    /// </summary>
    public class QueryCloseArgs
    {
        public QueryCloseArgs()
        {
            CanClose = true;
        }

        public bool CanClose { get; set; }
    }

    /// <summary>
    /// Parameter of the file commands; the task sets Cancelled when the user cancels.
    /// </summary>
    public class FileArgs
    {
        public bool Cancelled { get; set; }
    }
}
