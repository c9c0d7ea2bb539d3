using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;      // for UserControl
using System.Windows.Data;      // For Binding
using System.Windows.Controls.Primitives;
using System.Windows.Input;     // for ExecutedRoutedEventArgs
using System.ComponentModel;    // for DesignerProperties
using Microsoft.Win32;      // for OpenFileDialog
using Valletra.PluginFramework;    // for PluginMgr
using System.Collections.Specialized;   // For StringCollection
using PelvaNia.Framework;   // for RcTaskUI
using Valletra.RCPlugin.RcBurnSupport;
using Valletra.WPF.Windows;   // for MessageBoxWindow
using RCEngineLib;

namespace Valletra.RCPlugin.Copy
{
    public partial class BurnImageTask : RcTaskUI
    {
        private EnginePx        _engine;
        private RecordImageTaskPx _recordImageTask;
        private DiscTaskPx _discTask;
        private bool            _cancelBurn; // Set while a cancel is in progress
        private bool _verifyEnabled;
        private bool    _IsOpenDVD9;

        public BurnImageTask()
        {
            try
            {
                // In the designer no plugin manager is running, so one is set up just so the XAML
                // and its bindings can be created.
                if( DesignerProperties.GetIsInDesignMode(this) && PluginMgr.Current == null ) {
                    IntializePluginMgrForDesigner( new RcBurnSupport.MyPlugin() );
                }

                this.InitializeComponent();

                // We have to do this in both design and runtime mode to populate control during design
                // We have to set the SelectedIndex here because we don't have the items in the MDS XAML
                Binding binding = new Binding("ImageCollection");
                binding.Source = Properties.Settings.Default;
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                binding.IsAsync = true;
                binding.BindsDirectlyToSource = false;
                binding.NotifyOnSourceUpdated = true;
                binding.NotifyOnTargetUpdated = true;
                _SelectImage.SetBinding(ComboBox.ItemsSourceProperty, binding);

                //Next hook up to the items changed so we can do the default selection when we load our saved collection
                _SelectImage.Items.CurrentChanged += Items_CurrentChanged;
            }
            catch (Exception e)
            {
                UTrace.TraceOut.Error(e);
            }

            // This sits outside the try block so that a missing engine always ends in the
            // exception below.
            this._engine = PluginMgr.Current.ServiceList["RCEngine"].GetService(typeof(EnginePxClass)) as EnginePx;

            if (this._engine == null)
            {
                // This dialog is shown in red if an error occurs initializing RCEngine
                Object[] msgArgs = new object[2];
                msgArgs[0] = "RCEngine";
                msgArgs[1] = System.Windows.Application.Current.MainWindow.Title;
                MessageBoxWindow.Show(DiscTaskHelper.LoadString("RcsErrInitializing", msgArgs), MessageBoxButton.OK, MessageBoxImage.Hand);

                // Throw an exception here so the plugin is not loaded.  We cannot function without loading RCEngine.
                throw new System.SystemException("RCEngine failed to start.");
            }

            // Setting up this command target for the progress and complete controls allows the default XAML
            // commands for the done and cancel buttons to work.  You can't use your own since the markup needs
            // to use an actual command.
            ProgressData.CommandTarget = this;
            CompleteData.CommandTarget = this;
            ErrorData.CommandTarget = this;

            _BurnButton.Click += new RoutedEventHandler(_BurnButton_Click);
            _BrowseForImage.Click += new RoutedEventHandler(_BrowseForImage_Click);

            // By default (when opened through clicking the ImageBurn task, not history item), the last item is selected
            if (_SelectImage.Items.Count > 0)
            {
                _SelectImage.SelectedIndex = _SelectImage.Items.Count -1;
            }

            // Now set our default recorder
            SelectDefaultDrive();
        }

        /// <summary>
        /// Reselect the last drive that the user made the primary selection.
        /// </summary>
        void SelectDefaultDrive()
        {
            // With no remembered recorder, the drive list keeps its own default selection.
            if( string.IsNullOrEmpty(Properties.Settings.Default.LastRecorder) )
            {
                return;
            }

            DriveList dl = this.Resources["MyDriveList"] as DriveList;
            foreach( DriveItem drive in dl )
            {
                // Drives are matched by display text and the first match wins. If none matches,
                // the selection is left unchanged.
                if( drive.Description == Properties.Settings.Default.LastRecorder )
                {
                    _DriveSelection.SelectedItem = drive;
                    break;
                }
            }
        }

