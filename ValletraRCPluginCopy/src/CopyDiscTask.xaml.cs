using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Valletra.PluginFramework;
using RCEngineLib;
using PelvaNia.Framework;
using Valletra.RCPlugin.RcBurnSupport;
using Valletra.WPF.Windows;

using System.ComponentModel;
using System.IO;
using System.Windows.Resources;

namespace Valletra.RCPlugin.Copy
{
	public partial class CopyDiscTask : RcTaskUI
	{
		DiscTaskPx _discDiskCopy;
		DiscTaskPx _discRecordImage;
		DiscTaskPx _discCreateImage;
		DiscTaskPx _currentDiscTask;
		
		bool _cancelBurn = false;
		bool _verifyEnabled = false;
		bool _stageEnabled = false;
                bool _IsOpenDVD9 = false;

		DirectDiscCopyTaskPx _discCopyTask;
		RecordImageTaskPx _recordImageTask;
		CreateImageTaskPx _createImageTask;
		EnginePx _engine;

		public CopyDiscTask()
		{
			try
			{
				// Only in the designer is the plugin manager set up here; at run time it must
				// already exist.
				if (DesignerProperties.GetIsInDesignMode(this) && PluginMgr.Current == null)
				{
					IntializePluginMgrForDesigner(new Valletra.RCPlugin.RcBurnSupport.MyPlugin());	//	Intialize the PluginMgr so it's easy.
				}
				InitializeComponent();
			}
			catch (Exception ex)
			{
				UTrace.TraceOut.Error(ex);
			}

			// Get the current RCEngine interface pointer
			_engine = PluginMgr.Current.ServiceList["RCEngine"].GetService(typeof(EnginePxClass)) as EnginePx;
			// Without the engine no task can run, so construction fails after telling the user.
			if (_engine == null)
			{
				// Show an error message when plugins fail to initialize
				MessageBoxWindow.Show(DiscTaskHelper.LoadString("RcsErrInitializing", "RCEngine", Application.Current.MainWindow.Title), MessageBoxButton.OK, MessageBoxImage.Hand);	//	"Error initializing")

				throw new System.SystemException("RCEngine failed to start.");
			}

			// Set the UI elements to react to user input
			this.ProgressData.CommandTarget = this;
			this.CompleteData.CommandTarget = this;
			this.ErrorData.CommandTarget = this;

			// Handle drive selection changed
			_DriveSelectionSource.SelectionChanged += new SelectionChangedEventHandler(_DriveSelectionChanged);
			_DriveSelectionDest.SelectionChanged += new SelectionChangedEventHandler(_DriveSelectionChanged);

			// Handle user's pressing of Burn button
			_BurnButton.Click += new RoutedEventHandler(_BurnButton_Click);

			// Load settings
			LoadOptions();

			// Select default drives based on user's last choices
			SelectDefaultDrives();

			// Subscribed last so a settings change cannot reach the handlers before the drives are
			// selected.
			Properties.Settings.Default.PropertyChanged += new PropertyChangedEventHandler(Default_PropertyChanged);
		}

		// Select default drives based on user's last choices
		private void SelectDefaultDrives()
		{
			object resource;

			// select the reader
			if (!string.IsNullOrEmpty(Valletra.RCPlugin.Copy.Properties.Settings.Default.LastReader))
			{
				resource = this.Resources["MyDriveList"];
				DriveList driveList = resource as DriveList;

				// Get the stored drive, if available, and make that be the one selected on reopening the task UI.
				foreach (DriveItem drive in driveList)
				{
					if (drive.Description == Valletra.RCPlugin.Copy.Properties.Settings.Default.LastReader)
					{
						this._DriveSelectionSource.SelectedItem = drive;
						break;
					}
				}
			}

			if (!string.IsNullOrEmpty(Valletra.RCPlugin.Copy.Properties.Settings.Default.LastRecorder))
			{
				resource = this.Resources["MyRecorderList"];
				DriveList recorderList = resource as DriveList;

				// Get the stored drive, if available, and make that be the one selected on reopening the task UI.
				foreach (DriveItem drive in recorderList)
				{
					if (drive.Description == Valletra.RCPlugin.Copy.Properties.Settings.Default.LastRecorder)
					{
						this._DriveSelectionDest.SelectedItem = drive;
						break;
					}
				}
			}
		}

