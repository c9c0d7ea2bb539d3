/*
 * Reads an audio CD in the chosen drive, lists its audio tracks and extracts the selected ones as
 * WAV files into a destination folder, optionally nested under artist and album subfolders. The
 * constructor gets the engine service, restores the remembered destination and reader, and
 * subscribes to drive and media events so that DisplayAlbumInfo refills the track list whenever
 * the selected drive or its disc changes. The start button checks that the drive is free, disables
 * the controls and runs RunJobCore under a UI lock, which builds an extract task, hooks its events
 * and starts it. The task's progress, complete, cancel and error events then set TaskUIState and
 * fill the matching panels, whose commands come back here and re-enable the controls. The
 * time-estimate totals are shared by RunJobCore, the progress handler and _ClearPrivateVariables.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.ComponentModel;
using System.Collections;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Valletra.RCPlugin.RcBurnSupport;
using RcAudio.Properties;
using System.Windows.Interop;
using PelvaNia.Framework;
using Valletra.WPF.Utils;
using Valletra.WPF.Windows;
using RCEngineLib;
using Microsoft.Win32;
using Valletra.WPF.Windows.Controls;
using System.IO;
using System.Text;
using Valletra.PluginFramework;
using RcAudio;

namespace RcAudio
{
	///
	/// Interaction logic for ConvertCDTask.xaml
	///
	public partial class ConvertCDTask : PelvaNia.Framework.RcTaskUI
	{
		/// <summary>
		/// RunJobCore sets both fields to the same new task object on each run; the second is used
		/// through the general disc-task type for progress, errors, cancel and start. Both stay
		/// null until the first job.
		/// </summary>
		private RCEngineLib.ExtractTrackTaskPx _ExtractTask = null;
		private RCEngineLib.DiscTaskPx _DiscTask = null;
		/// <summary>
		/// Set by the cancel command and reset when a job starts; it only changes the progress
		/// text.
		/// </summary>
		private bool _CancelBurn = false;
		private RCEngineLib.EnginePx _Engine = null;

		/// <summary>
		/// The album info is shown on the first activation only; later activations just focus the
		/// drive list.
		/// </summary>
		private bool _firstActivate = true;

		/// <summary>
		/// DisplayAlbumInfo fills these with the disc's values or with the unknown-album and
		/// unknown-artist texts. SetupOutputPath uses them as subfolder names.
		/// </summary>
		private string _AlbumArtist;
		private string _AlbumTitle;

		/// <summary>
		/// These running totals are updated by reference in AudioHelper's estimate and cleared when
		/// a job starts and when it completes.
		/// </summary>
		private int _SumOfSectorsPerSecond;
		private int _NumberOfSamplesTaken;
		/// <summary>
		/// The sum of the Length of each track added to the current job, passed to the time
		/// estimate.
		/// </summary>
		private int _TotalSectorCount;

		/// <summary>
		/// Counts progress events so that the estimate is recomputed on every third one.
		/// </summary>
		Int32 _TickCount = 0;

		/// <summary>
		/// Zero-based index reported by OnExtractTrackStart; the progress text shows it plus one.
		/// </summary>
		private int _IndexOfCurrentlyExtractingTrack;

		#region constructor

		public ConvertCDTask()
		{
			try
			{
				// A failure here is only traced, and construction goes on.
				InitializeComponent();
			}
			catch (Exception ex)
			{
				UTrace.TraceOut.Error(ex);
			}

			// Engine Start
			_Engine = PluginMgr.Current.ServiceList["RCEngine"].GetService(typeof(EnginePxClass)) as EnginePx;
			// The task can't work without the engine, so the user sees why before construction is
			// aborted.
			if (_Engine == null)
			{
				MessageBoxWindow.Show(DiscTaskHelper.LoadString("RcsErrInitializing", "RCEngine", Application.Current.MainWindow.Title), MessageBoxButton.OK, MessageBoxImage.Error);
				throw new SystemException("RCEngine failed to start.");
			}

			// The progress, complete and error panels send their commands to this task.
			ProgressData.CommandTarget = this;
			CompleteData.CommandTarget = this;
			ErrorData.CommandTarget = this;

			// The destination is the folder chosen last, or My Music the first time.
			DestinationText.Tag = String.IsNullOrEmpty(Settings.Default.ExtractToDir) ? Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) : Settings.Default.ExtractToDir;
			// Tag holds the base folder. Text shows it here, and later the full path that
			// SetupOutputPath builds with artist and album appended.
			DestinationText.Text = DestinationText.Tag.ToString();

			SelectDefaultDrive();

			MainUIGrid.SizeChanged += MainUIGrid_SizeChanged;
			MainTableRegion.SizeChanged += MainTableRegion_SizeChanged;
			TrackList.SelectionChanged += TrackList_SelectionChanged;
			DriveCombobox.SelectionChanged += DriveCombobox_SelectionChanged;
			_Engine.OnNoMedia += _Engine_OnNoMedia;
			_Engine.OnNewMedia += _Engine_OnNewMedia;
		}

		private void MainUIGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps the table region as wide as the grid, then recomputes the note size at once
			// rather than waiting for the region's own event.
			MainTableRegion.Width = MainUIGrid.ActualWidth;
			MainTableRegion_SizeChanged(sender, e);
		}

		private void MainTableRegion_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The note is sized from the track list height minus 30, clamped to 180..300, with a
			// 4:3 width. A 500-high list gives 470, clamped to 300, so the width is 400. A
			// 150-high list gives 120, raised to 180, so the width is 240.
			var height = TrackList.ActualHeight - 30;

			height = Math.Min(height, 300);
			height = Math.Max(height, 180);

			PostItContent.Height = height;
			PostItContent.Width = PostItContent.Height * 4.0 / 3.0;
			PostItContent.Margin = new Thickness(0, 20, 0, 0);
		}

		#endregion

		#region CommandBinding Handlers

		/// <summary>
		/// When the plugin is pinned, open the drive list so that 
		/// keyboard selections are possible
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmdBindingActivate_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			DriveCombobox.Focus();

			if (_firstActivate)
			{
				_firstActivate = false;
				
				DriveList dl = this.Resources["MyDriveList"] as DriveList;
				// With no selected drive, nothing is displayed and the flag still stays cleared.
				if (dl.GetSelectedDrive() != null)
				{
					DisplayAlbumInfo(dl.GetSelectedDrive());
				}
			}
		}

		/// <summary>
		/// Launch help
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmdBindingHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Help only runs for a HelpArgs parameter, and Handled reports what LaunchHelp
			// returned.
			if (e.Parameter != null && e.Parameter is HelpArgs)
			{
				(e.Parameter as HelpArgs).Handled = Help.LaunchHelp(@"Create_mp3s.chm::/rc_convert_audio.html");
			}
		}

		private void cmdBindingTutorial_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter != null && e.Parameter is HelpArgs)
			{
				(e.Parameter as HelpArgs).Handled = Help.LaunchTutorial("Convert_to_mp3.htm");
			}
		}

		/// <summary>
		/// Preselect the remembered reader if it is available.
		/// </summary>
		private void SelectDefaultDrive()
		{
			// With no remembered reader, the combobox keeps its default selection.
			if (String.IsNullOrEmpty(Settings.Default.LastReader))
				return;

			// Resources
			DriveList dl = this.Resources["MyDriveList"] as DriveList;

			foreach (DriveItem item in dl)
			{
				// Drives are matched by Description, which is the value RunJobCore saves as
				// LastReader. The first match wins, and no match leaves the selection as it is.
				if (item.Description == Settings.Default.LastReader)
				{
					DriveCombobox.SelectedItem = item;
					break;
				}
			}
		}


		#endregion

		private void TrackList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Sums TrackPx.Length over the selected items and formats the total with FormatTime.
			// No selection clears the text, one uses the singular label, and several show the
			// count, for example "label: 3 (time)".
			IList selected = TrackList.SelectedItems;
			IEnumerator ie = selected.GetEnumerator();
			int timeTotal = 0;
			int countSelected = 0;

			while (ie.MoveNext())
			{
				timeTotal += (ie.Current as ConvertTrackInfoItem).TrackPx.Length;
				countSelected++;
			}

			if (countSelected == 0)
			{
				ExtraInfo.Text = "";
			}
			else if (countSelected == 1)
			{
				ExtraInfo.Text = string.Format("{0}: 1 ({1})", RcAudio.Properties.Resources.Convert_SelectedTrack, DiscTaskHelper.FormatTime(timeTotal));
			}
			else
			{
				ExtraInfo.Text = string.Format("{0}: {1} ({2})", RcAudio.Properties.Resources.Convert_SelectedTracks, countSelected, DiscTaskHelper.FormatTime(timeTotal));
			}
		}

		/// <summary>
		/// Setting Busy also stops DisplayAlbumInfo from re-enabling the start button while a job
		/// runs.
		/// </summary>
		private void DisableControls()
		{
			TrackList.IsEnabled = false;
			BurnBtn.IsEnabled = false;
			DriveCombobox.IsEnabled = false;
			BrowseButton.IsEnabled = false;
			EjectButton.IsEnabled = false;
			DestinationText.IsEnabled = false;
			SelectAll.IsEnabled = false;
			DeselectAll.IsEnabled = false;
			Busy = true;
		}

		private void EnableControls()
		{
			TrackList.IsEnabled = true;
			BurnBtn.IsEnabled = true;
			DriveCombobox.IsEnabled = true;
			BrowseButton.IsEnabled = true;
			DestinationText.IsEnabled = true;
			EjectButton.IsEnabled = true;
			SelectAll.IsEnabled = true;
			DeselectAll.IsEnabled = true;
			Busy = false;
			// Releases the path lock that RunJobCore takes with TryLockPath.
			UnlockPaths();
		}

		private void _Engine_OnNoMedia(DrivePx drive)
		{
			// The engine's drive index is compared with the combobox position, so the two orders
			// are taken to match.
			if (drive.index == DriveCombobox.SelectedIndex)
			{
				DisplayAlbumInfo(drive);
			}
		}

		private void DriveCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, and then no drive is queried.
			if (DriveCombobox.SelectedIndex >= 0)
				DisplayAlbumInfo(_Engine.get_drive(DriveCombobox.SelectedIndex));
		}

		private void _Engine_OnNewMedia(DrivePx drive)
		{
			if (drive.index == DriveCombobox.SelectedIndex)
			{
				DisplayAlbumInfo(drive);
			}
			else
			{
				// A disc in another drive moves the selection there. That fires
				// DriveCombobox_SelectionChanged, which displays the new disc.
				DriveCombobox.SelectedIndex = drive.index;
			}
		}



		private void EjectButton_Click(object sender, RoutedEventArgs e)
		{
			DriveList dl = this.Resources["MyDriveList"] as DriveList;
			DrivePx drive = dl.GetSelectedDrive();
		   
			// The selected drive is passed as it is, even when GetSelectedDrive returns null.
			CommonBurnDlg.HandleEjectButtonClick(drive, this);
		}

		private void DestinationClick(object sender, RoutedEventArgs e)
		{
			string path;
			// SelectFolder returns an empty result on cancel, which leaves the destination and
			// settings unchanged.
			string folder = Valletra.WPF.Windows.Interop.Win32.SelectFolder(RcAudio.Properties.Resources.Convert_SelectPath, out path, Application.Current.MainWindow);
			if (!string.IsNullOrEmpty(folder))
			{
				// The new base folder goes into both the Tag and the saved setting. Text gets
				// artist and album appended without creating any directories.
				DestinationText.Tag = RcAudio.Properties.Settings.Default.ExtractToDir = folder;
				DestinationText.Text = SetupOutputPath(false);
				RcAudio.Properties.Settings.Default.Save();
			}
		}

		private void _BurnButton_Click(object sender, RoutedEventArgs e)
		{
			DriveList dl = this.Resources["MyDriveList"] as DriveList;
			if (dl.GetSelectedDrive() == null)
				return;
			DrivePx drive = dl.GetSelectedDrive();
			if (drive != null)
			{
				string inUseApp = null;
				string driveStr = drive.GetDescription(PluginMgr.Current.Language);
				// IsAvailable names the application holding the drive. A busy drive shows that
				// name and returns before the controls are disabled.
				bool available = drive.IsAvailable(out inUseApp);
				if (!available)
				{
					string strDriveInUse;
					strDriveInUse = String.Format(PelvaNia.Properties.Resources.RcsErrorDriveBusy, driveStr, inUseApp);
					MessageBoxWindow.Show(RxCertificates.ProductName, strDriveInUse, MessageBoxButton.OK, MessageBoxImage.Hand);
				   
					return;
				}
			}
			// The controls stay disabled until the cancel event, or until the done or error panel
			// commands call EnableControls.
			DisableControls();
			RunJob();
		}

		private void _MusicOptionsButton_Click(object sender, RoutedEventArgs e)
		{
			PluginMgr.Current.ShowOptionsDlg(TaskInfo);
		}

		private void RunJob()
		{
			// Jid 855360--When do the Convert to MP3 process, the OS will lock the system and other application
			// will not response
			PluginMgr.Current.LockUI(true);
			// RunJobCore returns normally on each of its refusal paths, so the lock is lifted
			// after every one of them.
			RunJobCore();
			PluginMgr.Current.LockUI(false);
		}

		/// <summary>
		/// Creates the engine's extract task for the selected drive, adds each selected track as a
		/// file in the output folder (in selection order) and starts it. A refused start is shown
		/// by ShowStartupError.
		/// </summary>
		private void RunJobCore()
		{
			// The cancel flag and estimate totals are reset before the new task reports anything.
			_CancelBurn = false;
			_ClearPrivateVariables();

			DriveList dl = this.Resources["MyDriveList"] as DriveList;
			// Saves the reader description that SelectDefaultDrive looks for next time.
			Settings.Default.LastReader = (DriveCombobox.SelectedItem as DriveItem).Description;
			Settings.Default.Save();

			// A new task is created for each run, and its handlers are attached before Start is
			// called.
			_ExtractTask = _Engine.CreateExtractTrackTask(dl.GetSelectedDrive());
			_DiscTask = _ExtractTask;
			_ExtractTask.OnFileReplace += _ExtractTask_OnFileReplace;
			_ExtractTask.OnExtractTrackStart += _ExtractTask_OnExtractTrackStart;
			_DiscTask.OnProgress += _DiscTask_OnProgress;
			_DiscTask.OnError += _DiscTask_OnError;
			_DiscTask.OnComplete += _DiscTask_OnComplete;
			_DiscTask.OnCancelled += _DiscTask_OnCancelled;

			// Keeps the application's other tasks off the drive until EnableControls unlocks it. A
			// failed lock has already shown its message.
			if (!CommonBurnDlg.TryLockPath(_DiscTask.drive, this))
			{
				EnableControls();
				return;
			}

			string folder;
			try
			{
				// Creates the artist and album folders now. Any failure is reported as a
				// destination that cannot be created, and the controls stay disabled until an
				// error panel command.
				folder = SetupOutputPath(true);
			}
			catch (Exception ex)
			{
				UTrace.TraceOut.Error(ex);
				ShowStartupError(ProjectResultType.PRET_DEST_CANNOT_BE_CREATED, this, _DiscTask);
				return;
			}

			// Each track becomes "NN - Title.wav", or "Track NN.wav" when the disc gives no title.
			foreach (ConvertTrackInfoItem item in TrackList.SelectedItems)
			{
				// Track 3 titled "Intro" becomes "03 - Intro.wav". A title that is empty after bad
				// path characters are trimmed falls back to "Track 03.wav".
				string title = DiscTaskHelper.TrimBadPathChars(item.TrackPx.title);
				string fileName = String.IsNullOrEmpty(title) ? String.Format("Track {0:00}.wav", item.TrackNumber) : String.Format("{0:00} - {1}.wav", item.TrackNumber, title);
				_ExtractTask.AddTrack(item.TrackNumber, Path.Combine(folder, fileName), EncoderType.ENCODER_WAV, EncoderQuality.QUALITY_CD, false);
				_TotalSectorCount += item.TrackPx.Length;
			}

			// prjNone means the task was accepted. Any other result is mapped to a message by
			// ShowStartupError.
			ProjectResultType result = _DiscTask.Start(StartDiscTaskType.sdt_Normal);
			if (result != ProjectResultType.prjNone)
			{
				ShowStartupError(result, this, _DiscTask);
			}
		}

		/// <summary>
		/// This function calculates the KBs needed by encoding all the tracks
		/// </summary>
		/// <returns></returns>
		private long GetKBsNeeded()
		{
			// Sums the KB count the task reports for each selected track; ShowStartupError uses it
			// for the space-needed message.
			long lKBCount = 0;
			try
			{
				EncoderType t;
				EncoderQuality q;
				string strPath;
				int iKBCount;
				bool bAdjustBitrate;
				int trackNumber;
				foreach (ConvertTrackInfoItem item in TrackList.SelectedItems)
				{
					// RunJobCore adds the selected tracks in selection order, so an item's place in
					// the selection is its zero-based track index in the task. On an exception the
					// sum gathered so far is returned.
					_ExtractTask.GetTrack(TrackList.SelectedItems.IndexOf(item), out strPath, out trackNumber, out t, out q, out iKBCount, out bAdjustBitrate);
					lKBCount += iKBCount;
				}
			}
			catch (Exception ex)
			{
				UTrace.TraceOut.Error(ex);
			}
			return lKBCount;
		}

		private void _ExtractTask_OnFileReplace(string FilePath, int numberOfCollisions, out RCEngineLib.ReplaceResultType replacetype)
		{
			string directory = Path.GetDirectoryName(FilePath).TrimEnd(Path.VolumeSeparatorChar);
			string fileName = Path.GetFileName(FilePath);
			string strMessage;

			// Folder wording is used when the colliding path is a directory, file wording
			// otherwise.
			if ((File.GetAttributes(FilePath) & FileAttributes.Directory) == FileAttributes.Directory)
			{
				strMessage = PelvaNia.Properties.Resources.RcsConfirmFolderReplaceFormat(directory, fileName);
			}
			else
			{
				strMessage = PelvaNia.Properties.Resources.RcsConfirmFileReplaceFormat(directory, fileName); ;
			}

			// With more than one collision, a four-way dialog allows yes-to-all. NoToAll and any
			// unlisted result cancel. A single collision gets a Yes/No box, where anything but Yes
			// skips the file.
			if (numberOfCollisions > 1)
			{
				// Assigned before the dialog so the out value is set on every path.
				replacetype = RCEngineLib.ReplaceResultType.RETYPE_CANCEL;
				switch (Valletra.RCPlugin.RcBurnSupport.FileReplaceDlg.Show(strMessage))
				{
					case Valletra.RCPlugin.RcBurnSupport.FileReplaceDlgResult.Yes:
						replacetype = RCEngineLib.ReplaceResultType.RETYPE_Ok;
						break;
					case Valletra.RCPlugin.RcBurnSupport.FileReplaceDlgResult.No:
						replacetype = RCEngineLib.ReplaceResultType.RETYPE_Skip;
						break;
					case Valletra.RCPlugin.RcBurnSupport.FileReplaceDlgResult.YesToAll:
						replacetype = RCEngineLib.ReplaceResultType.RETYPE_OkToAll;
						break;
					case Valletra.RCPlugin.RcBurnSupport.FileReplaceDlgResult.NoToAll:
					default:
						replacetype = RCEngineLib.ReplaceResultType.RETYPE_CANCEL;
						break;
				}
			}
			else
			{
				MessageBoxResult result = PluginMgr.Current.ShowMessageBox(this, strMessage, MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (result == MessageBoxResult.Yes)
				{
					replacetype = RCEngineLib.ReplaceResultType.RETYPE_Ok;
				}
				else
				{
					replacetype = RCEngineLib.ReplaceResultType.RETYPE_Skip;
				}
			   
			}
		}

		private void _ExtractTask_OnExtractTrackStart(int index)
		{
			// Read by the progress text and by _GetCurExtractingFileName.
			_IndexOfCurrentlyExtractingTrack = index;
		}


		private string SetupOutputPath(bool createDirs)
		{
			// Trailing separators are trimmed from the base folder, then artist and album are
			// appended in that order when the setting is on. Each is added only if it is non-empty
			// after trimming bad characters. For example, "D:\Music\" with artist A and album B
			// gives "D:\Music\A\B". The unknown-album and unknown-artist texts are non-empty, so
			// they become folders too.
			string dest = DestinationText.Tag.ToString();

			StringBuilder outputPath = new StringBuilder(dest.TrimEnd(Path.DirectorySeparatorChar));

			if (Settings.Default.AppendArtistAndAlbum)
			{
				if (!string.IsNullOrEmpty(DiscTaskHelper.TrimBadPathChars(_AlbumArtist)))
				{
					outputPath.Append(Path.DirectorySeparatorChar);
					outputPath.Append(DiscTaskHelper.TrimBadPathChars(_AlbumArtist));

					if (createDirs)
						System.IO.Directory.CreateDirectory(outputPath.ToString());
				}

				if (!string.IsNullOrEmpty(DiscTaskHelper.TrimBadPathChars(_AlbumTitle)))
				{
					outputPath.Append(Path.DirectorySeparatorChar);
					outputPath.Append(DiscTaskHelper.TrimBadPathChars(_AlbumTitle));

					if (createDirs)
						System.IO.Directory.CreateDirectory(outputPath.ToString());
				}
			}

			return outputPath.ToString();
		}

		private void _DiscTask_OnCancelled()
		{
			// A cancelled job returns to the idle view with the controls enabled and no complete
			// panel.
			TaskUIState = TaskUIState.Undefined;

			EnableControls();
		}

		void _DiscTask_OnProgress(RCEngineLib.TaskProgressPx progress)
		{
			ProgressData.Percent = progress.Percent;
			ProgressData.SpeedValuesVisibility = Visibility.Hidden;
			ProgressData.AdditionalText = AudioHelper.GetConvertProgressAddtionalText(_ExtractTask, _IndexOfCurrentlyExtractingTrack);
			ProgressData.DriveText = _ExtractTask.drive.GetDescription(PluginMgr.Current.Language);
			// When the engine reports more than 30 seconds left, the estimate is recomputed on
			// ticks 0, 3, 6 and so on, and counts down by one between them. Reset to 0 and then
			// incremented, the tick reaches 3 again after two decrementing events. A reported 0
			// counts the shown value down, stopping at 1. Any other value is shown as reported.
			if (progress.TimeLeft > 30)
			{
				if (_TickCount % 3 == 0)// update time every 3 seconds
				{
					// The two ref totals accumulate across calls until _ClearPrivateVariables
					// resets them.
					ProgressData.SecondsLeft = AudioHelper.CalculateEstimateTimeRemaining(progress, _ExtractTask.TrackCount, _TotalSectorCount, ref _SumOfSectorsPerSecond, ref _NumberOfSamplesTaken);
					_TickCount = 0;
				}
				else if (ProgressData.SecondsLeft > 0)
				{
					ProgressData.SecondsLeft -= 1;
				}
			}
			else if (progress.TimeLeft == 0 && ProgressData.SecondsLeft > 1)
			{
				ProgressData.SecondsLeft -= 1;
			}
			else
			{
				ProgressData.SecondsLeft = progress.TimeLeft;
			}

			_TickCount++;
			// Switches to the progress view on the first event of a job; later events leave the
			// state as it is.
			if (TaskUIState != TaskUIState.Progress)
			{
				TaskUIState = TaskUIState.Progress;
			}

			// Once cancel is pressed, the job's later progress updates show the canceling text
			// instead of the track count.
			if (_CancelBurn)
			{
				ProgressData.Text = PelvaNia.Properties.Resources.RcsCanceling;
			}
			else
			{
				ProgressData.Text = PelvaNia.Properties.Resources.RcsConverting;
				// The converting text takes the one-based current track and the task's track
				// count. Index 1 of 5 tracks gives 2 and 5.
				ProgressData.Text = string.Format(ProgressData.Text, _IndexOfCurrentlyExtractingTrack + 1, _ExtractTask.TrackCount);
			}
		}

		private void _DiscTask_OnError(RCEngineLib.TaskErrorPx Error)
		{
			// The same error object is passed both as the error to map and as the source of the
			// sense text.
			ShowErrorInfo(Error, this, _DiscTask, Error);
		}

		private void _DiscTask_OnComplete()
		{
			// The percent is forced to 100 whatever the last progress event said. The controls
			// come back through the done command.
			ProgressData.Percent = 100;
			CompleteData.ShowDone = true;
			CompleteData.Text = PelvaNia.Properties.Resources.RcsTaskCompleteSuccess;
			CompleteData.ShowDiscLabeler = false;
			CompleteData.ShowMakeAnother = false;

			TaskUIState = TaskUIState.Complete;

			// The time estimate state is reset here and again by RunJobCore when a job starts.
			_ClearPrivateVariables();
		}

		private void _SelectAllButton_Click(object sender, RoutedEventArgs e)
		{
			TrackList.SelectAll();
		}

		private void _DeselectAllButton_Click(object sender, RoutedEventArgs e)
		{
			TrackList.SelectedItem = null;
		}

		/// <summary>
		/// Display CD Album info
		/// </summary>
		/// <param name="drive"></param>
		private void DisplayAlbumInfo(RCEngineLib.DrivePx drive)
		{
			// Everything is cleared first, so a drive without an audio disc shows an empty list,
			// the insert-disc message and the note.
			TrackList.Items.Clear();
			// Notifies PostItContentCisibility so the note shows while the list is empty. It is
			// notified again after the list is filled.
			NotifyPropertyChanged("PostItContentCisibility");
			_AlbumTitle = "";
			TitleText.Text = "";
			_AlbumArtist = "";
			ArtistText.Text = "";
			ExtraInfo.Text = "";
			DriveStatus.Text = "";

			RCEngineLib.DiscPx disc = null;
			// Full disc information is requested only when that certificate flag is set; otherwise
			// basic information is used.
			if (!RxCertificates.GraceNoteMusicInformation)
			{
				disc = drive.get_Disc(DiscInfoType.DINFO_BASIC);
			}
			else
			{
				disc = drive.get_Disc(DiscInfoType.DINFO_FULL);
			}
			// Only a valid disc of one of the three CD audio logical types is listed; anything
			// else disables the start button.
			if (!disc.Valid || (disc.LogicalType != MediaLogicalType.MEDIA_CDAudio && disc.LogicalType != MediaLogicalType.MEDIA_CDAudio_Pregap && disc.LogicalType != MediaLogicalType.MEDIA_CDAudio_MuSo))
			{
				DriveStatus.Text = RcAudio.Properties.Resources.Audio_Insert_AudioDisc;

				BurnBtn.IsEnabled = false;
			}
			else
			{
				if (string.IsNullOrEmpty(disc.title))
				{
					_AlbumTitle = PelvaNia.Properties.Resources.RcsUnknownAlbum;
				}
				else
				{
					_AlbumTitle = disc.title;
				}
				TitleText.Text = _AlbumTitle;

				if (string.IsNullOrEmpty(disc.artist))
				{
					_AlbumArtist = PelvaNia.Properties.Resources.RcsUnknownArtist;
				}
				else
				{
					_AlbumArtist = disc.artist;
				}
				ArtistText.Text = _AlbumArtist;

				// Tracks
				RCEngineLib.TrackPx track;
				// Tracks are numbered from 1 to TrackCount, and non-audio tracks are skipped. Each
				// item keeps its disc number i, so a 10-track disc whose track 10 is data lists
				// items 1 to 9.
				for (int i = 1; i <= disc.TrackCount; i++)
				{
					track = disc.get_Track(i);
					if (track.TrackType == RCEngineLib.TrackType.TRACK_Audio)
					{
						ConvertTrackInfoItem singleTrackInfoItem = new ConvertTrackInfoItem(track, i);
						TrackList.Items.Add(singleTrackInfoItem);
					}
				}
				// Selecting all fires TrackList_SelectionChanged, which refills the summary text
				// just cleared.
				TrackList.SelectAll();
				NotifyPropertyChanged("PostItContentCisibility");
				// Refreshes the destination with the new artist and album, without creating
				// folders.
				DestinationText.Text = SetupOutputPath(false);
				// During a job Busy is true, so new media does not re-enable the start button.
				if (!Busy)
				{
					BurnBtn.IsEnabled = true;
				}
			}
		}

		public Visibility PostItContentCisibility
		{
			get
			{
				// The note is visible only when the list has no tracks.
				if (TrackList.Items.Count <= 0)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Hidden;
				}

			}
		}
		private void cmdBindingProgressCancel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The flag is set first so that later progress events show the canceling text; the
			// controls return through OnCancelled.
			_CancelBurn = true;
			_DiscTask.cancel();
		}

		private void cmdBindingDone_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			TaskUIState = TaskUIState.Undefined;
			EnableControls();
		}

		private void cmdBindingErrorOk_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			TaskUIState = TaskUIState.Undefined;
			EnableControls();
		}

		private void cmdBindingErrorRetry_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			TaskUIState = TaskUIState.Undefined;
			// Retry goes through the full click path, so the drive availability check runs again.
			// The controls come back first, so a start refused there leaves the screen usable.
			EnableControls();
			_BurnButton_Click(sender, e);
		}

		private void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			EnableControls();
			TaskUIState = TaskUIState.Undefined;
		}

		private void cmdBindingErrorExplain_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Valletra.WPF.Utils.Help.LaunchHelp("RC_Online_Help.chm::/RC_main_recording_error.html");
		}

		private void _GetCurExtractingFileName(out string strPath, out RCEngineLib.EncoderType et, out RCEngineLib.EncoderQuality eq, out int iTrackNumber)
		{
			int iKBCount;
			bool bAdjustBitrate;
			// Reads the task's entry for the track that is currently extracting; the KB count and
			// bitrate flag are discarded.
			_ExtractTask.GetTrack(_IndexOfCurrentlyExtractingTrack, out strPath, out iTrackNumber, out et, out eq, out iKBCount, out bAdjustBitrate);
		}


		private void _ClearPrivateVariables()
		{
			// Called when a job starts and when it completes, so each job's estimate starts from
			// zero.
			_SumOfSectorsPerSecond = 0;
			_NumberOfSamplesTaken = 0;
			_TotalSectorCount = 0;
			_TickCount = 0;
			_IndexOfCurrentlyExtractingTrack = 0;
		}

		public void ShowStartupError(RCEngineLib.ProjectResultType error, PelvaNia.Framework.RcTaskUI taskUI, RCEngineLib.DiscTaskPx discTask)
		{
			// The panel is reset, then the result is mapped to text and buttons. Results handled
			// without a message return the view to Undefined instead of Error.
			taskUI.ErrorData.Reset();
			bool bEject = false;
			bool bShowError = true;
			switch (error)
			{
				case ProjectResultType.PRET_GRACE_NO_QUERY_RESULT:
					taskUI.ErrorData.Text = RcAudio.Properties.Resources.Convert_ErrorReadingDisc;
					taskUI.ErrorData.ErrorButtons = ErrorButtons.Cancel;
					break;
				case ProjectResultType.PRET_NO_TRACKS:
					taskUI.ErrorData.Text = RcAudio.Properties.Resources.Convert_NoTracksSelected;
					taskUI.ErrorData.ErrorButtons = ErrorButtons.Cancel;
					break;
				case ProjectResultType.PRET_PROJ_LACKSPACE:
					// The needed space comes from GetKBsNeeded and is formatted by FormatKB.
					taskUI.ErrorData.Text = RcAudio.Properties.Resources.Convert_ErrorSpaceNeededFormat(DiscTaskHelper.FormatKB(GetKBsNeeded()));
					taskUI.ErrorData.ErrorButtons = ErrorButtons.Retry_Close;
					break;
				case ProjectResultType.PRET_INVALID_FOLDER:
				case ProjectResultType.PRET_DEST_CANNOT_BE_CREATED:
					taskUI.ErrorData.Text = RcAudio.Properties.Resources.Convert_BadTarget;
					taskUI.ErrorData.ErrorButtons = ErrorButtons.Cancel;
					break;
				case ProjectResultType.PRET_NODRIVE:
					taskUI.ErrorData.ErrorButtons = ErrorButtons.Retry_Close;
					// The text is built from the task's drive by CreateDriveBusyString.
					taskUI.ErrorData.Text = DiscTaskHelper.CreateDriveBusyString(discTask);
					break;
				case ProjectResultType.PRET_BADCUEFORMAT:
				case ProjectResultType.PRET_UNRECOGNIZED_FILES:
				case ProjectResultType.PRET_EXTRACT_CANCELED:
					bShowError = false;
					break;
				case ProjectResultType.PRET_BADDISK:
				case ProjectResultType.PRET_MEDIA_WRITEPROTECT:
					taskUI.ErrorData.Text = PelvaNia.Properties.Resources.RcsNoDriveDetected;
					taskUI.ErrorData.ErrorButtons = ErrorButtons.Cancel;
					break;
				case ProjectResultType.PRET_DEST_IS_SOURCE:
					taskUI.ErrorData.Text = RcAudio.Properties.Resources.Convert_ErrorDestFileInUse;
					taskUI.ErrorData.ErrorButtons = ErrorButtons.Cancel;
					break;
				case ProjectResultType.PRET_UNKNOWN:
				default:
					StringBuilder sb = new StringBuilder();
					sb.Append(RcAudio.Properties.Resources.Convert_ErrorReadingDisc);
					// PRET_UNKNOWN shows only the read-error text. Any other unlisted result also
					// gets the error-code label and the enum name after a blank line.
					if (error != ProjectResultType.PRET_UNKNOWN)
					{
						sb.AppendLine();
						sb.AppendLine();
						sb.Append(PelvaNia.Properties.Resources.RcsErrorCode);
						sb.Append(error.ToString());
					}
					taskUI.ErrorData.Text = sb.ToString();
					taskUI.ErrorData.ErrorButtons = ErrorButtons.Retry_Close;
					break;
			}

			if (bEject)
			{
				discTask.drive.Eject(false);
			}

			if (bShowError)
			{
				taskUI.TaskUIState = TaskUIState.Error;
			}
			else
			{
				taskUI.TaskUIState = TaskUIState.Undefined;
			}
		}

		/// <summary>
		/// Static, so it works on any task UI. In the verify phase it shows only the verify text,
		/// with the panel's defaults after Reset.
		/// </summary>
		public static void ShowErrorInfo(RCEngineLib.TaskErrorPx Error, RcTaskUI taskUI, DiscTaskPx discTask, TaskErrorPx taskError)
		{
			taskUI.ErrorData.Reset();
			bool bEject = false;

			if (discTask.CurrentPhase == StartDiscTaskType.DTYPE_VERIFY)
			{
				taskUI.ErrorData.Text = PelvaNia.Properties.Resources.RcsErrorVerify;
			}
			else
			{
				switch (Error.Error)
				{
					// This case and the default both offer Retry and Close and the advanced sense
					// text; they differ only in the main text.
					case ProjectResultType.PRET_WRITEBASE_Reaf_Error:
						taskUI.ErrorData.Text = PelvaNia.Properties.Resources.RcsErrorWriteHDD;
						taskUI.ErrorData.ErrorButtons = ErrorButtons.Retry_Close;
						taskUI.ErrorData.ShowAdvanced = true;
						taskUI.ErrorData.AdvancedText = DiscTaskHelper.GetSenseError(taskError);
						taskUI.ErrorData.ShowExplain = true;
						break;
					default:
						StringBuilder sb = new StringBuilder();
						sb.Append(PelvaNia.Properties.Resources.RcsErrWriteErrorRetry);
						// The enum name is appended for every code except PRET_UNKNOWN and
						// PRET_DISC_BLANK.
						if (Error.Error != ProjectResultType.PRET_UNKNOWN && Error.Error != ProjectResultType.PRET_DISC_BLANK)
						{
							sb.AppendLine();
							sb.AppendLine();
							sb.Append(Error.Error.ToString());
						}
						taskUI.ErrorData.Text = sb.ToString();
						taskUI.ErrorData.ErrorButtons = ErrorButtons.Retry_Close;
						taskUI.ErrorData.ShowAdvanced = true;
						taskUI.ErrorData.AdvancedText = DiscTaskHelper.GetSenseError(taskError);
						taskUI.ErrorData.ShowExplain = true;
						break;
				}
			}

			if (bEject)
			{
				// With bEject left false, this handler always ends in the Error state.
				taskUI.TaskUIState = TaskUIState.ErrorAndDone;
			}
			else
			{
				taskUI.TaskUIState = TaskUIState.Error;
			}
		}
	}
}
