// Stand-in for the disc engine's interop library RCEngineLib (a COM-style device library that is
// not part of this program). This file holds its enums. The plugins were written against several
// namings of the library, so each enum carries every name they use; names of one meaning share one
// value, and where callers test bits the values are distinct bits.
using System;

namespace RCEngineLib
{
    /// <summary>The passes a disc task runs; Start takes one or more of them.</summary>
    [Flags]
    public enum StartDiscTaskType
    {
        sdt_Normal = 1, DT_START_BURN = 1,
        sdt_Verify = 2, DT_START_VERIFY = 2, kDiscWriteVerify = 2, DTYPE_VERIFY = 2,
        sdt_Create = 4, startDiscTaskCreateImage = 4,
    }

    /// <summary>Result of Start and the code of a task error. Success is 0.</summary>
    public enum ProjectResultType : uint
    {
        prjNone = 0, PROJRES_OK = 0, projectResult_OK = 0, PR_WRITE_SUCCESS = 0,
        // No specific code: callers show their generic message without the code's name.
        kePR_Normal = 0xE0000001, PR_UNKNOWN = kePR_Normal, PRET_UNKNOWN = kePR_Normal,
        kePR_NoDriveDetected, PR_NO_DEVICE = kePR_NoDriveDetected, PRET_NODRIVE = kePR_NoDriveDetected,
        PR_NO_RECORDER,
        kePR_DriveBusy, PR_DRIVE_BUSY = kePR_DriveBusy,
        kePR_TargetDiscRemoved,
        kePR_SourceDiscCantCopy,
        kePR_SCMSSourceDisc,
        kePR_SourceDiscDVDReaderCantCopy,
        kePR_Image_NotSupported_DVD,
        kePR_Image_NotSupported_DVD9,
        kePR_Image_NotValid_BD,
        kePR_Image_NotValid_DVD_or_DVD9,
        kePR_Image_NotValid_ISO,
        kePR_Image_NotValid_FAT32,
        kePR_SourceDiscSize,
        kePR_DriveNotFastEnough,
        kePR_ProjectImageSizeMismatch,
        kePR_DestinationDiscSize,
        kePR_SourceImageNotValid,
        kePR_IncompatibleMediaTypes,
        kePR_NoTargetImageSelected,
        kePR_WriteConstant_poor_media,
        kePR_NOPOWER,
        kePR_BLANK_MUST_BE_DVD_VIDEO,
        kePR_AbortSourceMediaChanged,
        projectResult_NoSource,
        PR_DATA_VIOLATION,
        PR_ERASE_DVD_FAIL,
        PRET_GRACE_NO_QUERY_RESULT,
        PRET_NO_TRACKS,
        PRET_INVALID_FOLDER,
        PRET_DEST_CANNOT_BE_CREATED,
        PRET_BADCUEFORMAT,
        PRET_UNRECOGNIZED_FILES,
        PRET_EXTRACT_CANCELED,
        PRET_BADDISK,
        PRET_MEDIA_WRITEPROTECT,
        PRET_DEST_IS_SOURCE,
        PRET_WRITEBASE_Reaf_Error,
        PRET_DISC_BLANK,
        // Not enough room on the hard disk for the image or the extracted files.
        kePR_NotEnoughSpaceForGI_OnTemporaryDrive = 0xE0002023, PRET_PROJ_LACKSPACE = 0xE0002023,
    }

    public enum ProgressPhaseType
    {
        ppt_Burning = 1, PROGRESS_PHASE_RECORD = 1, progressPhaseDataWritePass = 1,
        ppt_Verifying = 2, PROGRESS_PHASE_VERIFY = 2, progressPhaseDataVerify = 2,
        ppt_Creating = 3, PROGRESS_PHASE_ReadingImage = 3, progressPhaseDVDLayerBreakAdj = 3,
    }