        // Ejects the tray on the selected drive.
        private void EjectButton_Click( object sender, RoutedEventArgs e )
        {
            DriveList dl = this.Resources["MyDriveList"] as DriveList;
            DrivePx recorder = dl.GetSelectedDrive();
            CommonBurnDlg.HandleEjectButtonClick(recorder, this);
        }

        private void Items_CurrentChanged(object sender, System.EventArgs e)
        {
            //If we have an items collection that has at least one item and nothing was previously selected then we can default to the last entry
            if (_SelectImage.Items.Count > 0 && _SelectImage.SelectedIndex == -1)
            {
                _SelectImage.SelectedIndex = _SelectImage.Items.Count -1;
            }

        }

        #region Disc Task Events

        /// <summary>
        /// Event occurs when the recorder has checked for media
        /// </summary>
        /// <param name="drive"> Drive trying to verify burn media</param>
        /// <param name="cancel">
        /// Whether to proceed with writing or return with the disc having the same status as 
        /// it did when the action was initiated.
        /// Setting this event to true forces a return, setting this event to false is recommended
        /// for most programs.  Clients can choose to stop a recording program by returning true.
        /// </param>
        private void _discTask_OnCheckMedia(DrivePx drive, out bool cancel)
        {
            cancel = false;
            DiscPx currentDisc = drive.get_Disc();
            if (currentDisc.Valid)
            {
                // An open DVD9 is a valid DVD9 disc with free space left. It triggers the
                // unfinalized warning in discTask_OnComplete.
                _IsOpenDVD9 = ((currentDisc.Free > 0) && (currentDisc.PhysicalType == PhysicalMediaType.MT_DVD9));
            }
            else
            {
                // This is reset on every media check so a value from an earlier disc or run does
                // not trigger the warning.
                _IsOpenDVD9 = false;
            }
        }

        // Handle inserting different media on this one
        // This event occurs when the recorder is prompting for media.  You are provide with a media
        // type that allows you to display friendly text about what media is required.  The specified
        // media type can be a poor choice of media when logical type is active (normally is) so your
        // code should provide a complete set of friendly text for all media types.
        /// <summary>
        /// Event occurs when the recorder is prompting for media.  You are provide with a media
        /// type that allows you to display friendly text about what media is required.  The specified
        /// media type can be a poor choice of media when logical type is active (normally is) so your
        /// code should provide a complete set of friendly text for all media types.
        /// </summary>
        /// <param name="drive">Drive trying to insert burn media</param>
        /// <param name="mediaType">Suggested media type to use</param>
        /// <param name="cancel">
        /// Whether to proceed with the recording or abort.
        /// Setting this event to true forces a return, setting this event to false is recommended
        /// for most programs.  Clients can choose to stop a recording program by returning true.
        /// </param> 
        public void discTask_OnInsertMedia(DrivePx drive, NeedMediaType mediaType, out bool cancel)
        {
            MessageBoxResult result;
            // The disc is read from the task's drive, not from the drive argument.
            DiscPx currentDisc = _discTask.drive.get_Disc();

            StringBuilder sb = new StringBuilder();
            bool haveSpecificText = false;

            // Shows custom ui to ask the user to insert Single layered DVD media
            if ((mediaType & NeedMediaType.NM_Blank) != 0
                && !_discTask.drive.DVD9Recorder)
            {
                sb.Append((string)TryFindResource("Copy_NoDVDDLSupport"));
                haveSpecificText = true;
            }
            else
                if ((mediaType & NeedMediaType.NM_Blank) != 0
                    && (mediaType & NeedMediaType.NM_DVD) != 0
                    && (currentDisc.PhysicalType == PhysicalMediaType.MT_DVD5)
                || ((mediaType & NeedMediaType.NM_Blank) != 0
                    && (mediaType & NeedMediaType.NM_DVD9) != 0
                    && (currentDisc.PhysicalType == PhysicalMediaType.MT_DVD9))
                || ((mediaType & NeedMediaType.NM_DVD9) != 0
                    && (currentDisc.PhysicalType == PhysicalMediaType.MT_DVD9)))
                {
                    sb.Append(DiscTaskHelper.LoadString("RcsNotSupported"));
                    haveSpecificText = true;
                }

            if (haveSpecificText)
            {
                result = CommonBurnDlg.PromptForMediaWithText(drive, sb.ToString(), mediaType);
            }
            else
            {
                result = CommonBurnDlg.PromptForMedia(drive, mediaType);
            }

            // Anything other than OK, including closing the prompt, cancels the recording.
            if (result == MessageBoxResult.OK)
            {
                cancel = false;
            }
            else
            {
                cancel = true;
            }
        }

