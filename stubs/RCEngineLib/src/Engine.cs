// Stand-in for the disc engine's interop library RCEngineLib (a COM-style device library that is
// not part of this program): the engine object. Its drives are the sub-folders of the folder named
// by the environment variable RCENGINE_DRIVES (default: "Drives" beside this assembly), in name
// order. A disc.xml appearing in or leaving a drive folder raises the media events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace RCEngineLib
{
    public class EnginePxClass : EnginePx
    {
        private readonly List<DrivePx> _drives = new List<DrivePx>();
        private readonly FileSystemWatcher _watcher;

        /// <summary>Events of the engine and its tasks are raised through this dispatcher.</summary>
        internal readonly Dispatcher Dispatcher;

        public EnginePxClass()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
            string root = Environment.GetEnvironmentVariable("RCENGINE_DRIVES");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetDirectoryName(typeof(EnginePxClass).Assembly.Location), "Drives");
            }
            root = Path.GetFullPath(root);
            if (!Directory.Exists(root))
            {
                return;
            }
            foreach (string folder in Directory.GetDirectories(root).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                _drives.Add(new DrivePx(_drives.Count, folder));
            }
            _watcher = new FileSystemWatcher(root, "disc.xml") { IncludeSubdirectories = true };
            _watcher.Created += (sender, e) => MediaChanged(e.FullPath);
            _watcher.Changed += (sender, e) => MediaChanged(e.FullPath);
            _watcher.Deleted += (sender, e) => MediaChanged(e.FullPath);
            _watcher.Renamed += (sender, e) => { MediaChanged(e.OldFullPath); MediaChanged(e.FullPath); };
            _watcher.EnableRaisingEvents = true;
        }

        public event DriveEventHandler OnNewMedia;
        public event DriveEventHandler OnNoMedia;
        public event DriveEventHandler OnReading;

        public int DriveCount { get { return _drives.Count; } }

        public DrivePx get_drive(int index)
        {
            return index >= 0 && index < _drives.Count ? _drives[index] : null;
        }

        public DirectDiscCopyTaskPx CreateDirectDiscCopyTask(DrivePx source, DrivePx destination)
        {
            return new CopyTask(this, source, destination);
        }

        public CreateImageTaskPx CreateCreateImageTask(DrivePx source, string imageFilePath)
        {
            return new CreateImageTask(this, source, imageFilePath);
        }

        public RecordImageTaskPx CreateRecordImageTask(DrivePx recorder, string imageFilePath)
        {
            return new RecordTask(this, recorder, imageFilePath);
        }

        public DiscToolTaskPx CreateDiscToolTask(DrivePx drive, ToolTaskType toolType)
        {
            return new ToolTask(this, drive, toolType);
        }

        public ExtractTrackTaskPx CreateExtractTrackTask(DrivePx drive)
        {
            return new ExtractTask(this, drive);
        }

        private void MediaChanged(string file)
        {
            DrivePx drive = _drives.FirstOrDefault(d => string.Equals(d.Path, Path.GetDirectoryName(file), StringComparison.OrdinalIgnoreCase));
            if (drive == null)
            {
                return;
            }
            bool present = File.Exists(Path.Combine(drive.Path, "disc.xml"));
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (present)
                {
                    OnReading?.Invoke(drive);
                    OnNewMedia?.Invoke(drive);
                }
                else
                {
                    OnNoMedia?.Invoke(drive);
                }
            }));
        }
    }
}