		private void SrcEjectButton_Click(object sender, RoutedEventArgs e)
		{
			object resource;
			resource = this.Resources["MyDriveList"];
			DriveList driveList = resource as DriveList;
			DrivePx drive = driveList.GetSelectedDrive();

			CommonBurnDlg.HandleEjectButtonClick(drive, this);
		}

		private void DstEjectButton_Click(object sender, RoutedEventArgs e)
		{
			
			object resource;
			resource = this.Resources["MyRecorderList"];
			
			DriveList driveList = resource as DriveList;
			DrivePx drive = driveList.GetSelectedDrive();

			CommonBurnDlg.HandleEjectButtonClick(drive, this);
		}

		private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// StageEnabled may have changed, so the staging label is refreshed along with the
			// options.
			LoadOptions();

			RoutedEventArgs args = new RoutedEventArgs();
			_DriveSelectionChanged(sender, args);
		}

		private void OnCheckMedia(DrivePx drive, out bool cancel)
		{
			bool retValue = false;
			object resource = this.Resources["MyDriveList"];
			DriveList driveList = resource as DriveList;
			DrivePx srcDrive = driveList.GetSelectedDrive();

			DiscPx srcDisc = srcDrive.get_Disc(DiscInfoType.dit_Reserved);
                        DiscPx destDisc = drive.get_Disc(DiscInfoType.dit_Reserved);
                        if (destDisc.Valid)
                        {
                            // Remembered for the completion message: only a DL disc that still has
                            // free space is flagged.
                            _IsOpenDVD9 = ((destDisc.Free > 0) && (destDisc.PhysicalType == MediaPhysicalType.mptDVDPlusR_DL));
                        }
                        else
                        {
                            _IsOpenDVD9 = false;
                        }

			if ((srcDisc.Valid) && (srcDisc.PhysicalType == MediaPhysicalType.mptDVDPlusR_DL) && // src is (finalized?) DVD+R9
							srcDisc.DVD9 && !drive.DVDMinus9Recorder)                // and dest is dash capable drive
			{
				if (MessageBoxResult.No == MessageBoxWindow.Show(
					(string)this.FindResource("Copy_NeedDashRDLRecorder"),
					MessageBoxButton.YesNo, MessageBoxImage.Warning))
				{
					retValue = true;
				}
				// cancel is true only when the warning is shown and the user answers No; every
				// other path continues.
				cancel = retValue;
				return;
			}
			cancel = false;
		}

		private void DisableControls()
		{
			_DriveSelectionSource.IsEnabled = false;
			_DriveSelectionDest.IsEnabled = false;

			_BurnButton.IsEnabled = false;
			_DstEjectButton.IsEnabled = false;
                        _SrcEjectButton.IsEnabled = false;

			// Marks the task busy while controls are disabled; EnableControls clears it.
			this.Busy = true;
		}

		private void EnableControls()
		{
			_DriveSelectionSource.IsEnabled = true;
			_DriveSelectionDest.IsEnabled = true;

			_BurnButton.IsEnabled = true;
			_DstEjectButton.IsEnabled = true;

                        _SrcEjectButton.IsEnabled = true;

			this.Busy = false;
			// Releases the locks taken by TryLockPath when the task started.
			this.UnlockPaths();
		}

		void _discTask_OnEnd()
		{
			// A finished pass is followed by verify only when verify is enabled and the task was
			// not cancelled. A cancelled task ejects its drive.
			if ((_verifyEnabled && !_cancelBurn))
			{
				StartVerify();
			}
			else
			{
				if (_cancelBurn)
				{
					_currentDiscTask.drive.Eject(false);
				}
			}
		}

