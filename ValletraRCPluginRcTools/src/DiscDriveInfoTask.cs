/*
 * Shows the optical drive picked in a combo box and the disc in it: the drive's make, firmware and
 * supported media, then the disc type, free and used space, and a table of disc, session or
 * border, and track or zone rows. Every refresh goes through a one-shot DispatcherTimer whose tick
 * runs UpdateDriveInfo and then UpdateDiscInfo. The timer is started by construction, by drive
 * selection, by the pre-gap toggle, and by engine new-media or no-media events for the selected
 * drive. Drive fields are rebuilt only when the selected path changes, while disc fields and rows
 * are rebuilt on every refresh. A pre-gap read of an audio disc runs at most once and is cached
 * until media or the drive changes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;

using Microsoft.Win32;

using Valletra.RCPlugin.RcBurnSupport;
using Valletra.RCPlugin.RcTools.Properties;
using PelvaNia.Framework;
using RCEngineLib;

namespace Valletra.RCPlugin.RcTools
{
    /// <summary>
    /// Interaction logic for DiscDriveInfoTask.xaml
    /// </summary>
    public partial class DiscDriveInfoTask : RcTaskUI
    {
        /// <summary>
        /// Engine service taken from the plugin manager in the constructor. Its media events drive
        /// the automatic refreshes.
        /// </summary>
        EnginePx _EnginePx = null;
        /// <summary>
        /// Refresh trigger. OnTimer stops it before refreshing, so each Start gives at most one
        /// UpdateDriveInfo about 500 ms later.
        /// </summary>
        DispatcherTimer _IntervalTimer = null;

        /// <summary>
        /// True once a pre-gap read has run for the current disc. Cleared by new-media or no-media
        /// events for the selected drive, and by a change of drive path.
        /// </summary>
        bool _PreGapHandled = false;
        /// <summary>
        /// Result of the last pre-gap read. It is returned again while _PreGapHandled is set and
        /// may be null if that read returned nothing.
        /// </summary>
        DiscPx _PreGapDisc = null;
        /// <summary>
        /// True only while UpdateDiscInfo is reading and filling rows. cmdBindingQueryClose refuses
        /// to close while it is set.
        /// </summary>
        bool _ReadingDisc = false;
        /// <summary>
        /// Set by every close query and reset at the start of each UpdateDiscInfo. If it is set
        /// when a read ends, the main window is closed.
        /// </summary>
        bool _FlagClose = false;
        /// <summary>
        /// Path of the drive whose details are shown. It is an empty string when no drive is
        /// selected, which makes any later drive count as new.
        /// </summary>
        string _CurrentDrivePath = null;

        /// <summary>
        /// Pack URIs for row and header icons, built in the constructor from _ImageFolder.
        /// GetImagePath and the track loop choose among them.
        /// </summary>
        string _CDR_ImagePath = null;
        string _CDROM_ImagePath = null;
        string _CDRW_ImagePath = null;
        string _DVDR_ImagePath = null;
        string _Session_ImagePath = null;
        string _Track_Audio_ImagePath = null;
        string _Track_Mode1_ImagePath = null;
        string _Track_Mode2_ImagePath = null;
        string _Track_Zone_ImagePath = null;

        /// <summary>
        /// Shared drive list found in the resources and used as the combo box source.
        /// GetSelectedDrive on it is the only source of the selected drive.
        /// </summary>
        DriveList _DriveList = null;
        DriveInfo _DriveInfo = null;
        DiscInfo _DiscInfo = null;

        /// <summary>
        /// Pack URI prefix for images compiled into the ValletraRCPluginRcTools assembly. Each icon
        /// path is this prefix plus a file name.
        /// </summary>
        const string _ImageFolder = "pack://application:,,,/ValletraRCPluginRcTools;component/Images/";

        /// <summary>
        /// Wires the data contexts, the images, the timer, the combo box and the engine events. It
        /// then starts the timer so that the first refresh runs even with no drive present.
        /// </summary>
        public DiscDriveInfoTask()
        {
            // Plugin resources are loaded before InitializeComponent so that the XAML and
            // TryFindResource lookups can resolve them.
            MyPlugin.LoadResources();
            InitializeComponent();

            // Obtains the engine through the "RCEngine" service entry. The "as" cast gives null if
            // the service returns another type, and later event wiring relies on a non-null
            // engine.
            _EnginePx = Valletra.PluginFramework.PluginMgr.Current.ServiceList["RCEngine"].GetService(typeof(EnginePxClass)) as EnginePx;

            //get the drive list singleton. so we don't have to create it over and over again
            _DriveList = TryFindResource("_DriveListData") as DriveList;

            // The drive block binds DriveInfo; the disc block and the track table bind DiscInfo.
            _DriveInfo = new DriveInfo();
            // Both info objects live for the whole lifetime of the control and are only cleared
            // and refilled. This keeps the bindings on the same instances.
            _DiscInfo = new DiscInfo();
            contentRegion.DataContext = _DiscInfo;
            _Manufacturer.DataContext = _DriveInfo;
            _Firmware.DataContext = _DriveInfo;
            _SupportedMedia.DataContext = _DriveInfo;

            // None of these files is checked to exist here. A wrong name shows up only when the
            // bound image fails to load.
            _CDR_ImagePath = _ImageFolder + "CDR.png";
            _CDROM_ImagePath = _ImageFolder + "CDROM.png";
            _CDRW_ImagePath = _ImageFolder + "CDRW.png";
            _Session_ImagePath = _ImageFolder + "Session.png";
            _Track_Audio_ImagePath = _ImageFolder + "TrackAudio.png";
            _Track_Mode1_ImagePath = _ImageFolder + "TrackMode1.png";
            _Track_Mode2_ImagePath = _ImageFolder + "TrackMode2.png";
            _Track_Zone_ImagePath = _ImageFolder + "TrackZone.png";

            // One-shot: every Start gives a single refresh through OnTimer.
            _IntervalTimer = new DispatcherTimer();
            // The delay groups events that arrive close together into one refresh, as long as they
            // land before the tick.
            _IntervalTimer.Interval = TimeSpan.FromMilliseconds(500);
            _IntervalTimer.Tick += new EventHandler(OnTimer);

            // IsSynchronizedWithCurrentItem keeps the list's current item in step with the combo
            // box. GetSelectedDrive is read from the same list.
            DriveCombobox.ItemsSource = _DriveList;
            DriveCombobox.IsSynchronizedWithCurrentItem = true;
            DriveCombobox.SelectionChanged += new SelectionChangedEventHandler(OnDriveSelectionChanged);

            // Handlers compare the event's drive index with the selected drive. Events for other
            // drives are ignored.
            _EnginePx.OnNewMedia += enginePx_OnNewMedia;
            _EnginePx.OnNoMedia += enginePx_OnNoMedia;
            _EnginePx.OnReading += enginePx_OnReading;

            // Hides the extra tool button when no App Paths entry for the tool is found. The
            // button is shown otherwise.
            SetupDoMoreButton();

            // First read, also when there is no drive to select.
            _IntervalTimer.Start();
        }

        /// <summary>
        /// Finalizer that saves the application settings, including ShowPreGap, when the object is
        /// collected.
        /// </summary>
        ~DiscDriveInfoTask()
        {
            Settings.Default.Save();
        }

        /// <summary>
        /// Close-query command handler. It always flags a close and allows the close only when no
        /// disc read is running. A flagged close that was refused is carried out at the end of
        /// UpdateDiscInfo.
        /// </summary>
        private void cmdBindingQueryClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is cast with "as", so the handler expects the command to pass a
            // QueryCloseArgs.
            QueryCloseArgs eventArgs = e.Parameter as QueryCloseArgs;

            _FlagClose = true;
            eventArgs.CanClose = !_ReadingDisc;
        }

        /// <summary>
        /// The error cancel command only asks the task host to exit by setting TaskState. It does
        /// not close anything itself.
        /// </summary>
        private void cmdBindingErrorCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TaskState = TaskState.RequestExit;
        }

        #region RCEnginePx Events

        /// <summary>
        /// Engine callback for newly detected media. When the event's drive index matches the
        /// selected drive, it forces a fresh pre-gap read and schedules a refresh. Other drives, or
        /// no selection, are ignored.
        /// </summary>
        protected void enginePx_OnNewMedia(DrivePx drive)
        {
            DrivePx currentDrive = _DriveList.GetSelectedDrive();

            if (currentDrive != null && currentDrive.index == drive.index)
            {
                // Clearing the flag makes the next GetPreGapDiscIfNeeded read pre-gaps again
                // instead of reusing the cached disc of the old media.
                _PreGapHandled = false;
                _IntervalTimer.Start();
            }
        }

        /// <summary>
        /// Removal of the disc is handled the same way as new media: drop the pre-gap cache and
        /// refresh if this is the selected drive.
        /// </summary>
        protected void enginePx_OnNoMedia(DrivePx drive)
        {
            enginePx_OnNewMedia(drive);
        }

        /// <summary>
        /// Only shows the reading text on the selected drive. The rows and sizes stay until the
        /// next refresh rebuilds them.
        /// </summary>
        protected void enginePx_OnReading(DrivePx drive)
        {
            DrivePx currentDrive = _DriveList.GetSelectedDrive();

            if (currentDrive != null && drive != null && currentDrive.index == drive.index)
            {
                _DiscInfo.DiscType = GetPluginString("StrReadingDisc");
            }
        }

        #endregion

        #region Control Events

        /// <summary>
        /// Timer tick that stops the timer first, so the refresh runs once per Start rather than
        /// every 500 ms.
        /// </summary>
        protected void OnTimer(object sender, EventArgs e)
        {
            _IntervalTimer.Stop();
            UpdateDriveInfo();
        }

        /// <summary>
        /// Re-reading applies the current Settings.Default.ShowPreGap value through
        /// IsEligibleForPreGapQuery. A pre-gap disc already read for this disc is reused, not read
        /// again.
        /// </summary>
        protected void OnShowPreGapsClicked(object sender, RoutedEventArgs e)
        {
            _IntervalTimer.Start();
        }

        /// <summary>
        /// Refreshes only when the new item is a drive with a different path, or when no path is
        /// known yet. Reselecting the shown drive does nothing, and a selection that is not a
        /// DriveItem always refreshes.
        /// </summary>
        protected void OnDriveSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DriveItem item = e.AddedItems[0] as DriveItem;

                if (item != null)
                {
                    if (item.Path != _CurrentDrivePath || string.IsNullOrEmpty(_CurrentDrivePath))
                    {
                        _IntervalTimer.Start();
                    }
                }
                else
                {
                    _IntervalTimer.Start();
                } 
            }
        }

        /// <summary>
        /// Looks up the tool's path again at click time. Nothing is started when the registry entry
        /// is missing or empty.
        /// </summary>
        protected void OnDoMoreClicked(object sender, RoutedEventArgs e)
        {
            string path = "";

            DVDInfoProInstalled(out path);

            if (!string.IsNullOrEmpty(path))
            {
                // Process.Start can return null when no new process is created. Close only
                // releases this object's handle and leaves the started program running.
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(path);
                if (process != null) process.Close();
            }
        }

        /// <summary>
        /// Passes the current selection, which may be null, and this control to the shared eject
        /// handler.
        /// </summary>
        protected void OnEjectButtonClicked(object sender, RoutedEventArgs e)
        {
            DrivePx selectedDrive = _DriveList.GetSelectedDrive();

            CommonBurnDlg.HandleEjectButtonClick(selectedDrive, this);
        }

        #endregion

        #region Methods

        protected void SetupDoMoreButton()
        {
            string exePath = "";

            if (!DVDInfoProInstalled(out exePath))
            {
                _DoMore.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads the default value of the App Paths key for dvdinfo.exe under HKLM. It returns true
        /// and the path only when that value is a non-empty string. A missing key or an empty value
        /// gives false and "".
        /// </summary>
        protected bool DVDInfoProInstalled(out string installPath)
        {
            bool result = false;

            installPath = "";

            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\dvdinfo.exe");

            if (key != null)
            {
                // A default value stored as a type other than string makes this cast throw.
                string exePath = (string)key.GetValue("");

                if (!string.IsNullOrEmpty(exePath))
                {
                    result = true;
                    installPath = exePath;
                }

                key.Close();
            }

            return result;
        }

        /// <summary>
        /// Resource lookup by key. A missing key gives null, and a non-string resource makes the
        /// cast throw.
        /// </summary>
        protected string GetPluginString(string resource)
        {
            return (string)TryFindResource(resource);
        }

        protected void AppendListString(StringBuilder list, string data)
        {
            AppendListString(list, data, ", ");
        }

        /// <summary>
        /// Appends data and puts the separator only between two non-empty entries. For example,
        /// "CD-R", then "", then "Closed" gives "CD-R, Closed". A null builder is ignored.
        /// </summary>
        protected void AppendListString(StringBuilder list, string data, string seperator)
        {
            if (list != null)
            {
                if (list.Length != 0 && !string.IsNullOrEmpty(data))
                {
                    list.Append(seperator);
                }

                list.Append(data);
            }
        }

        /// <summary>
        /// Refreshes the drive block, then the disc. The controls are disabled and a wait cursor is
        /// shown for the whole call, and both are restored at the end.
        /// </summary>
        protected void UpdateDriveInfo()
        {
            EnableControls(false);

            // OverrideCursor applies application-wide until reset to null below, so an exception
            // in between would leave it set.
            Mouse.OverrideCursor = Cursors.Wait;

            DrivePx selectedDrive = _DriveList.GetSelectedDrive();

            if (selectedDrive != null)
            {
                // Drive details are read only when the path changes. Repeat refreshes of the same
                // drive keep the current manufacturer, firmware and media text.
                if (selectedDrive.Path != _CurrentDrivePath)
                {
                    // A different drive means the cached pre-gap disc belongs to another disc, so
                    // the next eligible refresh reads pre-gaps again.
                    _PreGapHandled = false; // New Drive

                    _DriveInfo.Clear();

                    _CurrentDrivePath = selectedDrive.Path;
                    _DriveInfo.Manufacturer = selectedDrive.FullDescription;
                    _DriveInfo.Firmware = selectedDrive.Firmware;
                    _DriveInfo.SupportedMedia = SupportedMediaList(selectedDrive);
                }
            }
            else
            {
                // With no drive, the path becomes "" so that the first drive selected later is
                // treated as new.
                _DriveInfo.Clear();

                _CurrentDrivePath = "";
                _DriveInfo.Manufacturer = GetPluginString("StrNoDriveDetected");
            }

            // Called even when selectedDrive is null, so UpdateDiscInfo clears the disc block in
            // that case. Otherwise the path set above always matches the drive.
            UpdateDiscInfo(selectedDrive);

            Mouse.OverrideCursor = null;

            EnableControls(true);
        }

        /// <summary>
        /// Rebuilds the disc summary and the row list for a drive. It does this only when the
        /// drive's path equals _CurrentDrivePath, and a null drive just clears the view. A valid
        /// disc gives one disc header row, then a header each time the session or border changes,
        /// and one row per track the engine returns.
        /// </summary>
        protected void UpdateDiscInfo(DrivePx drive)
        {
            // Any close query from before this refresh is forgotten. Only one arriving from here
            // on triggers the close at the end.
            _FlagClose = false;

            if (drive != null)
            {
                if (drive.Path == _CurrentDrivePath)
                {
                    _NumberOfTracksOrZonesLabel.Content = GetPluginString("StrNumberOfTracks");

                    // Clearing first removes the rows of the previous read, so that the rows below
                    // are all that is shown.
                    _DiscInfo.Clear();

                    _ReadingDisc = true;
                    _DiscInfo.DiscType = GetPluginString("StrReadingDisc"); // Needed in case disc info is slow

                    // Basic read first. A pre-gap read replaces it below only for valid
                    // audio-bearing discs with ShowPreGap on.
                    DiscPx disc = drive.get_Disc(DiscInfoType.Basic);

                    if (disc != null)
                    {
                        // Decided once here and used three times: for the column title, for the
                        // pre-gap read and for each audio row's PreGap values.
                        bool showPreGap = IsEligibleForPreGapQuery(disc);

                        UpdateColumnTitles(showPreGap);
                        
                        if (showPreGap)
                        {
                            // A null result keeps the basic disc, so the rows are still filled,
                            // only with pre-gap values of that disc.
                            DiscPx preGapDisc = GetPreGapDiscIfNeeded(drive, disc);

                            if (preGapDisc != null)
                            {
                                disc = preGapDisc; // Pregap update
                            }
                        }

                        // An invalid disc gets a single header row with the no-disc text instead
                        // of sizes and tracks.
                        if (disc.Valid)
                        {
                            // On a DVD the same count is shown under the zones label set just
                            // below.
                            _DiscInfo.NumberOfTracksOrZones = disc.TrackCount.ToString();

                            _DiscInfo.IsDVD = disc.DVD;

                            if (disc.DVD)
                            {
                                _NumberOfTracksOrZonesLabel.Content = GetPluginString("StrNumberOfZones");
                            }

                            StringBuilder description = new StringBuilder();

                            // Fixed order: physical type, closed or open, multi-session, logical
                            // type, erasable, recording mode. Parts that are empty are left out
                            // without extra separators.
                            AppendListString(description, GetDiscPhysicalType(disc));
                            AppendListString(description, GetDiscClosedOrOpen(disc));
                            AppendListString(description, GetDiscMulti(disc));
                            AppendListString(description, GetDiscLogicalType(disc));
                            AppendListString(description, GetDiscIsErasable(disc));
                            AppendListString(description, GetDiscAtOnce(disc));

                            _DiscInfo.DiscType = description.ToString();

                            // Album details are added for pure audio discs only. CD-Extra and
                            // mixed mode keep the plain description.
                            if (GetDiscHasAudioTracks(disc.LogicalType) && !GetDiscHasAudioAndData(disc.LogicalType))
                            {
                                string album = disc.title;

                                if (string.IsNullOrEmpty(album))
                                {
                                    album = GetPluginString("StrAlbumUnknown");
                                }

                                // Seconds become hours:minutes:seconds, for example 3725 gives
                                // 01:02:05. Above 86399, TimeSpan.ToString adds a day part.
                                TimeSpan timeSpan = new TimeSpan(0, 0, disc.UsedSeconds);

                                _DiscInfo.DiscType = string.Format("{0} ({1}, {2}) ", description.ToString(), album, timeSpan.ToString());
                            }

                            // Sizes are shown as whole MB plus tenths of a MB from the KB remainder.
                            // For example, 2560 KB gives 2 MB and 512 KB, and 512 * 10 / 1024 gives 5.
                            // The remainder is 0 to 1023, so the second figure runs from 0 to 9.
                            int freeMB = (int)(disc.FreeKB / 1024);
                            // The cast applies only to the KB remainder, and the scaling by ten is
                            // done in int.
                            int freeTenths = (int)(disc.FreeKB - (freeMB * 1024)) * 10 / 1024;
                            int usedMB = (int)(disc.UsedKB / 1024);
                            int usedTenths = (int)(disc.UsedKB - (usedMB * 1024)) * 10 / 1024;

                            // Sector counts are shown unchanged next to the MB figures.
                            int freeSectors = disc.Free;
                            int usedSectors = disc.Used;

                            // Tested as bits, unlike GetDiscIsBlank, so any value that includes
                            // the DataAppendable or Blank bit counts as writable here.
                            bool isAppendable = ((disc.LogicalType & MediaLogicalType.DataAppendable) != 0 || (disc.LogicalType & MediaLogicalType.Blank) != 0);

                            // Only the free figures are zeroed. Used MB, tenths and sectors are still
                            // shown as reported.
                            if (!GetDiscIsDLA(disc) && !isAppendable)   // special cases where reported free and used sector values are incorrect
                            {
                                freeMB = freeTenths = freeSectors = 0;
                            }  
  
                            // The same format string serves both sizes and takes MB, tenths and
                            // sectors as arguments 0, 1 and 2.
                            _DiscInfo.FreeSpace = string.Format(GetPluginString("StrDiscMBNSectors"), freeMB, freeTenths, freeSectors);
                            _DiscInfo.UsedSpace = string.Format(GetPluginString("StrDiscMBNSectors"), usedMB, usedTenths, usedSectors);

                            // The disc header row comes first and reuses the summary text without
                            // the album and time suffix.
                            TrackInfo info = new TrackInfo();

                            info.ImagePath = GetImagePath(disc);
                            info.Description = description.ToString();
                            info.InfoType = TrackInfoType.DiscHeader;
                            _DiscInfo.AddTrack(info);

                            // Session of the previous row. Starting at 0 gives a header before the
                            // first track unless that track reports session 0.
                            int session = 0;

                            // Tracks are numbered from 1 to TrackCount. A null track is skipped
                            // and gets no row, but its number is not reused.
                            for (int i = 1; i <= disc.TrackCount; i++)
                            {
                                TrackPx track = disc.get_Track(i);

                                if (track != null)
                                {
                                    info = new TrackInfo();

                                    StringBuilder trackDescription = new StringBuilder();

                                    // Two-digit track number, such as "01", which starts every
                                    // row's description.
                                    AppendListString(trackDescription, i.ToString("D2"), " - ");

                                    // Inserts a session or border header row before the first
                                    // track of each new session number. On a DVD the border
                                    // wording is used.
                                    if (session != track.Session)
                                    {
                                        string sessionName = GetPluginString(disc.DVD ? "StrBorderN" : "StrSessionN");

                                        info.ImagePath = _Session_ImagePath;
                                        info.Description = string.Format(sessionName, track.Session);
                                        info.InfoType = TrackInfoType.SessionHeader;
                                        _DiscInfo.AddTrack(info);

                                        // A fresh TrackInfo is needed because the previous one was
                                        // added as the header row.
                                        info = new TrackInfo();
                                        session = track.Session;
                                    }

                                    // Audio rows get the audio image and title. On a DVD the zone
                                    // branch below then replaces the image and type and adds the
                                    // zone text.
                                    if (track.TrackType == TrackType.Audio)
                                    {
                                        if (showPreGap)
                                        {
                                            // PreGap values are shown only when the disc qualified
                                            // for pre-gap display. Otherwise IncludePreGap stays
                                            // at its default.
                                            info.PreGap = (int)track.Pregap;
                                            info.IncludePreGap = true;
                                        }

                                        string trackTitle = track.title;

                                        if (string.IsNullOrEmpty(trackTitle))
                                        {
                                            if (GetDiscHasAudioAndData(disc.LogicalType))
                                            {
                                                trackTitle = GetPluginString("StrTrackAudio");
                                            }
                                            else
                                            {
                                                // An untitled track on a pure audio disc gets a
                                                // numbered default name built from the track index.
                                                trackTitle = string.Format(GetPluginString("StrTrackRepl"), i);
                                            }
                                        }

                                        info.ImagePath = _Track_Audio_ImagePath;
                                        AppendListString(trackDescription, trackTitle, " - ");
                                        info.InfoType = TrackInfoType.AudioTrack;
                                    }

                                    // On a DVD every track is shown as a data zone, whatever its
                                    // TrackType.
                                    if (disc.DVD)
                                    {
                                        info.ImagePath = _Track_Zone_ImagePath;
                                        AppendListString(trackDescription, GetPluginString("StrZone"), " - ");
                                        info.InfoType = TrackInfoType.DataTrack;
                                    }
                                    else if (track.TrackType == TrackType.Mode1)
                                    {
                                        info.ImagePath = _Track_Mode1_ImagePath;
                                        AppendListString(trackDescription, GetPluginString("StrTrackMode1"), " - ");
                                        info.InfoType = TrackInfoType.DataTrack;
                                    }
                                    else if (track.TrackType == TrackType.Mode2)
                                    {
                                        info.ImagePath = _Track_Mode2_ImagePath;
                                        AppendListString(trackDescription, GetPluginString("StrTrackMode2"), " - ");
                                        info.InfoType = TrackInfoType.DataTrack;
                                    }

                                    // A non-empty disc volume label is appended to every track
                                    // row, not only to data tracks.
                                    if (!string.IsNullOrEmpty(disc.VolumeLabel))
                                    {
                                        AppendListString(trackDescription, disc.VolumeLabel, " - ");
                                    }

                                    info.Description = trackDescription.ToString();
                                    // Start and length are narrowed to int for display.
                                    info.StartAddress = (int)track.Start;
                                    info.Length = (int)track.Length;
                                    _DiscInfo.AddTrack(info);
                                }
                            }
                        }
                        else
                        {
                            // The clear removes the reading text and any sizes set before this
                            // point. The header image follows the disc's physical type.
                            _DiscInfo.Clear();

                            TrackInfo info = new TrackInfo();
                            
                            info.ImagePath = GetImagePath(disc);
                            info.Description = GetPluginString("StrNoDisc");
                            info.InfoType = TrackInfoType.DiscHeader;
                            _DiscInfo.AddTrack(info);
                        }
                    }
                    else
                    {
                        // The engine returned no disc object, so the same single no-disc row is
                        // built.
                        _DiscInfo.Clear();

                        TrackInfo info = new TrackInfo();

                        // GetImagePath(null) falls back to the CD-R image.
                        info.ImagePath = GetImagePath(disc);
                        info.Description = GetPluginString("StrNoDisc");
                        info.InfoType = TrackInfoType.DiscHeader;
                        _DiscInfo.AddTrack(info);
                    }

                    // Cleared only after all rows exist. A close query arriving up to here is
                    // refused and flagged.
                    _ReadingDisc = false;

                    // A close refused during the read is carried out now by closing the main
                    // window directly.
                    if (_FlagClose)
                    {
                        // Close BEFORE the cancel button state is ready
                        Application.Current.MainWindow.Close(); 
                    }
                }
            }
            else
            {
                // No drive: reset the label to tracks and empty the disc block and rows.
                _NumberOfTracksOrZonesLabel.Content = GetPluginString("StrNumberOfTracks");
                _DiscInfo.Clear();
            }
        }

        /// <summary>
        /// Builds a comma-separated list in a fixed CD, DVD and Blu-ray order of every media type
        /// whose bits are all set in drive.SupportedMedia. A null drive or no match gives the
        /// unknown text.
        /// </summary>
        protected string SupportedMediaList(DrivePx drive)
        {
            string supportedMedia = "";

            if (drive != null)
            {
                StringBuilder media = new StringBuilder();
                MediaPhysicalType supportedMediaType = drive.SupportedMedia;
                
                // "(x & f) == f" is true only when every bit of f is present in x.
                if ((supportedMediaType & MediaPhysicalType.Cdr) == MediaPhysicalType.Cdr)
                {
                    AppendListString(media, GetPluginString("StrMPT_CDR"));
                }
                if ((supportedMediaType & MediaPhysicalType.CdRewritable) == MediaPhysicalType.CdRewritable)
                {
                    AppendListString(media, GetPluginString("StrMPT_CDRW"));
                }
                if ((supportedMediaType & MediaPhysicalType.Cdrom) == MediaPhysicalType.Cdrom)
                {
                    AppendListString(media, GetPluginString("StrMPT_CDROM"));
                }
                if ((supportedMediaType & MediaPhysicalType.DvdRom) == MediaPhysicalType.DvdRom)
                {
                    AppendListString(media, GetPluginString("StrMPT_DVDROMANY"));
                }
                if ((supportedMediaType & MediaPhysicalType.DvdPlusMRecordable) == MediaPhysicalType.DvdPlusMRecordable)
                {
                    AppendListString(media, GetPluginString("StrMPT_DVDMR"));
                }
                if ((supportedMediaType & MediaPhysicalType.DvdPlusMRewritable) == MediaPhysicalType.DvdPlusMRewritable)
                {
                    AppendListString(media, GetPluginString("StrMPT_DVDMRW"));
                }
                if ((supportedMediaType & MediaPhysicalType.DvdPlusMRewritableDualLayer) == MediaPhysicalType.DvdPlusMRewritableDualLayer)
                {
                    AppendListString(media, GetPluginString("StrMPT_DVDMR9"));
                }
                if ((supportedMediaType & MediaPhysicalType.DvdPlusR) == MediaPhysicalType.DvdPlusR)
                {
                    AppendListString(media, GetPluginString("StrMPT_DVDPR"));
                }
                if ((supportedMediaType & MediaPhysicalType.DvdPlusRWritable) == MediaPhysicalType.DvdPlusRWritable)
                {
                    AppendListString(media, GetPluginString("StrMPT_DVDPRW"));
                }
                if ((supportedMediaType & MediaPhysicalType.DvdPlusRDualLayer) == MediaPhysicalType.DvdPlusRDualLayer)
                {
                    AppendListString(media, GetPluginString("StrMPT_DVDPR9"));
                }
                if ((supportedMediaType & MediaPhysicalType.DvdRam) == MediaPhysicalType.DvdRam)
                {
                    AppendListString(media, GetPluginString("StrMPT_DVDRAM"));
                }
                if ((supportedMediaType & MediaPhysicalType.BlueRayRecordable) == MediaPhysicalType.BlueRayRecordable)
                {
                    AppendListString(media, GetPluginString("StrMPT_BDR"));
                }
                if ((supportedMediaType & MediaPhysicalType.BlueRayRewritable) == MediaPhysicalType.BlueRayRewritable)
                {
                    AppendListString(media, GetPluginString("StrMPT_BDRE"));
                }
                if ((supportedMediaType & MediaPhysicalType.BlueRayRom) == MediaPhysicalType.BlueRayRom)
                {
                    AppendListString(media, GetPluginString("StrMPT_BDROM"));
                }

                supportedMedia = media.ToString();
            }

            if (string.IsNullOrEmpty(supportedMedia))
            {
                supportedMedia = GetPluginString("StrUnknown");
            }

            return supportedMedia;
        }

        /// <summary>
        /// True only for a valid disc whose logical type is Audio, CDExtra or MixedMode while the
        /// saved ShowPreGap setting is on. A null disc gives false.
        /// </summary>
        protected bool IsEligibleForPreGapQuery(DiscPx disc)
        {
            bool queryPreGaps = false;

            if (disc != null && disc.Valid && 
                GetDiscHasAudioTracks(disc.LogicalType) && 
                Settings.Default.ShowPreGap)
            {
                queryPreGaps = true;
            }

            return queryPreGaps;
        }

        /// <summary>
        /// Sets the header of the second column of the DIT_GridView resource to "PreGap - Start" or
        /// "Start". A missing resource is ignored, but the view must have at least two columns.
        /// </summary>
        protected void UpdateColumnTitles(bool showPreGap)
        {
            GridView view = (GridView)TryFindResource("DIT_GridView");
            
            if (view != null)
            {
                if (showPreGap)
                {
                    GridViewColumn column = view.Columns[1];
                    StringBuilder pregapHeader = new StringBuilder();

                    AppendListString(pregapHeader, GetPluginString("StrPreGap"), " - ");
                    AppendListString(pregapHeader, GetPluginString("StrStart"), " - ");

                    column.Header = pregapHeader.ToString();
                }
                else
                {
                    GridViewColumn column = view.Columns[1];
                    column.Header = GetPluginString("StrStart");
                }
            }
        }

        /// <summary>
        /// At most one PreGap query runs per disc. _PreGapHandled is cleared only on new media, no
        /// media or a drive change. While it is set, this returns the disc that query read.
        /// </summary>
        protected DiscPx GetPreGapDiscIfNeeded(DrivePx drive, DiscPx disc)
        {
            // While the flag is set this returns the cached result, even null, without another
            // engine read.
            DiscPx preGapDisc = _PreGapHandled ? _PreGapDisc : null;

            // The flag is set even when the read returns null, so a failed read is not repeated
            // until the flag is cleared.
            if (disc != null && disc.Valid && !_PreGapHandled && IsEligibleForPreGapQuery(disc))
            {
                if (_DiscInfo != null) // Needed in case disc info is slow
                {
                    _DiscInfo.DiscType = GetPluginString("StrReadingPreGap");
                    _DiscInfo.NumberOfTracksOrZones = GetPluginString("StrPleaseWait"); 
                }

                // The slow PreGap-level read. The interim text above tells the user what is
                // happening meanwhile.
                preGapDisc = _PreGapDisc = drive.get_Disc(DiscInfoType.PreGap);
                _PreGapHandled = true;
            }

            return preGapDisc;
        }

        /// <summary>
        /// Maps the exact physical type to its display string. "None" gets the no-media text, any
        /// other unlisted value gets the unknown text, and a null disc gives "".
        /// </summary>
        protected string GetDiscPhysicalType(DiscPx disc)
        {
            string description = "";

            if (disc != null)
            {
                MediaPhysicalType type = disc.PhysicalType;

                switch (type)
                {
                    case MediaPhysicalType.None:
                        {
                            description = GetPluginString("StrMPT_NOMEDIA");
                            break;
                        }
                    case MediaPhysicalType.Cdrom:
                        {
                            description = GetPluginString("StrMPT_CDROM");
                            break;
                        }
                    case MediaPhysicalType.Cdr:
                        {
                            description = GetPluginString("StrMPT_CDR");
                            break;
                        }
                    case MediaPhysicalType.CdRewritable:
                        {
                            description = GetPluginString("StrMPT_CDRW");
                            break;
                        }
                    case MediaPhysicalType.DvdRom:
                        {
                            description = GetPluginString("StrMPT_DVDROM");
                            break;
                        }
                    case MediaPhysicalType.DvdRomPart:
                        {
                            description = GetPluginString("StrMPT_DVDROMPPT");
                            break;
                        }
                    case MediaPhysicalType.DvdRomOptimized:
                        {
                            description = GetPluginString("StrMPT_DVDROMOPT");
                            break;
                        }
                    case MediaPhysicalType.DvdPlusMRecordable:
                        {
                            description = GetPluginString("StrMPT_DVDMR");
                            break;
                        }
                    case MediaPhysicalType.DvdPlusMRewritable:
                        {
                            description = GetPluginString("StrMPT_DVDMRW");
                            break;
                        }                    
                    case MediaPhysicalType.DvdPlusMRewritableDualLayer:
                        {
                            description = GetPluginString("StrMPT_DVDMR9");
                            break;
                        }
                    case MediaPhysicalType.DvdPlusR:
                        {
                            description = GetPluginString("StrMPT_DVDPR");
                            break;
                        }
                    case MediaPhysicalType.DvdPlusRWritable:
                        {
                            description = GetPluginString("StrMPT_DVDPRW");
                            break;
                        }
                    case MediaPhysicalType.DvdPlusRDualLayer:
                        {
                            description = GetPluginString("StrMPT_DVDPR9");
                            break;
                        }
                    case MediaPhysicalType.DvdRam:
                        {
                            description = GetPluginString("StrMPT_DVDRAM");
                            break;
                        }
                    case MediaPhysicalType.BlueRayRecordable:
                        {
                            description = GetPluginString("StrMPT_BDR");
                            break;
                        }
                    case MediaPhysicalType.BlueRayRewritable:
                        {
                            description = GetPluginString("StrMPT_BDRE");
                            break;
                        }
                    case MediaPhysicalType.BlueRayRom:
                        {
                            description = GetPluginString("StrMPT_BDROM");
                            break;
                        }    
                    default:
                        {
                            description = GetPluginString("StrUnknown");
                            break;
                        }
                }
            }

            return description;
        }

        /// <summary>
        /// Maps the exact logical type value to a display string, so a value that matches none of
        /// the listed members, such as a combination of bits, gives the unknown text. A null disc
        /// gives "".
        /// </summary>
        protected string GetDiscLogicalType(DiscPx disc)
        {
            string description = "";

            if (disc != null)
            {
                MediaLogicalType type = disc.LogicalType;

                switch (type)
                {
                    case MediaLogicalType.Blank:
                        {
                            description = GetPluginString("StrMLT_BLANK");
                            break;
                        }
                    case MediaLogicalType.NoData:
                        {
                            description = GetPluginString("StrMLT_NONE");
                            break;
                        }
                    case MediaLogicalType.Data:
                        {
                            description = GetPluginString("StrMLT_DATA");
                            break;
                        }
                    case MediaLogicalType.DataAppendable:
                        {
                            // An appendable disc with no free sectors is described as plain data.
                            description = GetPluginString(disc.Free != 0 ? "StrMLT_DATAAPPENDABLE" : "StrMLT_DATA");
                            break;
                        }
                    case MediaLogicalType.Audio:
                        {
                            description = GetPluginString("StrMLT_AUDIO");
                            break;
                        }
                    case MediaLogicalType.CDExtra:
                        {
                            description = GetPluginString("StrMLT_CDEXTRA");
                            break;
                        }
                    case MediaLogicalType.MixedMode:
                        {
                            description = GetPluginString("StrMLT_MIXEDMODE");
                            break;
                        }
                    case MediaLogicalType.PhotoCD:
                        {
                            description = GetPluginString("StrMLT_PHOTOCD");
                            break;
                        }
                    case MediaLogicalType.PhotoCDPortfolio:
                        {
                            description = GetPluginString("StrMLT_PHOTOCDPORTFOLIO");
                            break;
                        }
                    case MediaLogicalType.CDI:
                        {
                            description = GetPluginString("StrMLT_CDI");
                            break;
                        }
                    case MediaLogicalType.PlayStation:
                        {
                            description = GetPluginString("StrMLT_PLAYSTATION");
                            break;
                        }
                    case MediaLogicalType.VideoCD:
                        {
                            description = GetPluginString("StrMLT_VIDEOCD");
                            break;
                        }
                    case MediaLogicalType.DVDAudio:
                        {
                            description = GetPluginString("StrMLT_DVDAUDIO");
                            break;
                        }
                    case MediaLogicalType.DVDVideo:
                        {
                            description = GetPluginString("StrMLT_DVDVIDEO");
                            break;
                        }
                    case MediaLogicalType.OtherMixedMode:
                        {
                            description = GetPluginString("StrMLT_OTHERMIXEDMODE");
                            break;
                        }
                    case MediaLogicalType.OldEnhancedCD:
                        {
                            description = GetPluginString("StrMLT_OLDENHANCEDCD");
                            break;
                        }
                    case MediaLogicalType.DVDVR:
                        {
                            description = GetPluginString("StrMLT_DVDVR");
                            break;
                        }
                    case MediaLogicalType.DVDStream:
                        {
                            description = GetPluginString("StrMLT_DVDSTREAM");
                            break;
                        }
                    case MediaLogicalType.Other:
                        {
                            description = GetPluginString("StrMLT_OTHER");
                            break;
                        }
                    case MediaLogicalType.Packet:
                        {
                            description = GetPluginString("StrMLT_Packet");
                            break;
                        }
                    case MediaLogicalType.Backup:
                        {
                            description = GetPluginString("StrMLT_BACKUP");
                            break;
                        }
                    case MediaLogicalType.DLAwritable:
                        {
                            description = GetPluginString("StrMLT_DLAWRITABLE");
                            break;
                        }
                    default:
                        {
                            description = GetPluginString("StrUnknown");
                            break;
                        }
                }
            }

            return description;
        }

        /// <summary>
        /// Open or closed by free sectors: 0 gives the closed text, anything else the open text.
        /// Blank, DLA and packet discs give "" and are left out of the summary.
        /// </summary>
        protected string GetDiscClosedOrOpen(DiscPx disc)
        {
            string description = "";

            if (disc != null)
            {
                if (!GetDiscIsBlank(disc) && !GetDiscIsDLA(disc) && !GetDiscIsPacketWriting(disc))
                {
                    description = GetPluginString(disc.Free == 0 ? "StrClosed" : "StrOpen");
                }
            }
            return description;
        }

        /// <summary>
        /// Decided by the first and last tracks lying in different sessions.
        /// </summary>
        protected string GetDiscMulti(DiscPx disc)
        {
            // DLA and packet-written discs give "", as does a disc with fewer than two tracks.
            string description = "";

            if (disc != null)
            {
                if (!GetDiscIsDLA(disc) && !GetDiscIsPacketWriting(disc))
                {
                    // Only the first and last tracks are read, so a disc whose middle tracks span
                    // several sessions but whose ends share one is not flagged.
                    if (disc.TrackCount > 1 && disc.get_Track(1).Session != disc.get_Track(disc.TrackCount).Session)
                    {
                        description = GetPluginString(disc.DVD ? "StrMultiBorder" : "StrMultiSession");
                    }
                }
            }

            return description;
        }

        /// <summary>
        /// Gives the erasable text when the engine marks the disc erasable. Otherwise it gives "".
        /// </summary>
        protected string GetDiscIsErasable(DiscPx disc)
        {
            string description = "";

            if (disc != null && disc.Erasable)
            {
                description = GetPluginString("StrErasable");
            }

            return description;
        }

        /// <summary>
        /// Names the recording mode only for track-at-once and disc-at-once, and only on non-blank
        /// discs. Every other case gives "".
        /// </summary>
        protected string GetDiscAtOnce(DiscPx disc)
        {
            string description = "";

            if (disc != null)
            {
                RecordType atOnce = disc.AtOnceType;
                string atOnceString = "";

                if (atOnce == RecordType.TrackAtOnce)
                {
                    atOnceString = GetPluginString("StrTrackAtOnce");
                }
                else if (atOnce == RecordType.DiscAtOnce)
                {
                    atOnceString = GetPluginString("StrDiscAtOnce");
                }

                if (!GetDiscIsBlank(disc) && !string.IsNullOrEmpty(atOnceString))
                {
                    description = atOnceString;
                }
            }

            return description;
        }

        /// <summary>
        /// Exact match on DLAwritable. A null disc gives false.
        /// </summary>
        protected bool GetDiscIsDLA(DiscPx disc)
        {
            bool isDLA = false;

            if (disc != null)
            {
                isDLA = (disc.LogicalType == MediaLogicalType.DLAwritable);
            }

            return isDLA;
        }

        protected bool GetDiscIsPacketWriting(DiscPx disc)
        {
            bool isPacketWriting = false;

            if (disc != null)
            {
                isPacketWriting = (disc.LogicalType == MediaLogicalType.Packet);
            }

            return isPacketWriting;
        }

        /// <summary>
        /// Exact match on Blank, unlike the bit test used for free space in UpdateDiscInfo.
        /// </summary>
        protected bool GetDiscIsBlank(DiscPx disc)
        {
            bool isBlank = false;

            if (disc != null)
            {
                isBlank = (disc.LogicalType == MediaLogicalType.Blank);
            }

            return isBlank;
        }

        /// <summary>
        /// Audio, CDExtra and MixedMode count as having audio tracks. Pre-gap eligibility and album
        /// display both depend on this.
        /// </summary>
        protected bool GetDiscHasAudioTracks(MediaLogicalType mediaType)
        {
            bool hasAudioTracks = false;

            if (mediaType == MediaLogicalType.Audio || 
                mediaType == MediaLogicalType.CDExtra ||
                mediaType == MediaLogicalType.MixedMode)
            {
                hasAudioTracks = true;
            }

            return hasAudioTracks;
        }

        /// <summary>
        /// The two mixed types only. Such discs get no album suffix, and their untitled audio
        /// tracks get a generic audio label.
        /// </summary>
        protected bool GetDiscHasAudioAndData(MediaLogicalType mediaType)
        {
            bool hasAudioAndData = false;

            if (mediaType == MediaLogicalType.CDExtra ||
                mediaType == MediaLogicalType.MixedMode)
            {
                hasAudioAndData = true;
            }

            return hasAudioAndData;
        }

        /// <summary>
        /// Picks the disc header icon. A writable or blank CD gets CD-RW when erasable and CD-R
        /// otherwise, any other CD gets the CD-ROM image, and a DVD also gets the CD-ROM image.
        /// Everything else, including a null disc and Blu-ray, falls back to CD-R.
        /// </summary>
        protected string GetImagePath(DiscPx disc)
        {
            string imagePath = "";

            if (disc != null)
            {
                // CD Media

                MediaPhysicalType type = disc.PhysicalType;
                
                if ( type == MediaPhysicalType.Cdrom || 
                     type == MediaPhysicalType.Cdr ||
                     type == MediaPhysicalType.CdRewritable )
                {
                    MediaLogicalType logicalType = disc.LogicalType;
                    
                    // Exact matches here, so a logical type carrying these bits together with
                    // others takes the CD-ROM image.
                    if (logicalType == MediaLogicalType.DataAppendable || logicalType == MediaLogicalType.Blank )
                    {
                        imagePath = disc.Erasable ? _CDRW_ImagePath :_CDR_ImagePath;
                    }
                    else
                    {
                        imagePath = _CDROM_ImagePath;
                    }
                }
                // DVD Media
                else if ( disc.DVD )
                {
                    // DVDs share the CD-ROM image.
                    imagePath = _CDROM_ImagePath;
                }
            }

            // Couldn't find better choice, so just return CDR

            if (string.IsNullOrEmpty(imagePath))
            {
                imagePath = _CDR_ImagePath;
            } 

            return imagePath;
        }

        /// <summary>
        /// Locks the drive choice and the pre-gap toggle while a refresh runs, so neither can start
        /// another refresh during it.
        /// </summary>
        protected void EnableControls(bool enable)
        {
            DriveCombobox.IsEnabled = enable;
            _ShowPreGaps.IsEnabled = enable;
        }

        #endregion
    }
}
