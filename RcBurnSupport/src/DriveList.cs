using System.Collections.ObjectModel;
using System.Windows.Data;
using RCEngineLib;
using Valletra.PluginFramework;

namespace Valletra.RCPlugin.RcBurnSupport
{
    /// <summary>
    /// Which drives a DriveList holds: every drive (each one reads), or only those that write.
    /// </summary>
    public enum DriveListType
    {
        Reader,
        Recorder
    }

    /// <summary>
    /// The engine's drives as a list for a drive combo box, in the engine's order (created as a
    /// XAML resource). The selected drive is the current item of the list's default view, so the
    /// combo boxes set IsSynchronizedWithCurrentItem.
    /// </summary>
    public class DriveList : ObservableCollection<DriveItem>
    {
        private readonly EnginePx _Engine;
        private DriveListType _ListType = DriveListType.Reader;

        public DriveList()
        {
            _Engine = MyPlugin.Engine;
            Fill();
        }

        public DriveListType ListType
        {
            get { return _ListType; }
            set
            {
                _ListType = value;
                Fill();
            }
        }

        /// <summary>
        /// The drive of the current item, or null when the list is empty or nothing is current.
        /// </summary>
        public DrivePx GetSelectedDrive()
        {
            DriveItem item = CollectionViewSource.GetDefaultView(this).CurrentItem as DriveItem;
            return item == null ? null : item.Drive;
        }

        private void Fill()
        {
            Clear();
            if (_Engine == null)
            {
                return;
            }
            for (int i = 0; i < _Engine.DriveCount; i++)
            {
                DrivePx drive = _Engine.get_drive(i);
                if (_ListType == DriveListType.Reader || drive.Recorder)
                {
                    Add(new DriveItem(drive));
                }
            }
        }
    }

    /// <summary>
    /// One drive of a DriveList. Description is the drive's name in the program's language (what
    /// the plugins save as the last drive used); Path identifies the drive.
    /// </summary>
    public class DriveItem
    {
        public DriveItem(DrivePx drive)
        {
            Drive = drive;
            Description = drive.GetDescription(PluginMgr.Current.Language);
        }

        public DrivePx Drive { get; private set; }
        public string Description { get; private set; }

        public string Path
        {
            get { return Drive.Path; }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