		private void CleanupImage()
		{
			try
			{
				RecordImageTaskPx task = _recordImageTask;
				if (!string.IsNullOrEmpty(task.ImageFilePath))
				{				
					File.Delete(task.ImageFilePath);

					string extension = System.IO.Path.GetExtension(task.ImageFilePath);
					string nameSansExt = task.ImageFilePath.Substring(0,task.ImageFilePath.Length - extension.Length);

					//	Yes, we really hardcode this text in.  We don't  have anything in DAL or C# that is in the proper form;  we need a strongly terminated string, but
					//	we don't have anything that generates that, so we mangle a .format instead and leave specials uninterpreted to use 01 and also use special formatting indicaters.

					int i = 1;
					string target = nameSansExt + String.Format(" ({0:D2})", i) + extension;

					while (File.Exists(target))
					{
						File.Delete(target);
						i++;
						target = nameSansExt + String.Format(" ({0:D2})", i) + extension;
					}
				}
			}
			catch (Exception ex)
			{
				UTrace.TraceOut.Error(ex);
			}
			
		}

		
		void BurnImage_discTask_OnEnd()
		{
		}

        // Stage 2 - burn image to disc
        void SaveImage_discTask_OnEnd()
        {
            // Stage 1 only wrote the image. The burn stage starts only if the user has not
            // cancelled.
            if (!_cancelBurn)
            {
                BurnImage(StartDiscTaskType.sdt_Normal);
            }
        }

		private void BurnImage(StartDiscTaskType discTaskType)
		{
			ConfigureBurnImageJob(discTaskType);

            if (!CommonBurnDlg.TryLockPath(_discRecordImage.drive, this))
            {
            	// Stage 2 cannot start: back to input, and the staged image goes.
            	this.TaskState = TaskState.Input;
            	CleanupImage();
            	EnableControls();
            	return;
            }

			// Start the disk copy operation
			ProjectResultType err = _discRecordImage.Start(discTaskType);
			// Set even when Start fails, because the error dialog and the retry handler both test
			// which task is current.
			_currentDiscTask = _discRecordImage;
			
			if (err != ProjectResultType.prjNone)
			{
				CopyHelper.ShowStartupError(err, this, _discRecordImage);
				CleanupImage();

				if (TaskState == TaskState.Input)
				{
					// Return UI to initial state
					EnableControls();
				}
			}
			else
			{
				if (discTaskType == StartDiscTaskType.sdt_Normal)
                {
                    // Verify is decided only on the first burn pass. A verify pass keeps the flag
                    // as it is, and IsVerifyNeeded can only clear it until LoadOptions reloads the
                    // setting.
                    _verifyEnabled = IsVerifyNeeded();
                }
				ConfigureVerify(discTaskType);
			}
		}

		bool IsVerifyNeeded()
		{
			// Needs _currentDiscTask set first, because the media type is read from whichever task
			// is current. Returns false when verify is off, the task is unknown, or the media type
			// is not in the list below.
			bool verifyEnabled = false;

			if (_verifyEnabled)
			{
				// Burning a CD or DVD? 
				MediaLogicalType mediaType;
				if (_currentDiscTask == _discCopyTask)
				{
					DirectDiscCopyTaskPx task = _currentDiscTask as DirectDiscCopyTaskPx;
					mediaType = task.SourceDrive.get_Disc(DiscInfoType.dit_MediaType).LogicalType;
				}
				else if (_currentDiscTask == _discRecordImage)
				{
					RecordImageTaskPx task = _currentDiscTask as RecordImageTaskPx;
					mediaType = task.ImageLogicalType;
				}
				else
				{
					return false;
				}

				if (   (mediaType == MediaLogicalType.mltDVDVideo)
						|| (mediaType == MediaLogicalType.mltDVDData)
						|| (mediaType == MediaLogicalType.mltDVDAudio)
						|| (mediaType == MediaLogicalType.mltDataCD)
						|| (mediaType == MediaLogicalType.mltBlank))
				{
					if (_discDiskCopy == _currentDiscTask)
					{
						verifyEnabled = _discCopyTask.CanVerify;
					}
					else
					{
						verifyEnabled = _recordImageTask.CanVerify;
					}
				}
			}

			return verifyEnabled;
		}

