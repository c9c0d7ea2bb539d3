using System;

namespace PelvaNia.Framework
{
    /// <summary>
    /// Where a task screen is in its job. The screens name the states differently; names of
    /// one state share its value.
    /// </summary>
    public enum TaskState
    {
        /// <summary>Waiting for input; no job running.</summary>
        Input = 0,
        TASK_STATE_IDLE = Input,
        TASK_STATE_NONE = Input,
        NotStarted = Input,

        Progress = 1,
        TASK_STATE_BUSY = Progress,
        TASK_STATE_PROGRESS = Progress,
        InProgress = Progress,

        Complete = 2,
        TASK_STATE_COMPLETE = Complete,

        /// <summary>The job could not start; it may be tried again.</summary>
        Retry = 4,
        TASK_STATE_STARTUP_ERROR = Retry,

        /// <summary>The job failed.</summary>
        Error = 5,
        TASK_STATE_ERROR = Error,
        Stopped = Error,

        /// <summary>The job has not started; the user must confirm first.</summary>
        Warning = 6,

        /// <summary>The screen asks to leave its error view.</summary>
        RequestExit = 7
    }

    /// <summary>
    /// What the progress/error/complete panel shows over a task screen.
    /// </summary>
    public enum TaskUIState
    {
        Normal = 0,
        Undefined = Normal,

        Progress = 1,
        InProgress = Progress,

        Complete = 2,

        Error = 3,
        ErrorAndDone = Error,

        ErrorAtStart = 4
    }

    /// <summary>
    /// Buttons of the error panel. OK sends ErrorOk, Retry sends ErrorRetry and Cancel sends
    /// ErrorCancel; YESNO shows Yes (ErrorRetry) and No (ErrorCancel).
    /// </summary>
    [Flags]
    public enum ErrorButtons
    {
        OK = 0x1,
        Cancel = 0x2,
        BUTTON_CANCEL = Cancel,
        Retry = 0x4,
        BUTTON_TRYAGAIN = Retry,
        OkCancel = OK | Cancel,
        Retry_Close = Retry | Cancel,
        YESNO = 0x8 | Retry | Cancel
    }
}
