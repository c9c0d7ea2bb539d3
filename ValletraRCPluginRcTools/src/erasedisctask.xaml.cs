/*
 * Runs a quick or full erase on the selected recorder and moves the page through the input,
 * progress, complete and error states. The constructor gets the RCEngine service and the shared
 * drive list. The burn button then locks the drive path, creates an erase tool task, hooks its
 * callbacks and starts it. The callbacks fill ProgressData, CompleteData and ErrorData and set
 * TaskState. The Done, Cancel and Retry handlers release the lock, clear Busy and re-enable the
 * inputs, so the path stays locked only while a job or its error page is up.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RCEngineLib;
using Valletra.RCPlugin.RcBurnSupport;
using Valletra.WPF.Windows;
using PelvaNia.Framework;
using Valletra.PluginFramework;
namespace Valletra.RCPlugin.RcTools
{
    public partial class EraseDiscTask : RcTaskUI
    {
        #region Protected Members
        /// <summary>
        /// Engine service from the plugin manager; the constructor throws when it cannot be
        /// resolved, so any instance that finishes construction has one.
        /// </summary>
        private EnginePx _EnginePx;
        /// <summary>
        /// Shared drive list resource; burn and eject both read the selected drive from it at click
        /// time.
        /// </summary>
        private DriveList _DriveList;
        /// <summary>
        /// The tool task created by the latest burn click; each click replaces it.
        /// </summary>
        private DiscToolTaskPx _ToolTask;
        /// <summary>
        /// The same object as _ToolTask seen as a DiscTaskPx; progress updates and the busy-drive
        /// message read the drive from it.
        /// </summary>
        private DiscTaskPx _DiscTask;
        /// <summary>
        /// Result of the latest Start call, kept for ShowStartupError to map to an error page.
        /// </summary>
        private ProjectResultType _ProjectResult;
        #endregion

        #region Constructor
        public EraseDiscTask()
        {
            // Handle design-time construction in VS.NET designer.
            try
            {
                // In the designer there may be no plugin manager yet, so one is set up from the
                // burn-support plugin for the lookups below.
                if (DesignerProperties.GetIsInDesignMode(this))
                {
                    if (Valletra.PluginFramework.PluginMgr.Current == null)
                        IntializePluginMgrForDesigner(new RcBurnSupport.MyPlugin());
                }

                MyPlugin.LoadResources();
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Failures in resource loading or InitializeComponent are only logged, and
                // construction goes on to the engine lookup.
                UTrace.TraceOut.Error(ex);
            }

            // Engine Start
            _EnginePx = Valletra.PluginFramework.PluginMgr.Current.ServiceList["RCEngine"].GetService(typeof(EnginePxClass)) as EnginePx;
            // Without an engine the user sees a message naming the main window title, and the
            // exception stops the control from being created.
            if (_EnginePx == null)
            {
                string sErr = DiscTaskHelper.LoadString("RcsErrInitializing", "RCEngine", Application.Current.MainWindow.Title);
                MessageBoxWindow.Show(sErr, MessageBoxButton.OK, MessageBoxImage.Error);
                throw new System.SystemException("RCEngine failed to start.");
            }

            //get the drive list singleton. so we don't have to create it over and over again
            _DriveList = TryFindResource("_DriveListData") as RcBurnSupport.DriveList;

            // Points the progress, complete and error data at this control, whose Done, Cancel and
            // Retry handlers below reset or restart the job.
            ProgressData.CommandTarget = this;
            CompleteData.CommandTarget = this;
            ErrorData.CommandTarget = this;

            // Quick erase is the default; the burn click chooses full erase only when _FullErase
            // is checked, so any other state gives a quick erase.
            _QuickErase.IsChecked = true;
        }
        #endregion

        #region Protected Methods
        #region Disc Task Callbacks
        protected void discTask_OnStart()
        {
            // Once the engine starts the job, cancel is turned off and the page switches to
            // progress.
            ProgressData.IsCancelEnabled = false;
            TaskState = TaskState.TASK_STATE_PROGRESS;
        }

        protected void discTask_OnEnd()
        {
            // Runs when the task ends, releasing the drive path and Busy; the error and Done paths
            // also call UnlockJobs.
            UnlockJobs();
        }

        protected void discTask_OnProgress(TaskProgressPx progress)
        {
            ProgressData.CurrentSpeed = progress.CurrentSpeed;
            ProgressData.TargetSpeed = progress.TargetSpeed;
            // The drive description is read again on every progress event, in the plugin's current
            // language.
            ProgressData.DriveText = _DiscTask.drive.GetDescription(PluginMgr.Current.Language);
            ProgressData.Percent = progress.Percent;
            ProgressData.SecondsLeft = progress.TimeLeft;
            ProgressData.Text = (string)TryFindResource("StrErasingDisc");
        }

        protected void discTask_OnComplete()
        {
            // The complete page offers only Done; labeler, make-another and save are hidden
            // because an erase produces no disc content.
            CompleteData.ShowDone = true;
            CompleteData.ShowDiscLabeler = false;
            CompleteData.ShowMakeAnother = false;
            CompleteData.ShowSave = false;
            CompleteData.Text = (string)TryFindResource("StrEraseSuccess");

            TaskState = TaskState.TASK_STATE_COMPLETE;
        }

        protected void discTask_OnInsertMedia(DrivePx drive, NeedMediaType mediaType, out bool cancel)
        {
            // Any answer other than OK from the media prompt cancels the task.
            MessageBoxResult result = CommonBurnDlg.PromptForMedia(drive, mediaType);

            if (result == MessageBoxResult.OK)
            {
                cancel = false;
            }
            else
            {
                // Cancel the burn
                UnlockJobs();
                // The lock and Busy are released before the engine is told to cancel.
                cancel = true;
            }
        }

        // A task cancelled at the insert-media prompt ends without OnComplete or OnError, so it
        // goes back to input like the error Cancel path.
        protected void discTask_OnCancelled()
        {
            cmdBindingErrorCancel_Executed(this, null);
        }

        protected void discTask_OnError(TaskErrorPx error)
        {
            StringBuilder sb = new StringBuilder();
            // ASC 0x30 with ASCQ 0x00, 0x02, 0x04, 0x05 or 0x06 gives the incompatible-media text;
            // any other pair, for example ASC 0x30 with ASCQ 0x01, gives the generic erase
            // failure.
            if ((error.ASC == 0x30) && (error.ASCQ == 0x00 ||
                                        error.ASCQ == 0x02 ||
                                        error.ASCQ == 0x04 ||
                                        error.ASCQ == 0x05 ||
                                        error.ASCQ == 0x06))
            {
                sb.Append((string)TryFindResource("RcsErrIncompatibleMedia"));
            }
            else
            {
                sb.Append((string)TryFindResource("RcsErrErase"));
            }
            ErrorData.Text = sb.ToString();
            // Try Again leads to cmdBindingErrorRetry_Executed, which restarts through the burn
            // click.
            ErrorData.ErrorButtons = ErrorButtons.BUTTON_CANCEL | ErrorButtons.BUTTON_TRYAGAIN;
            ErrorData.ShowAdvanced = true; 
            // The advanced panel shows the sense data as formatted by DiscTaskHelper.
            ErrorData.AdvancedText = DiscTaskHelper.GetSenseError(error);

            TaskState = TaskState.TASK_STATE_ERROR;

            // The path is released so that a retry can lock it again through TryLockPath.
            UnlockJobs();
        }
        #endregion

        #region Event Handlers
        // UI was closed so reset state
        protected void cmdBindingCompleteDone_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UnlockJobs();
            TaskState = TaskState.TASK_STATE_NONE;
            EnableControls(true);
        }

        protected void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UnlockJobs();
            TaskState = TaskState.TASK_STATE_NONE;
            EnableControls(true);
        }

        // Back to input as Cancel does, then the job starts again through the button's path, which
        // checks and locks the drive again.
        protected void cmdBindingErrorRetry_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            cmdBindingErrorCancel_Executed(sender, e);
            OnBurnButtonClick(sender, e);
        }

        protected void OnEjectButtonClicked(object sender, RoutedEventArgs e)
        {
            DrivePx drive = _DriveList.GetSelectedDrive();

            CommonBurnDlg.HandleEjectButtonClick(drive, this);
        }

        protected void OnBurnButtonClick(object sender, RoutedEventArgs e)
        {
            // The drive is taken from the list at click time, so a retry uses whatever is selected
            // then.
            DrivePx drive = _DriveList.GetSelectedDrive();

            // If there is no selected drive do nothing
            if (drive == null)
            {
                return;
            }

            // Locks the drive path so that no other task of the application uses this recorder.
            // If TryLockPath fails a message box has already been shown.
            if (!CommonBurnDlg.TryLockPath(drive, this))
            {
                return;
            }

            // Inputs are disabled and Busy is set before the task exists; Cancel, Done, the
            // startup-error cleanup and the end of the task undo them.
            EnableControls(false);
            Busy = true;

            // The mode follows the EraseMode radio buttons; a full erase just takes longer.
            _ToolTask = _EnginePx.CreateDiscToolTask(drive, (_FullErase.IsChecked == true) ? ToolTaskType.kFullErase : ToolTaskType.kQuickErase);
            // Only _DiscTask is used from here on; the callbacks read it while the task runs.
            _DiscTask = _ToolTask;

            // Handlers are attached before Start so that events raised once the task runs reach
            // this page.
            _DiscTask.OnStart += discTask_OnStart;
            _DiscTask.OnProgress += discTask_OnProgress;
            _DiscTask.OnInsertMedia += discTask_OnInsertMedia;
            _DiscTask.OnError += discTask_OnError;
            _DiscTask.OnComplete += discTask_OnComplete;
            _DiscTask.OnEnd += discTask_OnEnd;
            _DiscTask.OnCancelled += discTask_OnCancelled;

            // Erase tasks are started with the same burn start type as writing tasks; anything
            // other than PR_WRITE_SUCCESS means the job did not start.
            _ProjectResult = _DiscTask.Start(StartDiscTaskType.DT_START_BURN);

            // If the result is not OK then we have an error that prevents starting
            if (_ProjectResult != ProjectResultType.PR_WRITE_SUCCESS)
            {
                // ShowStartupError sets TaskState; TASK_STATE_NONE means no error page was shown,
                // so cleanup has to happen here.
                ShowStartupError();

                // Cleanup if the task did not start up
                if (TaskState == TaskState.TASK_STATE_NONE)
                {
                    UnlockJobs();
                    EnableControls(true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Releases the paths locked by TryLockPath and clears Busy; it is called from the end,
        /// error and insert-media cancel callbacks and from every command handler.
        /// </summary>
        protected void UnlockJobs()
        {
            UnlockPaths();

            Busy = false;
        }

        /// <summary>
        /// Also covers the erase-mode radio buttons, so the mode cannot change while a job holds
        /// the drive.
        /// </summary>
        protected void EnableControls(bool enable)
        {
            _BurnButton.IsEnabled = enable;
            DriveCombobox.IsEnabled = enable;

            _QuickErase.IsEnabled = enable;
            _FullErase.IsEnabled = enable;

            _EjectButton.IsEnabled = enable;
        }

        protected void ShowStartupError()
        {
            // Clears whatever an earlier error left on the error page before it is filled again.
            ErrorData.Reset();

            // True when the result gets an error page; PR_DATA_VIOLATION and PR_WRITE_SUCCESS set
            // it false and return to input with no message.
            bool bValletraCentralNormalError = true;

            switch (_ProjectResult)
            {
                // No drive found: Try Again is offered, since the drive may be connected before
                // the retry.
                case ProjectResultType.PR_NO_RECORDER:
                case ProjectResultType.PR_NO_DEVICE:
                    ErrorData.Text = DiscTaskHelper.LoadString("RcsNoDriveDetected");
                    ErrorData.ErrorButtons = ErrorButtons.BUTTON_CANCEL | ErrorButtons.BUTTON_TRYAGAIN;
                    break;

                case ProjectResultType.PR_DATA_VIOLATION:
                case ProjectResultType.PR_WRITE_SUCCESS:
                    bValletraCentralNormalError = false;
                    break;

                case ProjectResultType.PR_DRIVE_BUSY:
                    // A busy drive offers only Cancel; the message is built from the task that
                    // could not start.
                    ErrorData.ErrorButtons = ErrorButtons.BUTTON_CANCEL;

                    ErrorData.Text = DiscTaskHelper.CreateDriveBusyString(_DiscTask);
                    break;

                default:
                    // For example, a result that is not PR_UNKNOWN gives the erase failure text, a
                    // blank line from the two AppendLine calls, then the result's enum name;
                    // PR_UNKNOWN gives the text alone.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(DiscTaskHelper.LoadString("RcsErrErase"));
                    if (_ProjectResult != ProjectResultType.PR_UNKNOWN)
                    {
                        sb.AppendLine();
                        sb.AppendLine();
                        sb.Append(_ProjectResult.ToString());
                    }
                    ErrorData.Text = sb.ToString();
                    ErrorData.ErrorButtons = ErrorButtons.BUTTON_CANCEL | ErrorButtons.BUTTON_TRYAGAIN;
                    ErrorData.ShowAdvanced = true;
                    ErrorData.AdvancedText = _ProjectResult.ToString();
                    break;
            }

            // Error cases release the lock here; the non-error cases leave the cleanup to the
            // caller, which checks for TASK_STATE_NONE.
            if (bValletraCentralNormalError)
            {
                UnlockJobs();
            }

            if( bValletraCentralNormalError )
            {
                // The startup-error page keeps the inputs disabled until Cancel or Retry
                // re-enables them.
                TaskState = TaskState.TASK_STATE_STARTUP_ERROR;
            }
            else
            {
                TaskState = TaskState.TASK_STATE_NONE;
            }
        }
        #endregion  //Protected Methods

    }
}