		/// <summary>
		/// Let's initiate the Copy... but not until all the proper variables are set.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void _BurnButton_Click(object sender, RoutedEventArgs e)
		{
			object resource;
			resource = this.Resources["MyDriveList"];
			DriveList driveList = resource as DriveList;
			resource = this.Resources["MyRecorderList"];
			DriveList recorderList = resource as DriveList;
			// Nothing is disabled when either list has no selection, so the UI stays usable.
			if ((driveList.GetSelectedDrive() == null) || (recorderList.GetSelectedDrive() == null))
			{
				return;
			}

			DisableControls();
			// Reloaded here so a changed verify or staging option applies to this burn.
			LoadOptions();
			StartCopy();
		}

		private void StartVerify()
		{
			// A staged copy is verified against the image; a direct copy reconfigures the copy job
			// for a verify pass.
			if (StagedCopyEnabled())
			{
				BurnImage(StartDiscTaskType.sdt_Verify);
			}
			else
			{
				ConfigureDirectCopyJob(StartDiscTaskType.sdt_Verify);

				DiscTaskPx task = _discCopyTask;
				ProjectResultType err = task.Start(StartDiscTaskType.sdt_Verify);
				if (err != ProjectResultType.prjNone)
				{
					CopyHelper.ShowStartupError(err, this, task);
					if (TaskState == TaskState.Input)
					{
						EnableControls();
					}
				}
				else
				{
					ConfigureVerify(StartDiscTaskType.sdt_Verify);
				}
			}
		}

		/// <summary>
		/// get the show on the road
		/// </summary>
		private void StartCopy()
		{
			ProjectResultType err;
			if (StagedCopyEnabled())
			{
				ConfigureCreateImageJob();

                if (!CommonBurnDlg.TryLockPath(_discCreateImage.drive, this))
                {
                	EnableControls();
                	return;
                }

				_currentDiscTask = _createImageTask;
				err = _currentDiscTask.Start(StartDiscTaskType.sdt_Create);
			}
			else
			{
				ConfigureDirectCopyJob(StartDiscTaskType.sdt_Normal);

                // Locks the destination first. If that fails, the short-circuit means the source
                // is never locked.
                if (!CommonBurnDlg.TryLockPath(_discDiskCopy.drive, this) ||
                    !CommonBurnDlg.TryLockPath(_discCopyTask.SourceDrive, this))
                {
                	EnableControls();
                	return;
                }
				_currentDiscTask = _discCopyTask;
				err = _currentDiscTask.Start(StartDiscTaskType.sdt_Normal);

				// Verify is decided only after a successful start, once _currentDiscTask points at
				// the copy task.
				if (err == ProjectResultType.prjNone)
				{
					_verifyEnabled = IsVerifyNeeded();
					ConfigureVerify(StartDiscTaskType.sdt_Normal);
				}
			}

			if (err != ProjectResultType.prjNone)
			{
				CopyHelper.ShowStartupError(err, this, _currentDiscTask);
				if (TaskState == TaskState.Input)
				{
					EnableControls();
				}
			}
		}