    /// <summary>What a disc holds. Distinct bits (callers test DataAppendable and Blank with &amp;).</summary>
    public enum MediaLogicalType
    {
        NoData = 0,
        Blank = 0x1, mltBlank = Blank,
        Data = 0x2, mltDataCD = Data, mltDVDData = Data, MLT_CD = Data, MLT_BD = Data,
        DataAppendable = 0x4,
        Audio = 0x8, MLT_Audio = Audio, MEDIA_CDAudio = Audio,
        CDExtra = 0x10, MEDIA_CDAudio_MuSo = CDExtra,
        MixedMode = 0x20,
        PhotoCD = 0x40,
        PhotoCDPortfolio = 0x80,
        CDI = 0x100,
        PlayStation = 0x200,
        VideoCD = 0x400,
        DVDAudio = 0x800, mltDVDAudio = DVDAudio, MLT_DVD1 = DVDAudio,
        DVDVideo = 0x1000, mltDVDVideo = DVDVideo, MLT_DVD4 = DVDVideo,
        OtherMixedMode = 0x2000,
        OldEnhancedCD = 0x4000, MEDIA_CDAudio_Pregap = OldEnhancedCD,
        DVDVR = 0x8000,
        DVDStream = 0x10000,
        Other = 0x20000,
        Packet = 0x40000,
        Backup = 0x80000,
        DLAwritable = 0x100000,
    }

    /// <summary>Physical media; a drive's SupportedMedia is a mask of them. "PlusM" = DVD-R/-RW/-R DL.</summary>
    [Flags]
    public enum MediaPhysicalType
    {
        None = 0,
        Cdrom = 0x1,
        Cdr = 0x2,
        CdRewritable = 0x4,
        DvdRom = 0x8,
        DvdRomPart = 0x10,
        DvdRomOptimized = 0x20,
        DvdPlusMRecordable = 0x40, mptDVDMinusR = DvdPlusMRecordable,
        DvdPlusMRewritable = 0x80,
        DvdPlusMRewritableDualLayer = 0x100,
        DvdPlusR = 0x200, mptDVDPlusR = DvdPlusR,
        DvdPlusRWritable = 0x400, mptDVDPlusRW = DvdPlusRWritable,
        DvdPlusRDualLayer = 0x800, mptDVDPlusR_DL = DvdPlusRDualLayer,
        DvdRam = 0x1000,
        BlueRayRecordable = 0x2000,
        BlueRayRewritable = 0x4000,
        BlueRayRom = 0x8000,
    }

    /// <summary>The older naming's coarse physical classes: single- and dual-layer DVD.</summary>
    public enum PhysicalMediaType
    {
        MT_DVD5 = 1,
        MT_DVD9 = 2,
    }

    /// <summary>Another naming's physical class: any DVD.</summary>
    public enum PhysicalType
    {
        pt_DVD = 1,
    }

    /// <summary>
    /// The media an insert-media request accepts: the bits of the MediaPhysicalType members that may
    /// be inserted, plus NM_Blank when the disc must be blank.
    /// </summary>
    [Flags]
    public enum NeedMediaType
    {
        nmtDVDMinusRDL = 0x100,
        nmtDVDPlusR = 0x200,
        nmtDVDPlusRW = 0x400,
        nmtDVDPlusRDL = 0x800,
        NM_DVD = 0x40 | 0x80 | 0x200 | 0x400 | 0x1000,
        NM_DVD9 = 0x100 | 0x800,
        NM_Blank = 0x10000,
    }

    /// <summary>How much get_Disc reads: PreGap/DINFO_FULL also read the track pregaps.</summary>
    public enum DiscInfoType
    {
        Basic = 0, dit_Reserved = 0, DINFO_BASIC = 0,
        dit_MediaType = 1,
        PreGap = 2, DINFO_FULL = 2,
    }

    public enum TrackType
    {
        Audio = 1, TRACK_Audio = 1,
        Mode1 = 2,
        Mode2 = 3,
    }

    public enum RecordType
    {
        TrackAtOnce = 1,
        DiscAtOnce = 2,
    }

    public enum ToolTaskType
    {
        kQuickErase,
        kFullErase,
        kFinalize,
        kFormat,
    }

    public enum ReplaceResultType
    {
        RETYPE_Ok,
        RETYPE_Skip,
        RETYPE_OkToAll,
        RETYPE_CANCEL,
    }

    /// <summary>The stand-in writes uncompressed WAV files only.</summary>
    public enum EncoderType
    {
        ENCODER_WAV,
    }

    public enum EncoderQuality
    {
        QUALITY_CD,
    }
}