        /// <summary>
        /// This event is fired when an error occurs on the task.
        /// We show the error and re-enable the controls if the task is idle.
        /// </summary>
        public void discTask_OnError(TaskErrorPx Error)
        {
            // If an error occurs then we need to display that
            CopyHelper.ShowErrorInfo(Error, this, _discTask);

            // The control re-enable also releases the drive lock, so it happens only once the task
            // is idle and nothing is still using the recorder.
            if (this.TaskState == TaskState.TASK_STATE_IDLE)
            {
                EnableControls();
            }
        }
        /// <summary>
        /// This event is fired when a task complete event occurs on the text instance.
        /// We fire the task done event and leave the window the same or clear it.
        /// </summary>
        public void discTask_OnComplete()
        {
            if (_IsOpenDVD9)
            {
                MessageBoxWindow.Show(DiscTaskHelper.LoadString("RcsWarnDLUnfinalized"), MessageBoxButton.OK, MessageBoxImage.Information);
            }


            this.CompleteData.ShowDone = true;
            this.CompleteData.Text = (string)TryFindResource("RcsTaskCompleteSuccess");
            this.CompleteData.ShowDiscLabeler = false; // Leave this last so it can override the ShowDone.
            this.CompleteData.ShowMakeAnother = false;
            this.TaskState = TaskState.TASK_STATE_COMPLETE;

            // ImageCollection has no default value, so it stays null until something is first
            // assigned to it.
            if (Properties.Settings.Default.ImageCollection == null)
            {
                Properties.Settings.Default.ImageCollection = new StringCollection();
            }

            // If the collection does not contain our image, then add it
            if (!Properties.Settings.Default.ImageCollection.Contains(_recordImageTask.ImageFilePath))
            {
                // Add the image when it was completed to success
                Properties.Settings.Default.ImageCollection.Add(_recordImageTask.ImageFilePath);

                // Remove any additional items to maintain 10 max
                while (Properties.Settings.Default.ImageCollection.Count > 10)
                {
                    Properties.Settings.Default.ImageCollection.RemoveAt(0);
                }

                // Save off the user MRU collection
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Indicates the recorder was cancelled
        /// </summary>
        public void discTask_OnCancelled()
        {
            EnableControls();
            this.TaskState = TaskState.TASK_STATE_IDLE;
        }

        /// <summary>
        /// This event is fired during operations such as erasing, formatting and recording.
        /// Use this event to provide for user feedback such as progress bars, remaining time, and so on.
        /// </summary>
        /// <param name="progress">Object that provides progress status during tasks such as recording</param>
        public void discTask_OnProgress(TaskProgressPx progress)
        {
            // Assigning to strings like _CurrentSpeed.Text causes a small memory leak.  Better to use what is already
            // been done like here.
            ProgressData.CurrentSpeed = progress.CurrentSpeed;
            ProgressData.TargetSpeed = progress.TargetSpeed;
            ProgressData.Percent = progress.Percent;
            ProgressData.SecondsLeft = progress.TimeLeft;
            ProgressData.TargetSpeed = progress.TargetSpeed;
            ProgressData.AdditionalText = DiscTaskHelper.FormatProgressTextKB(progress);
            ProgressData.DriveText = _recordImageTask.drive.GetDescription(PluginMgr.Current.Language);

            // The first progress event moves the view to busy. The check avoids resetting the
            // state on every progress tick.
            if (this.TaskState != TaskState.TASK_STATE_BUSY)
            {
                this.TaskState = TaskState.TASK_STATE_BUSY;
            }

            // While a cancel is pending the phase is ignored. Phases other than the three below
            // leave the previous text in place.
            if (_cancelBurn)
            {
                ProgressData.Text = (string)TryFindResource("RcsCanceling");
            }
            else
            {
                switch (progress.Phase)
                {
                    case ProgressPhaseType.PROGRESS_PHASE_RECORD:
                        // The combined text is shown only when verify is on and the disc at start
                        // was BD-RE.
                        if (_verifyEnabled && _discTask.DiscAtStart.BDRE)
                        {
                            ProgressData.Text = (string)TryFindResource("RcsRecordingAndVerifying");
                        }
                        else
                        {
                            ProgressData.Text = (string)TryFindResource("RcsRecording");
                        }
                        break;
                    case ProgressPhaseType.PROGRESS_PHASE_VERIFY:
                        ProgressData.Text = (string)TryFindResource("RcsVerifying");
                        break;
                    case ProgressPhaseType.PROGRESS_PHASE_ReadingImage:
                        ProgressData.Text = (string)TryFindResource("RcsSavingImage");
                        break;
                }
            }
        }

        #endregion

        #region Progress and Complete Events
        /// <summary>
        /// Handler for the cancel command target
        /// Note this only gets hooked up if the control was assigned the command target and the task is burning
        /// </summary>
        private void cmdBindingProgressCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The flag is set before cancel() so progress events that arrive while cancelling show
            // the canceling text instead of a phase.
            _cancelBurn = true;

            _discTask.cancel();
        }

        /// <summary>
        /// Handler for the done command target
        /// Note this only gets hooked up if the control was assigned the command target and the task is complete
        /// </summary>
        private void cmdBindingDone_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.TaskState = TaskState.TASK_STATE_IDLE;
            EnableControls();
        }

