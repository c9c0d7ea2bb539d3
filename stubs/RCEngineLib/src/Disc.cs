// Stand-in for the disc engine's interop library RCEngineLib (a COM-style device library that is
// not part of this program): drives, discs and tracks, read from files. A drive is a sub-folder of
// the drives folder, described by an optional drive.xml (Description, Firmware, Media). A disc is
// the drive folder's disc.xml plus the track files it names; no disc.xml means an empty drive.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace RCEngineLib
{
    public class DrivePx
    {
        private const string LockFile = "inuse.lock";
        private FileStream _lock;

        internal DrivePx(int index, string folder)
        {
            this.index = index;
            Path = folder;
            XElement x = Media.Load(System.IO.Path.Combine(folder, "drive.xml")) ?? new XElement("Drive");
            FullDescription = (string)x.Attribute("Description") ?? System.IO.Path.GetFileName(folder);
            Firmware = (string)x.Attribute("Firmware") ?? "";
            SupportedMedia = Media.Attr(x, "Media", Media.All);
        }

        public int index { get; }
        /// <summary>The drive's folder.</summary>
        public string Path { get; }
        public string FullDescription { get; }
        public string Firmware { get; }
        public MediaPhysicalType SupportedMedia { get; }
        public bool Recorder { get { return (SupportedMedia & Media.Writable) != 0; } }
        public bool DVDRecorder { get { return (SupportedMedia & Media.Writable & Media.Dvd) != 0; } }
        public bool DVD9Recorder { get { return (SupportedMedia & MediaPhysicalType.DvdPlusRDualLayer) != 0; } }
        public bool DVDMinus9Recorder { get { return (SupportedMedia & MediaPhysicalType.DvdPlusMRewritableDualLayer) != 0; } }

        /// <summary>The drive's name as the user sees it (the same in every language).</summary>
        public string GetDescription(string language)
        {
            return FullDescription;
        }

        /// <summary>Reads the disc now in the drive; Valid is false when the drive is empty.</summary>
        public DiscPx get_Disc(DiscInfoType infoType = DiscInfoType.Basic)
        {
            return DiscPx.FromXml(Media.Load(System.IO.Path.Combine(Path, "disc.xml")), Path, infoType == DiscInfoType.PreGap);
        }

        /// <summary>False while a task of this or another process holds the drive; inUseApp names that process.</summary>
        public bool IsAvailable(out string inUseApp)
        {
            inUseApp = null;
            try
            {
                using (StreamReader reader = new StreamReader(new FileStream(System.IO.Path.Combine(Path, LockFile),
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    inUseApp = reader.ReadToEnd();
                    return false;
                }
            }
            catch (IOException)
            {
                return _lock == null;
            }
        }

        /// <summary>
        /// Eject(false) opens the tray: the disc's files move to the sub-folder "Ejected". Eject(true)
        /// closes it: an ejected disc moves back into an empty drive. A drive in use is not opened.
        /// </summary>
        public void Eject(bool close)
        {
            string app;
            string tray = System.IO.Path.Combine(Path, "Ejected");
            string from = close ? tray : Path;
            string to = close ? Path : tray;
            if (!IsAvailable(out app) || !Directory.Exists(from) || (close && File.Exists(System.IO.Path.Combine(Path, "disc.xml"))))
            {
                return;
            }
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                string name = System.IO.Path.GetFileName(file);
                if (name != "drive.xml" && name != LockFile)
                {
                    string target = System.IO.Path.Combine(to, name);
                    File.Delete(target);
                    File.Move(file, target);
                }
            }
        }

        /// <summary>Holds the drive for a task: a lock file naming this process, deleted when released.</summary>
        internal bool TryLock()
        {
            if (_lock != null)
            {
                return false;
            }
            try
            {
                _lock = new FileStream(System.IO.Path.Combine(Path, LockFile), FileMode.Create, FileAccess.Write,
                    FileShare.Read | FileShare.Delete, 256, FileOptions.DeleteOnClose);
                byte[] name = Encoding.UTF8.GetBytes(Process.GetCurrentProcess().ProcessName);
                _lock.Write(name, 0, name.Length);
                _lock.Flush();
                return true;
            }
            catch (Exception)
            {
                _lock = null;
                return false;
            }
        }

        internal void Unlock()
        {
            if (_lock != null)
            {
                _lock.Dispose();
                _lock = null;
            }
        }
    }

    public class DiscPx
    {
        internal readonly List<TrackPx> Tracks = new List<TrackPx>();
        internal MediaPhysicalType Physical;
        internal MediaLogicalType? Logical;     // as disc.xml gives it; otherwise computed from the tracks
        internal int Capacity;
        internal bool Closed;

        public bool Valid { get; internal set; }
        public DiscPhysicalType PhysicalType { get { return new DiscPhysicalType(Physical, DVD9); } }
        public MediaLogicalType LogicalType { get { return Valid ? Logical ?? Content() : MediaLogicalType.NoData; } }
        public bool DVD { get { return (Physical & Media.Dvd) != 0; } }
        public bool DVD9 { get { return DVD && Capacity > Media.Dvd5Sectors; } }
        public bool BDRE { get { return Physical == MediaPhysicalType.BlueRayRewritable; } }
        public bool Erasable { get { return (Physical & Media.Rewritable) != 0; } }
        public RecordType AtOnceType { get; internal set; }
        public int TrackCount { get { return Tracks.Count; } }
        /// <summary>Sectors in use: up to the end of the last track.</summary>
        public int Used { get { return Tracks.Count == 0 ? 0 : Tracks[Tracks.Count - 1].Start + Tracks[Tracks.Count - 1].Length; } }
        /// <summary>Sectors left to write; 0 on a closed disc.</summary>
        public int Free { get { return Closed ? 0 : Math.Max(0, Capacity - Used); } }
        public long UsedKB { get { return Tracks.Sum(t => t.Bytes) / 1024; } }
        public long FreeKB { get { return Free * 2L; } }
        public int UsedSeconds { get { return Used / 75; } }
        public string title { get; internal set; }
        public string artist { get; internal set; }
        public string VolumeLabel { get; internal set; }

        /// <summary>The track with a 1-based number, or null.</summary>
        public TrackPx get_Track(int number)
        {
            return number >= 1 && number <= Tracks.Count ? Tracks[number - 1] : null;
        }

        private MediaLogicalType Content()
        {
            bool audio = Tracks.Any(t => t.TrackType == TrackType.Audio);
            bool data = Tracks.Any(t => t.TrackType != TrackType.Audio);
            if (!audio && !data)
            {
                return MediaLogicalType.Blank;
            }
            if (audio)
            {
                return !data ? MediaLogicalType.Audio : Tracks[0].TrackType == TrackType.Audio ? MediaLogicalType.CDExtra : MediaLogicalType.MixedMode;
            }
            return Free > 0 ? MediaLogicalType.DataAppendable : MediaLogicalType.Data;
        }

        /// <summary>A disc from its description (null: no disc); folder holds its track files.</summary>
        internal static DiscPx FromXml(XElement x, string folder, bool preGaps)
        {
            DiscPx disc = new DiscPx();
            if (x == null)
            {
                return disc;
            }
            try
            {
                disc.Physical = Media.Attr(x, "Physical", MediaPhysicalType.Cdr);
                int next = 0;
                foreach (XElement t in x.Elements("Track"))
                {
                    TrackPx track = new TrackPx();
                    track.TrackType = Media.Attr(t, "Type", TrackType.Mode1);
                    track.Session = (int?)t.Attribute("Session") ?? 1;
                    track.Pregap = preGaps ? (int?)t.Attribute("Pregap") ?? 0 : 0;
                    track.title = (string)t.Attribute("Title");
                    string file = (string)t.Attribute("File");
                    track.DataFile = file == null || folder == null ? null : Path.Combine(folder, file);
                    track.Start = (int?)t.Attribute("Start") ?? next;
                    track.Length = (int?)t.Attribute("Length") ?? (int)((Media.FileLength(track.DataFile) + track.SectorSize - 1) / track.SectorSize);
                    next = track.Start + track.Length;
                    disc.Tracks.Add(track);
                }
                bool rom = (disc.Physical & Media.Writable) == 0;
                disc.Capacity = (int?)x.Attribute("Capacity") ?? (rom && disc.Tracks.Count > 0 ? disc.Used : Media.Capacity(disc.Physical));
                disc.Closed = (bool?)x.Attribute("Closed") ?? rom;
                disc.AtOnceType = Media.Attr(x, "AtOnce", disc.Tracks.Count == 0 ? 0 : disc.Closed ? RecordType.DiscAtOnce : RecordType.TrackAtOnce);
                string logical = (string)x.Attribute("Logical");
                disc.Logical = logical == null ? (MediaLogicalType?)null : (MediaLogicalType)Enum.Parse(typeof(MediaLogicalType), logical, true);
                disc.title = (string)x.Attribute("Title");
                disc.artist = (string)x.Attribute("Artist");
                disc.VolumeLabel = (string)x.Attribute("VolumeLabel");
                disc.Valid = true;
                return disc;
            }
            catch (Exception)
            {
                // A description with a bad value reads as no disc.
                return new DiscPx();
            }
        }

        /// <summary>The description as disc.xml holds it; files = false leaves out the track file names (images).</summary>
        internal XElement ToXml(bool files)
        {
            return new XElement("Disc",
                new XAttribute("Physical", Physical),
                new XAttribute("Capacity", Capacity),
                new XAttribute("Closed", Closed),
                Tracks.Count == 0 ? null : new XAttribute("AtOnce", AtOnceType),
                Logical == null ? null : new XAttribute("Logical", Logical.Value),
                title == null ? null : new XAttribute("Title", title),
                artist == null ? null : new XAttribute("Artist", artist),
                VolumeLabel == null ? null : new XAttribute("VolumeLabel", VolumeLabel),
                Tracks.Select(t => new XElement("Track",
                    new XAttribute("Session", t.Session),
                    new XAttribute("Type", t.TrackType),
                    new XAttribute("Start", t.Start),
                    new XAttribute("Length", t.Length),
                    new XAttribute("Pregap", t.Pregap),
                    t.title == null ? null : new XAttribute("Title", t.title),
                    !files || t.DataFile == null ? null : new XAttribute("File", Path.GetFileName(t.DataFile)))));
        }

        internal void Save(string folder)
        {
            ToXml(true).Save(Path.Combine(folder, "disc.xml"));
        }

        /// <summary>
        /// Image files: "RCGI", the length and UTF-8 text of the disc description, then each track's
        /// sectors in order. Any other file is read as an ISO image: one data track of 2048-byte sectors.
        /// </summary>
        internal static void WriteImageHeader(Stream image, DiscPx disc)
        {
            byte[] xml = Encoding.UTF8.GetBytes(disc.ToXml(false).ToString());
            BinaryWriter writer = new BinaryWriter(image);
            writer.Write(Encoding.ASCII.GetBytes("RCGI"));
            writer.Write(xml.Length);
            writer.Write(xml);
            writer.Flush();
        }

        internal static DiscPx ReadImage(string path)
        {
            DiscPx disc;
            long offset = 0;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                long length = reader.BaseStream.Length;
                if (length >= 8 && Encoding.ASCII.GetString(reader.ReadBytes(4)) == "RCGI")
                {
                    int size = reader.ReadInt32();
                    disc = FromXml(XElement.Parse(Encoding.UTF8.GetString(reader.ReadBytes(size))), null, true);
                    offset = 8 + size;
                }
                else
                {
                    int sectors = (int)((length + 2047) / 2048);
                    disc = new DiscPx { Valid = true, Closed = true, AtOnceType = RecordType.DiscAtOnce, Capacity = sectors };
                    disc.Physical = sectors <= Media.Capacity(MediaPhysicalType.Cdrom) ? MediaPhysicalType.Cdrom
                        : sectors <= Media.Capacity(MediaPhysicalType.DvdRom) ? MediaPhysicalType.DvdRom : MediaPhysicalType.BlueRayRom;
                    disc.Tracks.Add(new TrackPx { Session = 1, TrackType = TrackType.Mode1, Length = sectors });
                }
            }
            foreach (TrackPx track in disc.Tracks)
            {
                track.Offset = offset;
                offset += track.Bytes;
            }
            return disc;
        }
    }

    public class TrackPx
    {
        internal string DataFile;   // the track's sectors, or null (reads as zeros)
        internal long Offset;       // where the track starts in an image file

        public int Session { get; internal set; }
        public TrackType TrackType { get; internal set; }
        /// <summary>Start, length and pregap in sectors (75 per second).</summary>
        public int Start { get; internal set; }
        public int Length { get; internal set; }
        public int Pregap { get; internal set; }
        public string title { get; internal set; }

        internal int SectorSize { get { return TrackType == TrackType.Audio ? 2352 : 2048; } }
        internal long Bytes { get { return (long)Length * SectorSize; } }

        internal TrackPx CopyTo(string dataFile)
        {
            TrackPx copy = (TrackPx)MemberwiseClone();
            copy.DataFile = dataFile;
            return copy;
        }
    }

    /// <summary>
    /// A disc's physical type. The plugins compare it with three namings: MediaPhysicalType (the
    /// exact type), PhysicalMediaType (single- or dual-layer DVD) and PhysicalType (any DVD).
    /// </summary>
    public struct DiscPhysicalType
    {
        private readonly MediaPhysicalType _type;
        private readonly bool _dualLayer;

        internal DiscPhysicalType(MediaPhysicalType type, bool dualLayer)
        {
            _type = type;
            _dualLayer = dualLayer;
        }

        private bool Dvd { get { return (_type & Media.Dvd) != 0; } }

        public static implicit operator MediaPhysicalType(DiscPhysicalType t) { return t._type; }
        public static bool operator ==(DiscPhysicalType t, MediaPhysicalType m) { return t._type == m; }
        public static bool operator !=(DiscPhysicalType t, MediaPhysicalType m) { return t._type != m; }
        public static bool operator ==(DiscPhysicalType t, PhysicalMediaType m) { return t.Dvd && t._dualLayer == (m == PhysicalMediaType.MT_DVD9); }
        public static bool operator !=(DiscPhysicalType t, PhysicalMediaType m) { return !(t == m); }
        public static bool operator ==(DiscPhysicalType t, PhysicalType m) { return t.Dvd && m == RCEngineLib.PhysicalType.pt_DVD; }
        public static bool operator !=(DiscPhysicalType t, PhysicalType m) { return !(t == m); }
        public override string ToString() { return _type.ToString(); }
    }

    /// <summary>Media classes, sizes and speeds, and the file helpers the stand-in shares.</summary>
    internal static class Media
    {
        internal const MediaPhysicalType Cd = MediaPhysicalType.Cdrom | MediaPhysicalType.Cdr | MediaPhysicalType.CdRewritable;
        internal const MediaPhysicalType Dvd = MediaPhysicalType.DvdRom | MediaPhysicalType.DvdRomPart | MediaPhysicalType.DvdRomOptimized
            | MediaPhysicalType.DvdPlusMRecordable | MediaPhysicalType.DvdPlusMRewritable | MediaPhysicalType.DvdPlusMRewritableDualLayer
            | MediaPhysicalType.DvdPlusR | MediaPhysicalType.DvdPlusRWritable | MediaPhysicalType.DvdPlusRDualLayer | MediaPhysicalType.DvdRam;
        internal const MediaPhysicalType Bd = MediaPhysicalType.BlueRayRecordable | MediaPhysicalType.BlueRayRewritable | MediaPhysicalType.BlueRayRom;
        internal const MediaPhysicalType All = Cd | Dvd | Bd;
        internal const MediaPhysicalType Rewritable = MediaPhysicalType.CdRewritable | MediaPhysicalType.DvdPlusMRewritable
            | MediaPhysicalType.DvdPlusRWritable | MediaPhysicalType.DvdRam | MediaPhysicalType.BlueRayRewritable;
        internal const MediaPhysicalType Writable = Rewritable | MediaPhysicalType.Cdr | MediaPhysicalType.DvdPlusMRecordable
            | MediaPhysicalType.DvdPlusMRewritableDualLayer | MediaPhysicalType.DvdPlusR | MediaPhysicalType.DvdPlusRDualLayer | MediaPhysicalType.BlueRayRecordable;
        internal const int Dvd5Sectors = 2295104;

        /// <summary>Sectors of a blank disc of a type.</summary>
        internal static int Capacity(MediaPhysicalType type)
        {
            if ((type & Cd) != 0)
            {
                return 360000;      // 80 minutes
            }
            if ((type & Bd) != 0)
            {
                return 12219392;    // 25 GB
            }
            return (type & (MediaPhysicalType.DvdPlusRDualLayer | MediaPhysicalType.DvdPlusMRewritableDualLayer)) != 0 ? 4173824 : Dvd5Sectors;
        }

        /// <summary>KB per second at 1x.</summary>
        internal static double OneX(MediaPhysicalType type, bool audio)
        {
            return (type & Dvd) != 0 ? 1385 : (type & Bd) != 0 ? 4496 : audio ? 176.4 : 150;
        }

        internal static XElement Load(string file)
        {
            try
            {
                return File.Exists(file) ? XElement.Load(file) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static T Attr<T>(XElement x, string name, T fallback) where T : struct
        {
            string text = (string)x.Attribute(name);
            return text == null ? fallback : (T)Enum.Parse(typeof(T), text, true);
        }

        internal static long FileLength(string file)
        {
            return file != null && File.Exists(file) ? new FileInfo(file).Length : 0;
        }

        internal static Stream OpenRead(string file)
        {
            return file != null && File.Exists(file) ? File.OpenRead(file) : null;
        }

        /// <summary>Free KB on the volume of a path; unknown volumes are not limited.</summary>
        internal static long FreeKB(string path)
        {
            try
            {
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace / 1024;
            }
            catch (Exception)
            {
                return long.MaxValue;
            }
        }
    }
}
