// Stand-in for the disc engine's interop library RCEngineLib (a COM-style device library that is
// not part of this program): the disc tasks. Start checks and returns at once; the work runs on a
// pool thread on the drive folders' files, and every event goes through the engine's dispatcher.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace RCEngineLib
{
    internal abstract class DiscTask : DiscTaskPx
    {
        protected readonly EnginePxClass Engine;
        private List<DrivePx> _locked = new List<DrivePx>();
        private volatile bool _cancel;
        private readonly Stopwatch _clock = new Stopwatch();
        private long _lastReport;
        private double _oneX = 150;
        private double _topSpeed;

        protected DiscTask(EnginePxClass engine, DrivePx drive)
        {
            Engine = engine;
            this.drive = drive;
        }

        public DrivePx drive { get; }
        public StartDiscTaskType CurrentPhase { get; private set; }
        public DiscPx DiscAtStart { get; protected set; }

        public event TaskEventHandler OnStart;
        public event TaskProgressEventHandler OnProgress;
        public event TaskErrorEventHandler OnError;
        public event TaskEventHandler OnComplete;
        public event TaskEventHandler OnCancelled;
        public event TaskEventHandler OnEnd;
        public event InsertMediaEventHandler OnInsertMedia;
        public event CheckMediaEventHandler OnCheckMedia;

        /// <summary>The drives the task holds while it runs.</summary>
        protected virtual IEnumerable<DrivePx> Drives { get { return new[] { drive }; } }

        /// <summary>The code of an unexpected failure (file errors and the like).</summary>
        protected virtual ProjectResultType FailureCode { get { return ProjectResultType.kePR_Normal; } }

        public ProjectResultType Start(StartDiscTaskType type)
        {
            foreach (DrivePx d in Drives)
            {
                if (d == null || !Directory.Exists(d.Path))
                {
                    return ProjectResultType.kePR_NoDriveDetected;
                }
            }
            ProjectResultType result = Check(type);
            if (result != ProjectResultType.prjNone)
            {
                return result;
            }
            List<DrivePx> locked = new List<DrivePx>();
            foreach (DrivePx d in Drives)
            {
                if (!d.TryLock())
                {
                    locked.ForEach(l => l.Unlock());
                    return ProjectResultType.kePR_DriveBusy;
                }
                locked.Add(d);
            }
            _locked = locked;
            DiscAtStart = drive.get_Disc();
            _cancel = false;
            ThreadPool.QueueUserWorkItem(state => Run(type));
            return ProjectResultType.prjNone;
        }

        public void cancel()
        {
            _cancel = true;
        }

        /// <summary>Checks the task's own input before it starts; prjNone when it may run.</summary>
        protected abstract ProjectResultType Check(StartDiscTaskType type);

        /// <summary>The work, on the pool thread; throws OperationCanceledException when cancelled.</summary>
        protected abstract void Work(StartDiscTaskType type);

        private void Run(StartDiscTaskType type)
        {
            Post(() => OnStart?.Invoke());
            try
            {
                Work(type);
                Unlock();
                Post(() => OnComplete?.Invoke());
                Post(() => OnEnd?.Invoke());
            }
            catch (OperationCanceledException)
            {
                Unlock();
                Post(() => OnCancelled?.Invoke());
                Post(() => OnEnd?.Invoke());
            }
            catch (Exception ex)
            {
                Unlock();
                TaskErrorPx error = ex is TaskFailure ? ((TaskFailure)ex).Error : new TaskErrorPx(FailureCode, 0, 0);
                Post(() => OnError?.Invoke(error));
            }
        }

        private void Unlock()
        {
            foreach (DrivePx d in _locked)
            {
                d.Unlock();
            }
            _locked.Clear();
        }

        protected void Post(Action action)
        {
            Engine.Dispatcher.BeginInvoke(action);
        }

        /// <summary>Runs a request on the UI thread and waits for the handler's answer.</summary>
        protected void Ask(Action action)
        {
            Engine.Dispatcher.Invoke(action);
        }

        protected void CheckCancel()
        {
            if (_cancel)
            {
                throw new OperationCanceledException();
            }
        }

        protected static Exception Fail(ProjectResultType code, int asc = 0, int ascq = 0)
        {
            return new TaskFailure(new TaskErrorPx(code, asc, ascq));
        }

        /// <summary>
        /// The disc in a drive once it suits: while the drive is empty, or holds an unsuitable disc
        /// and no error code is given, asks OnInsertMedia; an unsuitable disc with a code fails
        /// with that code (sense 0x30/0x05, incompatible medium).
        /// </summary>
        protected DiscPx WaitForDisc(DrivePx d, NeedMediaType need, Func<DiscPx, bool> suitable, ProjectResultType unsuitable)
        {
            while (true)
            {
                CheckCancel();
                DiscPx disc = d.get_Disc(DiscInfoType.PreGap);
                if (disc.Valid && suitable(disc))
                {
                    return disc;
                }
                if (disc.Valid && unsuitable != ProjectResultType.prjNone)
                {
                    throw Fail(unsuitable, 0x30, 0x05);
                }
                bool cancel = true;
                Ask(() =>
                {
                    InsertMediaEventHandler handler = OnInsertMedia;
                    if (handler != null)
                    {
                        handler(d, need, out cancel);
                    }
                });
                if (cancel)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        protected void CheckMedia(DrivePx d)
        {
            bool cancel = false;
            Ask(() =>
            {
                CheckMediaEventHandler handler = OnCheckMedia;
                if (handler != null)
                {
                    handler(d, out cancel);
                }
            });
            if (cancel)
            {
                throw new OperationCanceledException();
            }
        }

        protected void BeginPass(StartDiscTaskType phase, double oneX)
        {
            CurrentPhase = phase;
            _oneX = oneX;
            _topSpeed = 0;
            _lastReport = -1000;
            _clock.Restart();
        }

        /// <summary>Reports progress of the pass (at most every 200 ms, and at its end); checks for cancel.</summary>
        protected void Progress(ProgressPhaseType phase, long done, long total)
        {
            CheckCancel();
            long ms = _clock.ElapsedMilliseconds;
            if (done < total && ms - _lastReport < 200)
            {
                return;
            }
            _lastReport = ms;
            double kbPerSecond = done / 1024.0 * 1000 / Math.Max(ms, 1);
            double speed = Math.Round(kbPerSecond / _oneX, 1);
            _topSpeed = Math.Max(_topSpeed, speed);
            int left = kbPerSecond > 0 ? (int)((total - done) / 1024.0 / kbPerSecond) : 0;
            TaskProgressPx progress = new TaskProgressPx(phase, total > 0 ? (int)(done * 100 / total) : 100, left, speed, _topSpeed, done / 1024, total / 1024);
            Post(() => OnProgress?.Invoke(progress));
        }

        /// <summary>
        /// Moves count bytes from source (zeros once it ends or when null) to target, or in the
        /// verify phase compares them with target, reporting progress.
        /// </summary>
        protected void Transfer(Stream source, Stream target, long count, ProgressPhaseType phase, ref long done, long total)
        {
            byte[] data = new byte[65536];
            byte[] check = new byte[65536];
            while (count > 0)
            {
                int n = (int)Math.Min(count, data.Length);
                int read = Fill(source, data, n);
                Array.Clear(data, read, n - read);
                if (phase != ProgressPhaseType.ppt_Verifying)
                {
                    target.Write(data, 0, n);
                }
                else if (Fill(target, check, n) != n || Enumerable.Range(0, n).Any(i => data[i] != check[i]))
                {
                    throw Fail(ProjectResultType.kePR_Normal);
                }
                count -= n;
                done += n;
                Progress(phase, done, total);
            }
        }

        private static int Fill(Stream stream, byte[] buffer, int n)
        {
            int got = 0;
            int read;
            while (stream != null && got < n && (read = stream.Read(buffer, got, n - got)) > 0)
            {
                got += read;
            }
            return got;
        }

        private sealed class TaskFailure : Exception
        {
            internal TaskFailure(TaskErrorPx error)
            {
                Error = error;
            }

            internal TaskErrorPx Error { get; }
        }
    }

    /// <summary>Writes a disc (from another disc or from an image) to the blank disc in the recorder.</summary>
    internal abstract class WriteTask : DiscTask, RecordDiscTaskPx
    {
        protected WriteTask(EnginePxClass engine, DrivePx recorder)
            : base(engine, recorder)
        {
        }

        public bool EnableBDFastWrite { get; set; }

        /// <summary>The disc to write, waiting for it if it comes from a drive.</summary>
        protected abstract DiscPx ReadSource();

        /// <summary>A stream at the start of a source track, or null for zeros.</summary>
        protected abstract Stream OpenTrack(DiscPx source, int index);

        /// <summary>Checks the recorder against a known source: it must take media that hold it.</summary>
        protected ProjectResultType CheckRecorder(DiscPx source, ProjectResultType tooSmall)
        {
            if (!drive.Recorder)
            {
                return ProjectResultType.PR_NO_RECORDER;
            }
            if (!source.Valid)
            {
                return ProjectResultType.prjNone;
            }
            if (Need(source) == NeedMediaType.NM_Blank)
            {
                return ProjectResultType.kePR_IncompatibleMediaTypes;
            }
            DiscPx target = drive.get_Disc();
            return target.Valid && target.TrackCount == 0 && !target.Closed && target.Capacity < source.Used ? tooSmall : ProjectResultType.prjNone;
        }

        protected override void Work(StartDiscTaskType type)
        {
            DiscPx source = ReadSource();
            bool audio = Audio(source);
            if ((type & StartDiscTaskType.sdt_Normal) != 0)
            {
                NeedMediaType need = Need(source);
                if (need == NeedMediaType.NM_Blank)
                {
                    throw Fail(ProjectResultType.kePR_IncompatibleMediaTypes);
                }
                DiscPx target = WaitForDisc(drive, need, d => Fits(d, source.Used, audio), ProjectResultType.prjNone);
                CheckMedia(drive);
                DiscAtStart = target;
                Write(source, target, audio);
            }
            if ((type & StartDiscTaskType.sdt_Verify) != 0)
            {
                Verify(source, audio);
            }
        }

        private static bool Audio(DiscPx source)
        {
            return source.Tracks.Any(t => t.TrackType == TrackType.Audio);
        }

        /// <summary>The writable media the recorder takes that hold the source (audio: CDs only), blank.</summary>
        private NeedMediaType Need(DiscPx source)
        {
            int types = 0;
            for (int bit = 1; bit <= (int)MediaPhysicalType.BlueRayRom; bit <<= 1)
            {
                MediaPhysicalType type = (MediaPhysicalType)bit;
                if ((type & drive.SupportedMedia & Media.Writable) != 0 && Media.Capacity(type) >= source.Used && (!Audio(source) || (type & Media.Cd) != 0))
                {
                    types |= bit;
                }
            }
            return (NeedMediaType)types | NeedMediaType.NM_Blank;
        }

        private bool Fits(DiscPx disc, int sectors, bool audio)
        {
            return disc.TrackCount == 0 && !disc.Closed && (disc.Physical & drive.SupportedMedia & Media.Writable) != 0
                && disc.Capacity >= sectors && (!audio || (disc.Physical & Media.Cd) != 0);
        }

        private void Write(DiscPx source, DiscPx target, bool audio)
        {
            BeginPass(StartDiscTaskType.sdt_Normal, Media.OneX(target.Physical, audio));
            DiscPx written = new DiscPx
            {
                Valid = true, Physical = target.Physical, Capacity = target.Capacity, Closed = true, AtOnceType = RecordType.DiscAtOnce,
                Logical = source.Logical, title = source.title, artist = source.artist, VolumeLabel = source.VolumeLabel,
            };
            long total = source.Tracks.Sum(t => t.Bytes);
            long done = 0;
            try
            {
                for (int i = 0; i < source.Tracks.Count; i++)
                {
                    TrackPx track = source.Tracks[i].CopyTo(Path.Combine(drive.Path, string.Format("track{0:D2}.bin", i + 1)));
                    written.Tracks.Add(track);
                    using (Stream from = OpenTrack(source, i))
                    using (Stream to = File.Create(track.DataFile))
                    {
                        Transfer(from, to, track.Bytes, ProgressPhaseType.ppt_Burning, ref done, total);
                    }
                }
            }
            catch (Exception)
            {
                // An unfinished recording leaves the disc blank.
                foreach (TrackPx track in written.Tracks)
                {
                    File.Delete(track.DataFile);
                }
                throw;
            }
            written.Save(drive.Path);
        }

        private void Verify(DiscPx source, bool audio)
        {
            DiscPx written = drive.get_Disc(DiscInfoType.PreGap);
            BeginPass(StartDiscTaskType.sdt_Verify, Media.OneX(written.Physical, audio));
            if (!written.Valid || written.TrackCount != source.TrackCount)
            {
                throw Fail(ProjectResultType.kePR_Normal);
            }
            long total = source.Tracks.Sum(t => t.Bytes);
            long done = 0;
            for (int i = 0; i < source.Tracks.Count; i++)
            {
                using (Stream from = OpenTrack(source, i))
                using (Stream copy = Media.OpenRead(written.Tracks[i].DataFile))
                {
                    Transfer(from, copy, source.Tracks[i].Bytes, ProgressPhaseType.ppt_Verifying, ref done, total);
                }
            }
        }
    }

    internal sealed class CopyTask : WriteTask, DirectDiscCopyTaskPx
    {
        internal CopyTask(EnginePxClass engine, DrivePx source, DrivePx destination)
            : base(engine, destination)
        {
            SourceDrive = source;
        }

        public DrivePx SourceDrive { get; }
        public bool CanVerify { get { return SourceDrive != null && SourceDrive.get_Disc().TrackCount > 0; } }

        protected override IEnumerable<DrivePx> Drives { get { return new[] { drive, SourceDrive }; } }

        protected override ProjectResultType Check(StartDiscTaskType type)
        {
            DiscPx source = SourceDrive.get_Disc();
            if (source.Valid && source.TrackCount == 0)
            {
                return ProjectResultType.kePR_SourceDiscCantCopy;
            }
            return CheckRecorder(source, ProjectResultType.kePR_DestinationDiscSize);
        }

        protected override DiscPx ReadSource()
        {
            return WaitForDisc(SourceDrive, (NeedMediaType)SourceDrive.SupportedMedia, d => d.TrackCount > 0, ProjectResultType.projectResult_NoSource);
        }

        protected override Stream OpenTrack(DiscPx source, int index)
        {
            return Media.OpenRead(source.Tracks[index].DataFile);
        }
    }

    internal sealed class RecordTask : WriteTask, RecordImageTaskPx
    {
        internal RecordTask(EnginePxClass engine, DrivePx recorder, string imageFilePath)
            : base(engine, recorder)
        {
            ImageFilePath = imageFilePath;
        }

        public string ImageFilePath { get; }
        public MediaLogicalType ImageLogicalType { get { DiscPx image = Image(); return image == null ? MediaLogicalType.NoData : image.LogicalType; } }
        public bool CanVerify { get { return File.Exists(ImageFilePath); } }

        private DiscPx Image()
        {
            try
            {
                return DiscPx.ReadImage(ImageFilePath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected override ProjectResultType Check(StartDiscTaskType type)
        {
            if (string.IsNullOrEmpty(ImageFilePath))
            {
                return ProjectResultType.kePR_NoTargetImageSelected;
            }
            DiscPx image = Image();
            if (image == null || !image.Valid || image.TrackCount == 0)
            {
                return ProjectResultType.kePR_SourceImageNotValid;
            }
            return CheckRecorder(image, ProjectResultType.kePR_ProjectImageSizeMismatch);
        }

        protected override DiscPx ReadSource()
        {
            DiscPx image = Image();
            if (image == null || !image.Valid)
            {
                throw Fail(ProjectResultType.kePR_SourceImageNotValid);
            }
            return image;
        }

        protected override Stream OpenTrack(DiscPx source, int index)
        {
            FileStream image = File.OpenRead(ImageFilePath);
            image.Position = source.Tracks[index].Offset;
            return image;
        }
    }

    /// <summary>Saves the disc in the source drive as an image file.</summary>
    internal sealed class CreateImageTask : DiscTask, CreateImageTaskPx
    {
        internal CreateImageTask(EnginePxClass engine, DrivePx source, string imageFilePath)
            : base(engine, source)
        {
            ImageFilePath = imageFilePath;
        }

        public string ImageFilePath { get; }
        public long NeededKB { get; private set; }

        private bool Iso { get { return string.Equals(Path.GetExtension(ImageFilePath), ".iso", StringComparison.OrdinalIgnoreCase); } }

        protected override ProjectResultType Check(StartDiscTaskType type)
        {
            if (string.IsNullOrEmpty(ImageFilePath))
            {
                return ProjectResultType.kePR_NoTargetImageSelected;
            }
            DiscPx disc = drive.get_Disc();
            return disc.TrackCount > 0 ? Fits(disc) : ProjectResultType.prjNone;
        }

        /// <summary>An ISO image holds one data track only; the image must fit on its volume.</summary>
        private ProjectResultType Fits(DiscPx disc)
        {
            if (Iso && (disc.TrackCount != 1 || disc.Tracks[0].TrackType == TrackType.Audio))
            {
                return ProjectResultType.kePR_Image_NotValid_ISO;
            }
            NeededKB = (disc.Tracks.Sum(t => t.Bytes) + (Iso ? 0 : 8 + Encoding.UTF8.GetByteCount(disc.ToXml(false).ToString())) + 1023) / 1024;
            return Media.FreeKB(ImageFilePath) < NeededKB ? ProjectResultType.kePR_NotEnoughSpaceForGI_OnTemporaryDrive : ProjectResultType.prjNone;
        }

        protected override void Work(StartDiscTaskType type)
        {
            DiscPx disc = WaitForDisc(drive, (NeedMediaType)drive.SupportedMedia, d => d.TrackCount > 0, ProjectResultType.projectResult_NoSource);
            CheckMedia(drive);
            DiscAtStart = disc;
            ProjectResultType result = Fits(disc);
            if (result != ProjectResultType.prjNone)
            {
                throw Fail(result);
            }
            BeginPass(StartDiscTaskType.sdt_Create, Media.OneX(disc.Physical, disc.LogicalType == MediaLogicalType.Audio));
            disc.Closed = true;     // an image is a finished disc
            long total = disc.Tracks.Sum(t => t.Bytes);
            long done = 0;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ImageFilePath)));
                using (FileStream image = File.Create(ImageFilePath))
                {
                    if (!Iso)
                    {
                        DiscPx.WriteImageHeader(image, disc);
                    }
                    foreach (TrackPx track in disc.Tracks)
                    {
                        using (Stream from = Media.OpenRead(track.DataFile))
                        {
                            Transfer(from, image, track.Bytes, ProgressPhaseType.ppt_Creating, ref done, total);
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (File.Exists(ImageFilePath))
                {
                    File.Delete(ImageFilePath);
                }
                throw;
            }
        }
    }

    /// <summary>Erases (quick: drops the tracks; full and format: overwrites them first) or finalizes the disc.</summary>
    internal sealed class ToolTask : DiscTask, DiscToolTaskPx
    {
        private readonly ToolTaskType _type;

        internal ToolTask(EnginePxClass engine, DrivePx drive, ToolTaskType type)
            : base(engine, drive)
        {
            _type = type;
        }

        protected override ProjectResultType Check(StartDiscTaskType type)
        {
            return drive.Recorder ? ProjectResultType.prjNone : ProjectResultType.PR_NO_RECORDER;
        }

        protected override void Work(StartDiscTaskType type)
        {
            bool finalize = _type == ToolTaskType.kFinalize;
            NeedMediaType need = (NeedMediaType)(drive.SupportedMedia & (finalize ? Media.Writable : Media.Rewritable));
            DiscPx disc = WaitForDisc(drive, need, d => finalize ? (d.Physical & Media.Writable) != 0 && !d.Closed && d.TrackCount > 0 : d.Erasable,
                ProjectResultType.kePR_IncompatibleMediaTypes);
            CheckMedia(drive);
            DiscAtStart = disc;
            BeginPass(StartDiscTaskType.sdt_Normal, Media.OneX(disc.Physical, false));
            if (finalize)
            {
                disc.Closed = true;
            }
            else
            {
                List<string> files = disc.Tracks.Select(t => t.DataFile).Where(File.Exists).Distinct().ToList();
                long total = _type == ToolTaskType.kQuickErase ? 0 : files.Sum(f => Media.FileLength(f));
                long done = 0;
                foreach (string file in files)
                {
                    if (_type != ToolTaskType.kQuickErase)
                    {
                        using (FileStream data = new FileStream(file, FileMode.Open, FileAccess.Write))
                        {
                            Transfer(null, data, data.Length, ProgressPhaseType.ppt_Burning, ref done, total);
                        }
                    }
                    File.Delete(file);
                }
                disc.Tracks.Clear();
                disc.Closed = false;
                disc.Logical = null;
                disc.title = disc.artist = disc.VolumeLabel = null;
            }
            disc.Save(drive.Path);
            Progress(ProgressPhaseType.ppt_Burning, 1, 1);
        }
    }

    /// <summary>Writes audio tracks of the disc as WAV files (44.1 kHz, 16 bit, stereo: the sectors' own PCM).</summary>
    internal sealed class ExtractTask : DiscTask, ExtractTrackTaskPx
    {
        private const int WaveHeader = 44;
        private readonly List<Item> _items = new List<Item>();

        internal ExtractTask(EnginePxClass engine, DrivePx drive)
            : base(engine, drive)
        {
        }

        public event FileReplaceEventHandler OnFileReplace;
        public event ExtractTrackStartEventHandler OnExtractTrackStart;

        public int TrackCount { get { return _items.Count; } }

        protected override ProjectResultType FailureCode { get { return ProjectResultType.PRET_WRITEBASE_Reaf_Error; } }

        public void AddTrack(int trackNumber, string filePath, EncoderType encoder, EncoderQuality quality, bool adjustBitrate)
        {
            TrackPx track = drive.get_Disc().get_Track(trackNumber);
            long bytes = track == null ? 0 : WaveHeader + track.Bytes;
            _items.Add(new Item { Number = trackNumber, Path = filePath, Encoder = encoder, Quality = quality, AdjustBitrate = adjustBitrate, KB = (int)((bytes + 1023) / 1024) });
        }

        public void GetTrack(int index, out string filePath, out int trackNumber, out EncoderType encoder, out EncoderQuality quality, out int kbCount, out bool adjustBitrate)
        {
            Item item = _items[index];
            filePath = item.Path;
            trackNumber = item.Number;
            encoder = item.Encoder;
            quality = item.Quality;
            kbCount = item.KB;
            adjustBitrate = item.AdjustBitrate;
        }

        protected override ProjectResultType Check(StartDiscTaskType type)
        {
            if (_items.Count == 0)
            {
                return ProjectResultType.PRET_NO_TRACKS;
            }
            if (!AllAudio(drive.get_Disc()))
            {
                return ProjectResultType.PRET_DISC_BLANK;
            }
            foreach (Item item in _items)
            {
                string folder;
                try
                {
                    folder = Path.GetDirectoryName(Path.GetFullPath(item.Path));
                }
                catch (Exception)
                {
                    return ProjectResultType.PRET_INVALID_FOLDER;
                }
                if (string.Equals(folder, drive.Path, StringComparison.OrdinalIgnoreCase))
                {
                    return ProjectResultType.PRET_DEST_IS_SOURCE;
                }
            }
            return Media.FreeKB(_items[0].Path) < _items.Sum(i => (long)i.KB) ? ProjectResultType.PRET_PROJ_LACKSPACE : ProjectResultType.prjNone;
        }

        private bool AllAudio(DiscPx disc)
        {
            return _items.All(i => disc.get_Track(i.Number) != null && disc.get_Track(i.Number).TrackType == TrackType.Audio);
        }

        protected override void Work(StartDiscTaskType type)
        {
            DiscPx disc = WaitForDisc(drive, (NeedMediaType)(drive.SupportedMedia & Media.Cd), AllAudio, ProjectResultType.PRET_DISC_BLANK);
            DiscAtStart = disc;
            BeginPass(StartDiscTaskType.sdt_Normal, Media.OneX(disc.Physical, true));
            long total = _items.Sum(i => disc.get_Track(i.Number).Bytes);
            long done = 0;
            bool replaceAll = false;
            for (int index = 0; index < _items.Count; index++)
            {
                Item item = _items[index];
                TrackPx track = disc.get_Track(item.Number);
                int current = index;
                Post(() => OnExtractTrackStart?.Invoke(current));
                if (!replaceAll && Exists(item.Path))
                {
                    ReplaceResultType answer = ReplaceResultType.RETYPE_Skip;
                    int collisions = _items.Skip(index).Count(i => Exists(i.Path));
                    Ask(() =>
                    {
                        FileReplaceEventHandler handler = OnFileReplace;
                        if (handler != null)
                        {
                            handler(item.Path, collisions, out answer);
                        }
                    });
                    if (answer == ReplaceResultType.RETYPE_CANCEL)
                    {
                        throw new OperationCanceledException();
                    }
                    if (answer == ReplaceResultType.RETYPE_Skip)
                    {
                        done += track.Bytes;
                        Progress(ProgressPhaseType.ppt_Creating, done, total);
                        continue;
                    }
                    replaceAll = answer == ReplaceResultType.RETYPE_OkToAll;
                }
                if (Directory.Exists(item.Path))
                {
                    Directory.Delete(item.Path, true);
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(item.Path)));
                }
                catch (Exception)
                {
                    throw Fail(ProjectResultType.PRET_DEST_CANNOT_BE_CREATED);
                }
                try
                {
                    using (Stream from = Media.OpenRead(track.DataFile))
                    using (FileStream to = File.Create(item.Path))
                    {
                        WriteWaveHeader(to, track.Bytes);
                        Transfer(from, to, track.Bytes, ProgressPhaseType.ppt_Creating, ref done, total);
                    }
                }
                catch (Exception)
                {
                    // No half-written file is left behind.
                    if (File.Exists(item.Path))
                    {
                        File.Delete(item.Path);
                    }
                    throw;
                }
            }
        }

        private static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        private static void WriteWaveHeader(Stream stream, long dataBytes)
        {
            BinaryWriter writer = new BinaryWriter(stream);     // not disposed: that would close the file
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write((int)(36 + dataBytes));
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);             // PCM
            writer.Write((short)2);             // channels
            writer.Write(44100);
            writer.Write(44100 * 4);            // bytes per second
            writer.Write((short)4);             // bytes per frame
            writer.Write((short)16);            // bits per sample
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write((int)dataBytes);
            writer.Flush();
        }

        private sealed class Item
        {
            internal int Number;
            internal string Path;
            internal EncoderType Encoder;
            internal EncoderQuality Quality;
            internal bool AdjustBitrate;
            internal int KB;
        }
    }
}