        /// <summary>
        /// Handler for the make another command target
        /// </summary>
        private void cmdBindingMakeAnother_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The controls are still disabled from the previous burn, because discTask_OnComplete
            // does not re-enable them. RunJob can therefore start directly.
            this.TaskState = TaskState.TASK_STATE_IDLE;

            //Start the job
            RunJob();
        }

        /// <summary>
        /// Handler for the disc labeler command target
        /// </summary>
        private void cmdBindingDiscLabeler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This will not be executable since our ShowDiscLabeler will be false
            // We just need the command to be connected.
        }
        #endregion

        #region Error Events

        /// <summary>
        /// Handler for the error ok command target
        /// </summary>
        private void cmdBindingErrorOk_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.TaskState = TaskState.TASK_STATE_IDLE;
            EnableControls();
        }

        /// <summary>
        /// Handler for the error retry command target
        /// </summary>
        private void cmdBindingErrorRetry_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.TaskState = TaskState.TASK_STATE_IDLE;
            // Retry runs the whole job again through the make-another path, including ConfigureJob
            // and the drive lock.
            cmdBindingMakeAnother_Executed(sender, e);
        }

        /// <summary>
        /// Handler for the error cancel command target
        /// </summary>
        private void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EnableControls();
            this.TaskState = TaskState.TASK_STATE_IDLE;
        }
        #endregion

        private void _BrowseForImage_Click( object sender, RoutedEventArgs e )
        {
            OpenFileDialog browseForImageDialog = new OpenFileDialog();
            browseForImageDialog.ValidateNames = true;
            browseForImageDialog.Multiselect = false;

            StringBuilder sb = new StringBuilder();
            sb.Append(FindResource("Copy_AllImages"));
            // A trailing "|" would leave an unpaired description/pattern entry, which the
            // OpenFileDialog.Filter setter rejects with an exception.
            if (sb.ToString().EndsWith("|"))
                sb.Remove(sb.Length - 1, 1);

            browseForImageDialog.Filter = sb.ToString();
            browseForImageDialog.FilterIndex = 1;
            browseForImageDialog.RestoreDirectory = true;

            // Get the last browsed directory or use the default image directory
            string browseDir = Properties.Settings.Default.LastBrowseDir;
            if (String.IsNullOrEmpty(browseDir))
            {
                // Use the documents folder
                browseDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // Update for the currently selected item if there is one
            if (_SelectImage.SelectedItem != null)
            {
                // Let use the current image selected if there is one.
                browseForImageDialog.FileName = _SelectImage.SelectedItem.ToString();
                browseDir = System.IO.Path.GetDirectoryName(_SelectImage.SelectedItem.ToString());
            }
            browseForImageDialog.InitialDirectory = browseDir;

            // This dialog is modal and not a child window, but the code behind sets the PresentationSource which will in
            // turn capture TopLevelWindow and set it to this.  Use dialog class for any child windows and the CW2 way to
            // display the common dialogs.
            if (browseForImageDialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
            {
                bool alreadyExists = false;
                int location = _SelectImage.Items.Count;

                // Take care of importing a "(()n)" filename. Generally an iterated name.
                browseForImageDialog.FileName = MainGIPath(browseForImageDialog.FileName);

                // First lets check our existing MRU list to see if any match
                for ( location = 0; location < _SelectImage.Items.Count; location++ )
                {
                    if (_SelectImage.Items.GetItemAt(location).ToString().ToLower().CompareTo(browseForImageDialog.FileName.ToLower()) == 0)
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                // If the file does not already exist, insert as new item into MRU list and save
                if (!alreadyExists)
                {
                    if (Properties.Settings.Default.ImageCollection == null)
                    {
                        Properties.Settings.Default.ImageCollection = new StringCollection();
                    }

                    // After the case-insensitive check above, this exact-string check keeps the
                    // stored list free of duplicates.
                    if (!Properties.Settings.Default.ImageCollection.Contains(browseForImageDialog.FileName))
                    {
                        Properties.Settings.Default.ImageCollection.Add(browseForImageDialog.FileName);

                        while (Properties.Settings.Default.ImageCollection.Count > 10)
                        {
                            Properties.Settings.Default.ImageCollection.RemoveAt(0);
                        }

                        Properties.Settings.Default.Save();
                        Properties.Settings.Default.Reload();
                        // Location is taken from the reloaded collection. A newly added path is
                        // always its last entry, even after trimming to 10.
                        location = Properties.Settings.Default.ImageCollection.Count-1;
                    }
                }

                // Select the item
                _SelectImage.SelectedIndex = location;

                // Save off the location selection
                Properties.Settings.Default.LastBrowseDir = browseForImageDialog.FileName.Remove(browseForImageDialog.FileName.Length-browseForImageDialog.SafeFileName.Length);
                Properties.Settings.Default.Save();
            }
        }


        // user may have pasted image file to burn image file path. 
        // Check it since neither mds2.8 nor rebuilt task fully support gi.
        private string MainGIPath(string giPath)
        {
            // Any parse failure lands in the catch below and the path is returned unchanged.
            // Examples are digits that are not a number, or a "(" at index 0, which makes
            // Substring(lastIx - 1) throw.
            if (giPath == null)
                return null;

            try
            {
                string result = giPath;
                string extStr = System.IO.Path.GetExtension(result);
                // if it is a gi file
                if (String.Compare(extStr, ".gi", true) == 0)
                {
                    string nextGINameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(result);
                    if (!String.IsNullOrEmpty(nextGINameWithoutExt)
                        && nextGINameWithoutExt.EndsWith(")"))
                    {
                        int lastIx = nextGINameWithoutExt.LastIndexOf("(");
                        if (-1 != lastIx)
                        {
                            if (nextGINameWithoutExt.Substring(lastIx - 1, 1) == " ")
                            {
                                int lastLen = nextGINameWithoutExt.Length;
                                string valStr = nextGINameWithoutExt.Substring(lastIx + 1, lastLen - lastIx - 2).Replace("_", string.Empty);
                                // Only a nonzero counter is stripped. "C:\img\disc (2).gi" gives
                                // name "disc (2)", lastIx 5, lastLen 8 and valStr "2", so the
                                // result is "C:\img\disc.gi". "disc (0).gi" is left as is, and
                                // "disc (1_2).gi" reads as 12 because underscores are dropped.
                                if (Convert.ToInt32(valStr, 10) != 0)
                                {
                                    result = System.IO.Path.GetDirectoryName(result).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + nextGINameWithoutExt.Remove(lastIx - 1, lastLen - lastIx + 1) + extStr;
                                }
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                UTrace.TraceOut.Error(e);
            }

            return giPath;
        }

        private void _BurnButton_Click(object sender, RoutedEventArgs e)
        {
            DriveList dl = this.Resources["MyDriveList"] as DriveList;

            // If there is no selected drive do nothing
            if( dl.GetSelectedDrive() == null )
            {
                return;
            }

            DisableControls();

            // Run the job
            RunJob();
        }

        // Create our new task object and start it up now that we got what we wanted
        private void RunJob()
        {
            this.ProgressData.Percent = 0;
            // Cleared per run so a cancel from the previous run does not show "canceling" text
            // during the new one.
            _cancelBurn = false;

            // Create the necessary objects here
            ConfigureJob();

            // Locks the _discTask.drive.Path so that no other application tasks using this same
            // destination recorder path begin.
            // If the TryLockPath() call fails a message box will already have been displayed,
            // so only the controls are given back.
            if (!CommonBurnDlg.TryLockPath(_discTask.drive, this))
            {
                EnableControls();
                return;
            }

            // This must follow ConfigureJob, because IsVerifyNeeded reads ImageLogicalType from
            // the _discTask that ConfigureJob sets up.
            ConfigureVerify();

            // Start the disc task.
            StartDiscTaskType startFlags = StartDiscTaskType.DT_START_BURN
                                         | (_verifyEnabled ? StartDiscTaskType.DT_START_VERIFY : 0);

            ProjectResultType res = _discTask.Start(startFlags);

            // If the result is not OK then we have an error that prevents starting
            if (res != ProjectResultType.PROJRES_OK)
            {
                CopyHelper.ShowStartupError(res, this, _discTask);

                // Cleanup if burn did not start up
                if (this.TaskState == TaskState.TASK_STATE_IDLE)
                {
                    EnableControls();
                }
            }
        }

        /// <summary>
        /// Creates the task that burns the selected image to the selected recorder and attaches this
        /// screen's handlers to it.
        /// </summary>
        private void ConfigureJob()
        {
            DriveList dl = this.Resources["MyDriveList"] as DriveList;
            _recordImageTask = _engine.CreateRecordImageTask(dl.GetSelectedDrive(), _SelectImage.SelectedItem as string);
            _discTask = _recordImageTask;
            _discTask.OnProgress += new TaskProgressEventHandler(discTask_OnProgress);
            _discTask.OnError += new TaskErrorEventHandler(discTask_OnError);
            _discTask.OnComplete += new TaskEventHandler(discTask_OnComplete);
            _discTask.OnCancelled += new TaskEventHandler(discTask_OnCancelled);
            _discTask.OnInsertMedia += new InsertMediaEventHandler(discTask_OnInsertMedia);
            _discTask.OnCheckMedia += new CheckMediaEventHandler(_discTask_OnCheckMedia);

            // Remembered so the next burn starts with the same recorder (SelectDefaultDrive).
            Properties.Settings.Default.LastRecorder = ((DriveItem)_DriveSelection.SelectedItem).Description;
            Properties.Settings.Default.Save();
        }

        private void ConfigureVerify()
        {
            // don't enable verify if it's not needed
            _verifyEnabled = IsVerifyNeeded();
            if (_verifyEnabled)
            {
                RecordDiscTaskPx discTask = _discTask as RecordDiscTaskPx;
                // BD fast write is switched on only for runs that also verify.
                discTask.EnableBDFastWrite = true;
            }
        }


        /// <summary>
        /// Based on the type of media, decide if a verify is necessary given the current properties.Settings.
        /// 
        /// NOTE: DVD+R DL is not currently supported.
        /// </summary>
        /// <returns> True if verify is necessary </returns>
        private bool IsVerifyNeeded()
        {
            bool verifyNeeded = false;
            // VerifyEnabled defaults to False, so verification is off until the user turns it on.
            // Only the listed image logical types are verified; any other type burns without
            // verify.
            if (Properties.Settings.Default.VerifyEnabled)
            {
                    // do not verify for multisession or dvd5/dvd9
                    // or burning image file when recording media is  CD-RW or -RW
                    RecordImageTaskPx taskPx = _discTask as RecordImageTaskPx;
                    if (taskPx.ImageLogicalType == MediaLogicalType.MLT_Audio
                        || taskPx.ImageLogicalType == MediaLogicalType.MLT_CD
                        || taskPx.ImageLogicalType == MediaLogicalType.MLT_DVD4
                        || taskPx.ImageLogicalType == MediaLogicalType.MLT_DVD1
                        || taskPx.ImageLogicalType == MediaLogicalType.MLT_BD)
                    {
                        verifyNeeded = true;
                    }
            }

            return verifyNeeded;
        }

        /// <summary>
        /// Enables media controls including start button, drive pulldown, image selection and eject.
        /// Normally called when the task is finished or cancelled.
        /// </summary>
        private void EnableControls()
        {
            _BurnButton.IsEnabled = true;
            _DriveSelection.IsEnabled = true;
            _SelectImage.IsEnabled = true;
            _BrowseForImage.IsEnabled = true;
            _EjectButton.IsEnabled = true;

            // This is where the recorder path lock taken in RunJob is released, so it must run
            // whenever a burn ends.
            this.Busy = false;

            // Unlocks the _discTask.drive.Path
            // So that any other application tasks using this same 
            // destination recorder path can begin.
            this.UnlockPaths();
        }

        /// <summary>
        /// Disables media controls including start button, drive pulldown, image selection and eject.
        /// Normally called when the task is initiated.
        /// </summary>
        private void DisableControls()
        {
            _BurnButton.IsEnabled = false;
            _DriveSelection.IsEnabled = false;
            _SelectImage.IsEnabled = false;
            _BrowseForImage.IsEnabled = false;
            _EjectButton.IsEnabled = false;

            // Marks the task busy until EnableControls clears it.
            this.Busy = true;
        }
    }
}