		// Direct copy from the selected reader to the selected recorder. The verify pass runs on
		// the task of the copy pass, which keeps its handlers.
		private void ConfigureDirectCopyJob(StartDiscTaskType discTaskType)
		{
			if (discTaskType == StartDiscTaskType.sdt_Verify)
			{
				return;
			}

			_discCopyTask = _engine.CreateDirectDiscCopyTask((this.Resources["MyDriveList"] as DriveList).GetSelectedDrive(),
			                                                 (this.Resources["MyRecorderList"] as DriveList).GetSelectedDrive());
			_discDiskCopy = _discCopyTask;
			AttachHandlers(_discDiskCopy);
			_discDiskCopy.OnCheckMedia += new CheckMediaEventHandler(OnCheckMedia);
			SaveSelectedDrives();
		}

		// Stage 1 of a staged copy: the source disc is saved as an image in the temporary folder;
		// when it ends, SaveImage_discTask_OnEnd starts stage 2.
		private void ConfigureCreateImageJob()
		{
			string imagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("CopyDisc{0:yyyyMMdd-HHmmss}.gi", DateTime.Now));

			_createImageTask = _engine.CreateCreateImageTask((this.Resources["MyDriveList"] as DriveList).GetSelectedDrive(), imagePath);
			_discCreateImage = _createImageTask;
			AttachHandlers(_discCreateImage);
			_discCreateImage.OnEnd += new TaskEventHandler(SaveImage_discTask_OnEnd);
			SaveSelectedDrives();
		}

		// Stage 2: the staged image is burned to the selected recorder. The verify pass runs on the
		// task of the burn pass, which keeps its handlers.
		private void ConfigureBurnImageJob(StartDiscTaskType discTaskType)
		{
			if (discTaskType == StartDiscTaskType.sdt_Verify)
			{
				return;
			}

			_recordImageTask = _engine.CreateRecordImageTask((this.Resources["MyRecorderList"] as DriveList).GetSelectedDrive(), _createImageTask.ImageFilePath);
			_discRecordImage = _recordImageTask;
			AttachHandlers(_discRecordImage);
			_discRecordImage.OnCheckMedia += new CheckMediaEventHandler(OnCheckMedia);
		}

		// Called once a copy or burn pass has started on _currentDiscTask. Only the pass that ends
		// the job reports completion: the verify pass, or the write pass when no verify follows.
		// A write pass ends in _discTask_OnEnd, which starts the verify; a verify pass does not,
		// so no second verify follows it.
		private void ConfigureVerify(StartDiscTaskType discTaskType)
		{
			_currentDiscTask.OnComplete -= new TaskEventHandler(discTask_OnComplete);
			_currentDiscTask.OnEnd -= new TaskEventHandler(_discTask_OnEnd);

			if ((discTaskType == StartDiscTaskType.sdt_Verify) || !_verifyEnabled)
			{
				_currentDiscTask.OnComplete += new TaskEventHandler(discTask_OnComplete);
			}
			if (discTaskType != StartDiscTaskType.sdt_Verify)
			{
				_currentDiscTask.OnEnd += new TaskEventHandler(_discTask_OnEnd);
			}
		}

		// The handlers every pass of a new job shares. Each new job starts without a pending cancel.
		private void AttachHandlers(DiscTaskPx task)
		{
			_cancelBurn = false;
			task.OnProgress += new TaskProgressEventHandler(discTask_OnProgress);
			task.OnError += new TaskErrorEventHandler(discTask_OnError);
			task.OnCancelled += new TaskEventHandler(discTask_OnCancelled);
			task.OnInsertMedia += new InsertMediaEventHandler(discTask_OnInsertMedia);
		}

		// Remembers the chosen drives for SelectDefaultDrives.
		private void SaveSelectedDrives()
		{
			Properties.Settings.Default.LastReader = ((DriveItem)_DriveSelectionSource.SelectedItem).Description;
			Properties.Settings.Default.LastRecorder = ((DriveItem)_DriveSelectionDest.SelectedItem).Description;
			Properties.Settings.Default.Save();
		}

		void _DriveSelectionChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				// if same drive is selected in both lists, then we know we want to use a staging image
				if (StagedCopyEnabled())
				{
					_Step3bLabel2.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					_Step3bLabel2.Visibility = System.Windows.Visibility.Hidden;
				}
			}
			catch (Exception ex)
			{
				UTrace.TraceOut.Error(ex);
			}
		}

		bool SingleDriveSelected()
		{
			object resource;

			resource = this.Resources["MyDriveList"];
			DriveList sourceDriveList = resource as DriveList;
			resource = this.Resources["MyRecorderList"];
			DriveList destDriveList = resource as DriveList;

			return (sourceDriveList.GetSelectedDrive().index == destDriveList.GetSelectedDrive().index);
		}

		public void discTask_OnInsertMedia(DrivePx drive, NeedMediaType mediaType, out bool cancel)
		{
			MessageBoxResult res;
			DiscPx disc = _currentDiscTask.drive.get_Disc(DiscInfoType.dit_Reserved);
			StringBuilder causeText = new StringBuilder();
			bool causeError = false;

			// If DVD+R DL test
			if (   (mediaType & NeedMediaType.nmtDVDPlusRDL) != 0
					&& !_currentDiscTask.drive.DVD9Recorder)
			{
				causeText.Append((string)this.TryFindResource("Copy_NoDVDDLSupport"));
				causeError = true;
			}

			// If ANY DVD-R DL test.  Not supported.  ANY type media in ANY drive.
			else if (   ((mediaType & NeedMediaType.nmtDVDPlusRDL) != 0 && (mediaType & NeedMediaType.nmtDVDPlusR) != 0 && (disc.PhysicalType == MediaPhysicalType.mptDVDPlusR))
				|| ((mediaType & NeedMediaType.nmtDVDPlusRDL) != 0 && (mediaType & NeedMediaType.nmtDVDPlusRW) != 0 && (disc.PhysicalType == MediaPhysicalType.mptDVDPlusRW))
				|| ((mediaType & NeedMediaType.nmtDVDMinusRDL) != 0 && (disc.PhysicalType == MediaPhysicalType.mptDVDMinusR)))
			{
				causeText.Append(DiscTaskHelper.LoadString("RcsNotSupported"));
				causeError = true;
			}

			// We're putting blank media in the source drive
			if (causeError)
				{

				res = CommonBurnDlg.PromptForMediaWithText(drive, causeText.ToString(), mediaType);
				}
			else
			{
				res = CommonBurnDlg.PromptForMedia(drive, mediaType);
			}

			// Anything other than OK cancels the task.
			if (res == MessageBoxResult.OK)
			{
				cancel = false;
			}
			else
			{
				cancel = true;
			}
		}

		// If the RCEngineLib OnError callback is called, then this method
		// is the one that will receive that event
		public void discTask_OnError(TaskErrorPx Error)
		{
			CopyHelper.ShowErrorInfo(Error, this, _currentDiscTask);
		}

		public void discTask_OnComplete()
		{
            // Shown before completion when the destination was an open DVD+R DL disc.
            if (_IsOpenDVD9)
            {
                MessageBoxWindow.Show(DiscTaskHelper.LoadString("RcsWarnDLUnfinalized"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }

			CompleteData.ShowDone = true;
            CompleteData.Text = (string)TryFindResource("RcsTaskCompleteSuccess");
			CompleteData.ShowDiscLabeler = true;
			CompleteData.ShowSave = false;
			CompleteData.ShowMakeAnother = true;
            TaskState = TaskState.Complete;
		}

		public void discTask_OnCancelled()
		{
			// Also set when the insert-media or check-media prompt cancelled the task, so the
			// OnEnd that follows starts neither stage 2 nor verify.
			_cancelBurn = true;

			// Only the image tasks leave a file behind to delete after cancelling.
			if (_currentDiscTask == _recordImageTask || _currentDiscTask == _createImageTask)
			{
				CleanupImage();
			}

			EnableControls();
			this.TaskState = PelvaNia.Framework.TaskState.Input;
		}

		public void discTask_OnProgress(TaskProgressPx progress)
		{
			ProgressData.CurrentSpeed = progress.CurrentSpeed;
            ProgressData.TargetSpeed = progress.TargetSpeed;
            ProgressData.Percent = progress.Percent;
			ProgressData.SecondsLeft = progress.TimeLeft;
            ProgressData.AdditionalText = DiscTaskHelper.FormatProgressTextKB(progress);
            ProgressData.DriveText = _currentDiscTask.drive.GetDescription(PluginMgr.Current.Language);

            // The state is assigned only when it differs, so repeated progress events do not set
            // it again.
            if (this.TaskState != TaskState.Progress)
                this.TaskState = TaskState.Progress;

			// The cancel text takes precedence over the phase text while a cancel is pending.
			if (_cancelBurn)
            {
				ProgressData.Text = (string)TryFindResource("RcsCanceling");
            }
			else if (progress.Phase == ProgressPhaseType.ppt_Burning)
            {
				ProgressData.Text = (string)TryFindResource("RcsRecording");
            }
			else if (progress.Phase == ProgressPhaseType.ppt_Verifying)
            {
				ProgressData.Text = (string)TryFindResource("RcsVerifying");
            }
			else if (progress.Phase == ProgressPhaseType.ppt_Creating)
            {
				ProgressData.Text = (string)TryFindResource("RcsSavingImage");
            }
		}

		#region Button event definitons

		void cmdBindingProgressCancel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Cancel the ongoing burn process
			_cancelBurn = true;
			_currentDiscTask.cancel();
		}

		void cmdBindingDone_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The staged image is kept until Done, so Make Another can burn the same image again
			// without reading the source.
			if (StagedCopyEnabled())
			{
				CleanupImage();
			}

			this.TaskState = PelvaNia.Framework.TaskState.Input;
			EnableControls();
		}

		void cmdBindingMakeAnother_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.TaskState = PelvaNia.Framework.TaskState.Input;

			// In staged mode the image already exists, so only the burn stage repeats.
			if (StagedCopyEnabled())
			{
				BurnImage(StartDiscTaskType.sdt_Normal);
			}
			else
			{
				this.StartCopy();
			}
		}

		void cmdBindingDiscLabeler_Executed(object sender, ExecutedRoutedEventArgs e)
		{
		}

		void cmdBindingSave_Executed(object sender, ExecutedRoutedEventArgs e)
		{
		}

		void cmdBindingErrorOk_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.TaskState = PelvaNia.Framework.TaskState.Input;
			EnableControls();
		}

		void cmdBindingErrorRetry_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.TaskState = PelvaNia.Framework.TaskState.Input;

			// A failed start of stage 2 has already deleted the staged image; the copy then
			// starts again from stage 1.
			if (StagedCopyEnabled() && _currentDiscTask == _discRecordImage && File.Exists(_recordImageTask.ImageFilePath))
			{
				BurnImage(StartDiscTaskType.sdt_Normal);
			}
			else
			{
				StartCopy();
			}
		}

		void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.TaskState = PelvaNia.Framework.TaskState.Input;
			EnableControls();
		}
		#endregion

		private void LoadOptions()
		{
			try
			{
				_verifyEnabled = Properties.Settings.Default.VerifyEnabled;
				_stageEnabled = Properties.Settings.Default.StageEnabled;
			}
			catch (Exception ex)
			{
				// On failure the previous option values stay in effect.
				UTrace.TraceOut.Error(ex); //Move on with defaults
			}
		}

		private bool StagedCopyEnabled()
		{
			// Staging is used when the option is set or when both lists point at the same drive
			// index. For example, reader 0 and recorder 0 means an image is needed because one
			// drive cannot read and write at once.
			return (_stageEnabled || SingleDriveSelected());
		}
	}
}
