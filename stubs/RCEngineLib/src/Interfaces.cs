// Stand-in for the disc engine's interop library RCEngineLib (a COM-style device library that is
// not part of this program): the engine and task interfaces, their events and the event data.
// Events are raised on the WPF dispatcher of the thread that created the engine, never inside
// Start. Per pass: OnStart, OnInsertMedia while the needed disc is missing (waits for the answer),
// OnCheckMedia (waits), OnProgress repeatedly, then OnComplete + OnEnd, or OnCancelled + OnEnd,
// or OnError alone.
namespace RCEngineLib
{
    public delegate void DriveEventHandler(DrivePx drive);
    public delegate void TaskEventHandler();
    public delegate void TaskProgressEventHandler(TaskProgressPx progress);
    public delegate void TaskErrorEventHandler(TaskErrorPx error);
    public delegate void InsertMediaEventHandler(DrivePx drive, NeedMediaType mediaType, out bool cancel);
    public delegate void CheckMediaEventHandler(DrivePx drive, out bool cancel);
    public delegate void FileReplaceEventHandler(string filePath, int numberOfCollisions, out ReplaceResultType replaceType);
    public delegate void ExtractTrackStartEventHandler(int index);

    /// <summary>The engine: its drives, the media events and the task factory.</summary>
    public interface EnginePx
    {
        int DriveCount { get; }
        /// <summary>The drive at an index (0-based, folder-name order), or null.</summary>
        DrivePx get_drive(int index);
        DirectDiscCopyTaskPx CreateDirectDiscCopyTask(DrivePx source, DrivePx destination);
        CreateImageTaskPx CreateCreateImageTask(DrivePx source, string imageFilePath);
        RecordImageTaskPx CreateRecordImageTask(DrivePx recorder, string imageFilePath);
        DiscToolTaskPx CreateDiscToolTask(DrivePx drive, ToolTaskType toolType);
        ExtractTrackTaskPx CreateExtractTrackTask(DrivePx drive);
        event DriveEventHandler OnNewMedia;
        event DriveEventHandler OnNoMedia;
        event DriveEventHandler OnReading;
    }

    public interface IDiscTaskPx
    {
        /// <summary>Stops the running task at its next step; it then raises OnCancelled and OnEnd.</summary>
        void cancel();
    }

    public interface DiscTaskPx : IDiscTaskPx
    {
        /// <summary>The recorder for writing tasks, the source for image creation and extraction.</summary>
        DrivePx drive { get; }
        /// <summary>Checks the task and returns at once; the work runs in the background.</summary>
        ProjectResultType Start(StartDiscTaskType type);
        /// <summary>The pass now running (sdt_Normal, sdt_Verify or sdt_Create).</summary>
        StartDiscTaskType CurrentPhase { get; }
        /// <summary>The disc in the task's drive when it started (refreshed once the media is accepted).</summary>
        DiscPx DiscAtStart { get; }
        event TaskEventHandler OnStart;
        event TaskProgressEventHandler OnProgress;
        event TaskErrorEventHandler OnError;
        event TaskEventHandler OnComplete;
        event TaskEventHandler OnCancelled;
        event TaskEventHandler OnEnd;
        event InsertMediaEventHandler OnInsertMedia;
        event CheckMediaEventHandler OnCheckMedia;
    }

    public interface RecordDiscTaskPx : DiscTaskPx
    {
        /// <summary>Accepted and kept; file writing has no fast mode.</summary>
        bool EnableBDFastWrite { get; set; }
    }

    public interface DirectDiscCopyTaskPx : RecordDiscTaskPx
    {
        DrivePx SourceDrive { get; }
        /// <summary>True when the source drive holds a disc to compare the copy with.</summary>
        bool CanVerify { get; }
    }

    public interface RecordImageTaskPx : RecordDiscTaskPx
    {
        string ImageFilePath { get; }
        /// <summary>Content of the image, read from the image file.</summary>
        MediaLogicalType ImageLogicalType { get; }
        /// <summary>True when the image file exists to compare the disc with.</summary>
        bool CanVerify { get; }
    }

    public interface CreateImageTaskPx : DiscTaskPx
    {
        /// <summary>A .iso image holds one data track; any other name gets the engine's own image format.</summary>
        string ImageFilePath { get; }
        /// <summary>Size of the image file in KB (known once the source disc has been read).</summary>
        long NeededKB { get; }
    }

    /// <summary>Erase, format or finalize, as chosen at creation.</summary>
    public interface DiscToolTaskPx : DiscTaskPx
    {
    }

    public interface ExtractTrackTaskPx : DiscTaskPx
    {
        int TrackCount { get; }
        /// <summary>Adds a disc track (1-based number) to be written as a WAV file at filePath.</summary>
        void AddTrack(int trackNumber, string filePath, EncoderType encoder, EncoderQuality quality, bool adjustBitrate);
        /// <summary>The task's track at index (0-based, in the order added).</summary>
        void GetTrack(int index, out string filePath, out int trackNumber, out EncoderType encoder, out EncoderQuality quality, out int kbCount, out bool adjustBitrate);
        /// <summary>Asked before an existing file is overwritten; numberOfCollisions counts this and the later existing files.</summary>
        event FileReplaceEventHandler OnFileReplace;
        /// <summary>Raised when the track at index (0-based task index) starts.</summary>
        event ExtractTrackStartEventHandler OnExtractTrackStart;
    }

    public class TaskProgressPx
    {
        internal TaskProgressPx(ProgressPhaseType phase, int percent, int timeLeft, double currentSpeed, double targetSpeed, long completedKB, long totalKB)
        {
            Phase = phase;
            Percent = percent;
            TimeLeft = timeLeft;
            CurrentSpeed = currentSpeed;
            TargetSpeed = targetSpeed;
            CompletedKB = completedKB;
            TotalKB = totalKB;
        }

        public ProgressPhaseType Phase { get; }
        /// <summary>0-100 of the current pass.</summary>
        public int Percent { get; }
        /// <summary>Seconds left in the current pass, from the rate so far.</summary>
        public int TimeLeft { get; }
        /// <summary>Rate so far as a multiple of the media's 1x speed.</summary>
        public double CurrentSpeed { get; }
        /// <summary>Highest rate of the pass so far, as a multiple of 1x.</summary>
        public double TargetSpeed { get; }
        public long CompletedKB { get; }
        public long TotalKB { get; }
    }

    public class TaskErrorPx
    {
        internal TaskErrorPx(ProjectResultType error, int asc, int ascq)
        {
            Error = error;
            ASC = asc;
            ASCQ = ascq;
        }

        public ProjectResultType Error { get; }
        /// <summary>SCSI sense code and qualifier (0x30/0x05: incompatible medium), 0 when none.</summary>
        public int ASC { get; }
        public int ASCQ { get; }
    }
}
