/*
 * Screen that saves the disc in a chosen drive to an image file through the RC engine. The
 * constructor fetches the engine, wires the buttons, and pre-fills a timestamped file name and the
 * last-used drive from settings. A save click disables the inputs, and StartJob then calls
 * ConfigureJob to build a fresh image task and subscribe this screen's handlers, locks the path
 * and starts the task. From then on, engine callbacks move TaskState through progress, complete,
 * error or cancelled. The command handlers bound to those states call EnableControls, which also
 * releases the path lock. Settings persist the browse folder, the reader description and a list of
 * recent images.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using Microsoft.Win32;
using Valletra.WPF;
using Valletra.WPF.Windows;
using Valletra.RCPlugin.Copy.Properties;
using Valletra.RCPlugin.RcBurnSupport;
using PelvaNia.Framework;
using Valletra.PluginFramework;
using RCEngineLib;

namespace Valletra.RCPlugin.Copy
{
    /// <summary>
    /// Interaction logic for SaveImageTask.xaml
    /// </summary>
    public partial class SaveImageTask : RcTaskUI
    {
        /// <summary>
        /// Set by the progress-cancel command and read by discTask_OnProgress to show "canceling"
        /// text; ConfigureJob clears it for each run.
        /// </summary>
        public bool _cancelBurn = false;
        private RCEngineLib.EnginePx _engine;
        /// <summary>
        /// After ConfigureJob this holds the same object as _createImageTask, typed as the base
        /// task for event wiring, Start and cancel.
        /// </summary>
        public RCEngineLib.DiscTaskPx _discTask;
        private RCEngineLib.CreateImageTaskPx _createImageTask;

        /// <summary>
        /// Initializes a new instance of the SaveImageTask class.
        /// </summary>
        public SaveImageTask()
        {
            // Only designer setup and InitializeComponent are guarded; their exceptions are traced
            // and construction continues to the engine lookup.
            try
            {
                // In the designer no plugin manager exists, so one is created; otherwise
                // PluginMgr.Current would be null on the lookup below.
                if (DesignerProperties.GetIsInDesignMode(this) &&
                    PluginMgr.Current == null)
                {
                    base.IntializePluginMgrForDesigner(new Valletra.RCPlugin.RcBurnSupport.MyPlugin());
                }

                this.InitializeComponent();
            }
            catch (Exception err)
            {
                UTrace.TraceOut.Error(err);
            }

            // The as-cast yields null when the service is not an EnginePx, which takes the error
            // path below.
            _engine = PluginMgr.Current.ServiceList["RCEngine"].GetService(typeof(RCEngineLib.EnginePxClass)) as RCEngineLib.EnginePx;
            if (_engine == null)
            {
                // Error window and abort.

                Valletra.WPF.Windows.MessageBoxWindow.Show(
                    DiscTaskHelper.LoadString("RcsErrInitializing", "RCEngine", Application.Current.MainWindow.Title),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                // Construction is abandoned after the user has seen the message, so no screen
                // exists without an engine.
                throw new SystemException("RCEngine failed to start.");
            }

            // Commands raised from the progress, complete and error data are targeted at this
            // control, where the cmdBinding handlers below react to them.
            ProgressData.CommandTarget = this;
            CompleteData.CommandTarget = this;
            ErrorData.CommandTarget = this;

            _BurnButton.Click += new RoutedEventHandler(_BurnButton_Click);
            _BrowseForImage.Click += new RoutedEventHandler(_BrowseForImage_Click);

            // New burns start off where the last ones were finished
            UpdateDefaultImageName();
            // Runs after InitializeComponent because it needs the MyDriveList resource and the
            // _DriveSelection control.
            SelectDefaultDrive();
        }

        /// <summary>
        /// Builds a default name from the last browse folder, or the user's Documents folder when
        /// none is saved, plus the current time, so repeated saves get distinct names.
        /// </summary>
        private void UpdateDefaultImageName()
        {
            String lastDir = Settings.Default.LastBrowseDir;
            if (String.IsNullOrEmpty(lastDir))
            {
                lastDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            // Produces "<dir><sep>YYYYMMDD-HHMM.gi" with two-digit month, day, hour and minute;
            // trailing separators are trimmed so exactly one separator joins the folder and the
            // name.
            _SelectImage.Text = string.Format("{0}{6}{1:D2}{2:D2}{3:D2}-{4:D2}{5:D2}.gi",
                lastDir.TrimEnd(Path.DirectorySeparatorChar),
                DateTime.Now.Year,
                DateTime.Now.Month,
                DateTime.Now.Day,
                DateTime.Now.Hour,
                DateTime.Now.Minute,
                Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Ejects whichever drive is currently selected in the list.
        /// </summary>
        private void EjectButton_Click(object sender, RoutedEventArgs e)
        {
            DriveList MyDriveList = Resources["MyDriveList"] as DriveList;
            DrivePx ActiveDrive = MyDriveList.GetSelectedDrive();
            CommonBurnDlg.HandleEjectButtonClick(ActiveDrive, this);
        }

        /// <summary>
        /// Matches the saved LastReader against each drive's Description; the first match wins, and
        /// with no match the selection is left unchanged.
        /// </summary>
        private void SelectDefaultDrive()
        {
            // Start off with the drive they used last time
            if (string.IsNullOrEmpty(Settings.Default.LastReader)) return;

            DriveList MyDriveList = Resources["MyDriveList"] as DriveList;

            foreach (DriveItem drive in MyDriveList)
            {
                if (drive.Description == Settings.Default.LastReader)
                {
                    _DriveSelection.SelectedItem = drive;
                    break;
                }
            }
        }

        private void _BrowseForImage_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            StringBuilder filterString = new StringBuilder();
            // The filter is the two resource strings concatenated; a trailing "|" is stripped so
            // the combined filter does not end with an empty segment.
            filterString.Append(FindResource("Copy_ImgGI"));
            filterString.Append(FindResource("Copy_ImgISO"));

            if (filterString.ToString().EndsWith("|"))
            {
                // Remove trailing "|" character
                filterString.Remove(filterString.Length - 1, 1);
            }

            // With no saved folder, the dialog starts in the folder of the current path in the
            // text box.
            String lastDir = Settings.Default.LastBrowseDir;
            if (String.IsNullOrEmpty(lastDir))
            {
                lastDir = System.IO.Path.GetDirectoryName(_SelectImage.Text);
            }

            // The extension is dropped so that the extension comes from whichever filter the user
            // picks.
            saveFileDialog.FileName = System.IO.Path.GetDirectoryName(_SelectImage.Text).TrimEnd(System.IO.Path.DirectorySeparatorChar)
                                    + System.IO.Path.DirectorySeparatorChar
                                    + System.IO.Path.GetFileNameWithoutExtension(_SelectImage.Text);
            saveFileDialog.InitialDirectory = lastDir;
            saveFileDialog.Filter = filterString.ToString();
            // An existing file can be chosen without a confirmation prompt.
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.ValidateNames = true;

            // ShowDialog returns a nullable bool; null is treated like a cancel.
            if ((saveFileDialog.ShowDialog(Application.Current.MainWindow) ?? false))
            {
                _SelectImage.Text = saveFileDialog.FileName;

                // Cuts the file name and its preceding separator off to store only the folder: for
                // "C:\img\disc.iso", 15 - 8 - 1 = 6 characters, giving "C:\img".
                Settings.Default.LastBrowseDir = saveFileDialog.FileName.Remove(saveFileDialog.FileName.Length
                                                                              - saveFileDialog.SafeFileName.Length
                                                                              - 1);
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Undoes DisableControls and also releases the path lock that StartJob takes with
        /// TryLockPath.
        /// </summary>
        private void EnableControls()
        {
            _SelectImage.IsEnabled = true;
            _DriveSelection.IsEnabled = true;
            _BurnButton.IsEnabled = true;
            _BrowseForImage.IsEnabled = true;
            _EjectButton.IsEnabled = true;
            this.Busy = false;
            this.UnlockPaths();
        }

        /// <summary>
        /// Only locks the inputs and marks the screen busy; the path lock is taken later, in
        /// StartJob.
        /// </summary>
        private void DisableControls()
        {
            _SelectImage.IsEnabled = false;
            _DriveSelection.IsEnabled = false;
            _BurnButton.IsEnabled = false;
            _BrowseForImage.IsEnabled = false;
            _EjectButton.IsEnabled = false;
            this.Busy = true;
        }

        private void _discTask_OnEnd()
        {
        }

        /// <summary>
        /// Creates the image task that saves the disc in the selected drive to the file named in
        /// the text box, and attaches this screen's handlers to it. Returns false when no drive is
        /// selected.
        /// </summary>
        private bool ConfigureJob()
        {
            DriveList MyDriveList = Resources["MyDriveList"] as DriveList;
            DrivePx source = MyDriveList.GetSelectedDrive();
            if (source == null)
            {
                return false;
            }

            // Cleared per run so a cancel from the previous run does not show "canceling" text.
            _cancelBurn = false;
            // A new task object is created on each call, and the handlers below are attached to
            // that new object.
            _createImageTask = _engine.CreateCreateImageTask(source, _SelectImage.Text);
            _discTask = _createImageTask;
            _discTask.OnProgress += new TaskProgressEventHandler(discTask_OnProgress);
            _discTask.OnError += new TaskErrorEventHandler(discTask_OnError);
            _discTask.OnComplete += new TaskEventHandler(discTask_OnComplete);
            _discTask.OnCancelled += new TaskEventHandler(discTask_OnCancelled);
            _discTask.OnEnd += new TaskEventHandler(_discTask_OnEnd);
            _discTask.OnInsertMedia += new InsertMediaEventHandler(discTask_OnInsertMedia);
            _discTask.OnCheckMedia += new CheckMediaEventHandler(_discTask_OnCheckMedia);

            // Remembered so the next save starts with the same drive (SelectDefaultDrive).
            Settings.Default.LastReader = ((DriveItem)_DriveSelection.SelectedItem).Description;
            Settings.Default.Save();
            return true;
        }

        /// <summary>
        /// The drive check runs before DisableControls, so clicking with no drive selected changes
        /// nothing.
        /// </summary>
        private void _BurnButton_Click(object sender, RoutedEventArgs e)
        {
            DriveList MyDriveList = Resources["MyDriveList"] as DriveList;
            if (MyDriveList.GetSelectedDrive() == null)
            {
                return;
            }

            DisableControls();

            StartJob();
        }

        /// <summary>
        /// Shared by the save button and the retry command. The steps run in order: build the task,
        /// lock the drive's path, then start; if building or locking fails, the controls are
        /// restored and the method returns.
        /// </summary>
        private void StartJob()
        {
            if (!ConfigureJob())
            {
                EnableControls();
                return;
            }

            if (!CommonBurnDlg.TryLockPath(_discTask.drive, this))
            {
                EnableControls();
                return;
            }

            ProjectResultType result = _discTask.Start(StartDiscTaskType.startDiscTaskCreateImage);
            if (result != ProjectResultType.projectResult_OK)
            {
                switch (result)
                {
                    // A shortage of space for the image becomes a warning with OK/Cancel that
                    // names the kilobytes the task needs.
                    case ProjectResultType.kePR_NotEnoughSpaceForGI_OnTemporaryDrive: // Not enough disk space for the image
                        ErrorData.Reset();
                        ErrorData.ErrorButtons = ErrorButtons.OkCancel;
                        ErrorData.Text = string.Format(TryFindResource("RcsErrDiskSpace") as string, DiscTaskHelper.FormatKB(_createImageTask.NeededKB));
                        this.TaskState = TaskState.Warning;
                        break;
                    default:
                        CopyHelper.ShowStartupError(result, this, _discTask);
                        break;
                }

                // Controls are re-enabled here only when the error display left TaskState at
                // NotStarted; otherwise the shown error or warning state's command handlers do it.
                if (this.TaskState == TaskState.NotStarted)
                {
                    EnableControls();
                }
            }
        }

        /// <summary>
        /// Checks the disc in the selected drive rather than the drive argument: a DVD-9 disc in a
        /// drive without DVDMinus9Recorder prompts the user, and answering No cancels. Every other
        /// case continues.
        /// </summary>
        private void _discTask_OnCheckMedia(DrivePx drive, out bool cancel)
        {
            bool cancelParam = false;
            DriveList MyDriveList = Resources["MyDriveList"] as DriveList;
            DrivePx burner = MyDriveList.GetSelectedDrive();
            DiscPx disc = burner.get_Disc(DiscInfoType.dit_Reserved);

            // Check whether the drive supports burning DVD-R double layer media.
            if (disc.Valid &&
                disc.PhysicalType == PhysicalType.pt_DVD &&
                disc.DVD9 &&
                !burner.DVDMinus9Recorder)
            {
                // Illegal combination selected. Ask user if they want to continue anyway.
                if (MessageBoxResult.No ==
                      MessageBoxWindow.Show(
                        (string)FindResource("Copy_NeedDashRDLRecorder"),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning))
                {
                    cancelParam = true;
                }
                cancel = cancelParam ;
                return;
            }

            cancel = false;
        }

        /// <summary>
        /// Any answer other than OK to the media prompt cancels the task.
        /// </summary>
        public void discTask_OnInsertMedia(DrivePx drive, NeedMediaType mediaType, out bool cancel)
        {
            MessageBoxResult result = CommonBurnDlg.PromptForMedia(drive, mediaType);
            if (result == MessageBoxResult.OK)
            {
                cancel = false;
                return;
            }
            else
            {
                cancel = true;
                return;
            }
        }

        /// <summary>
        /// A missing-source error gets its own read-disc message with OK/Cancel and advanced
        /// details; every other error is passed to CopyHelper.ShowErrorInfo.
        /// </summary>
        public void discTask_OnError(TaskErrorPx Error)
        {
            if (Error.Error == ProjectResultType.projectResult_NoSource)
            {
                this.ErrorData.Reset();
                this.ErrorData.Text = (string)FindResource("RcsErrorReadDisc");
                this.ErrorData.ErrorButtons = ErrorButtons.OkCancel;
                this.ErrorData.ShowAdvanced = true;
                this.TaskState = TaskState.Error;
                return;
            }

            CopyHelper.ShowErrorInfo(Error, this, _discTask);
        }

        /// <summary>
        /// Marks the task complete, then records the image path in the recent-images list in
        /// settings. A path already in the list is neither added again nor moved.
        /// </summary>
        public void discTask_OnComplete()
        {
            this.CompleteData.ShowDone = true;
            this.CompleteData.Text = TryFindResource("RcsTaskCompleteSuccess") as string;
            this.TaskState = TaskState.Complete;

            try
            {
                // The collection may be null in fresh settings, so it is created before use.
                if (Settings.Default.ImageCollection == null)
                {
                    Settings.Default.ImageCollection = new System.Collections.Specialized.StringCollection();
                }

                if (!Settings.Default.ImageCollection.Contains(_createImageTask.ImageFilePath))
                {
                    Settings.Default.ImageCollection.Add(_createImageTask.ImageFilePath);

                    // Keeps at most 10 entries by dropping the oldest at index 0; adding an 11th
                    // path removes one entry.
                    while (Settings.Default.ImageCollection.Count > 10)
                    {
                        Settings.Default.ImageCollection.RemoveAt(0);
                    }

                    Settings.Default.Save();
                    // Reload re-reads the saved values so the in-memory settings match what was
                    // persisted.
                    Settings.Default.Reload();
                }
            }
            catch (Exception err)
            {
                UTrace.TraceOut.Error(err);
            }
        }

        /// <summary>
        /// Returns the screen to its idle state with inputs re-enabled.
        /// </summary>
        public void discTask_OnCancelled()
        {
            this.TaskState = TaskState.NotStarted;
            this.EnableControls();
        }

        /// <summary>
        /// Copies speed, percent and time figures on every callback and switches TaskState to
        /// InProgress on the first one. After that, the text is set by phase.
        /// </summary>
        public void discTask_OnProgress(TaskProgressPx progress)
        {
            this.ProgressData.CurrentSpeed = progress.CurrentSpeed;
            this.ProgressData.Percent = progress.Percent;
            this.ProgressData.SecondsLeft = progress.TimeLeft;
            this.ProgressData.TargetSpeed = progress.TargetSpeed;

            this.ProgressData.AdditionalText = DiscTaskHelper.FormatProgressTextKB(progress);

            this.ProgressData.DriveText = _discTask.drive.GetDescription(PluginMgr.Current.Language);

            if (this.TaskState != TaskState.InProgress)
            {
                this.TaskState = TaskState.InProgress;
            }

            // Once a cancel is requested, "canceling" replaces the phase text for every remaining
            // progress update.
            if (this._cancelBurn)
            {
                this.ProgressData.Text = this.TryFindResource("RcsCanceling") as string;
                return;
            }

            switch (progress.Phase)
            {
                case RCEngineLib.ProgressPhaseType.progressPhaseDataWritePass:
                    // A BD-RE disc present at start shows the combined recording-and-verifying
                    // text.
                    if (_discTask.DiscAtStart.BDRE)
                    {
                        this.ProgressData.Text = TryFindResource("RcsRecordingAndVerifying") as string;
                    }
                    else
                    {
                        this.ProgressData.Text = TryFindResource("RcsRecording") as string;
                    }
                    break;
                case RCEngineLib.ProgressPhaseType.progressPhaseDataVerify:
                    this.ProgressData.Text = TryFindResource("RcsVerifying") as string;
                    break;
                case RCEngineLib.ProgressPhaseType.progressPhaseDVDLayerBreakAdj:
                    this.ProgressData.Text = TryFindResource("RcsSavingImage") as string;
                    break;
                // Other phases leave the previous text in place.
                default:
                    return;
            }
        }

        #region Standard UI interaction functions
        private void cmdBindingProgressCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The flag is set before cancel() so the next progress callback already shows
            // "canceling" text.
            this._cancelBurn = true; //will give more responsive custom cancel text than CanCancel
            this._discTask.cancel();
        }

        private void cmdBindingErrorRetry_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.TaskState = TaskState.NotStarted;
            // The controls are still disabled from the failed run; StartJob builds a fresh task
            // and tries again.
            this.StartJob();
        }

        /// <summary>
        /// OK and Cancel on the error panel both return the screen to idle.
        /// </summary>
        private void cmdBindingErrorOk_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.TaskState = TaskState.NotStarted;
            EnableControls();
        }

        private void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EnableControls();
            this.TaskState = TaskState.NotStarted;
        }

        /// <summary>
        /// A new default name is generated so the next save does not reuse the finished file's
        /// name.
        /// </summary>
        private void cmdBindingDone_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EnableControls();
            UpdateDefaultImageName();
            this.TaskState = TaskState.NotStarted;
        }
        #endregion
    }
}
