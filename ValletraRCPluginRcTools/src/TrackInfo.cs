/*
 * Holds one entry of a disc listing: a track, file, zone, disc header or session header, with its
 * start sector, pregap and length in sectors. Each setter stores its field and raises
 * PropertyChanged so a bound view refreshes. StartDisplay and LengthDisplay are read-only text
 * built from these fields on each read. They turn sectors into minutes and seconds at 75 sectors
 * per second, or into a KB or MB size taken from application resource formats. Both are empty for
 * disc and session headers.
 */
using System;
using System.ComponentModel;
using System.Windows;

/// To track information about all tracks/zones/files on the currently select disc

namespace Valletra.RCPlugin.RcTools
{
    /// <summary>
    /// Used to hold information about a track/file listed on a disc so that
    /// the disc can be viewed in greater detail.
    /// </summary>
    public class TrackInfo : INotifyPropertyChanged
    {
        #region Protected Members

        protected String _ImagePath;
        protected String _Description;
        protected TrackInfoType _InfoType;
        protected int _StartAddress;
        protected int _PreGap;
        protected bool _IncludePreGap;
        protected int _Length;

        #endregion

        #region Constructors/Destructors

        public TrackInfo()
        {
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Returns Description, so it is null until Description is set.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

        public String Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        public TrackInfoType InfoType
        {
            get { return _InfoType; }
            set
            {
                _InfoType = value;
                OnPropertyChanged("InfoType");
            }
        }

        public String ImagePath
        {
            get { return _ImagePath; }
            set
            {
                _ImagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        public string StartDisplay
        {
            get
            {
                string start = "";
                // Headers have no position on the disc, so they show an empty string.
                if (InfoType != TrackInfoType.DiscHeader && InfoType != TrackInfoType.SessionHeader)
                {
                    // Example: StartAddress 4500 gives "1:00 " followed by "(004500)", the sector
                    // zero-padded to six digits.
                    string time = ConvertSectorsToTimeString(_StartAddress);
                    string sector = string.Format("({0:D6})", _StartAddress);

                    string pregap = "";
                    // Only audio tracks show a pregap, and only when IncludePreGap is set. The
                    // sign of PreGap is dropped.
                    if (_IncludePreGap && InfoType == TrackInfoType.AudioTrack)
                    {
                        // This gives whole seconds at 75 sectors a second. The remainder, 0 to 74,
                        // becomes tenths of a second, rounded half up and carried into the seconds.
                        // PreGap 112 gives 1 second, remainder 37 (0.49 s), digit 5; 74 gives (1.0).
                        int pregapSeconds = Math.Abs(_PreGap) / 75;
                        int pregapSector = Math.Abs(_PreGap) - (pregapSeconds * 75);
                        int pregapTenths = pregapSector * 10 / 75;
                        // The leftover is in 75ths of a tenth: remainder 37 gives 370 / 75 = 4
                        // tenths with 70 left, and 70 * 2 >= 75 rounds it up.
                        pregapSector = pregapSector * 10 - (75 * pregapTenths);   // Reusing this var for speed.
                        if (pregapSector * 2 >= 75)
                        {
                            pregapTenths++;
                            // Without this carry, a remainder that rounds up to ten tenths would
                            // print as ".10".
                            if (pregapTenths == 10)
                            {
                                pregapTenths = 0;
                                pregapSeconds++;
                            }
                        }
                        // The pregap comes before the time as a "(seconds.tenths) - " prefix.
                        pregap = string.Format("({0:D}.{1:D}) - ", pregapSeconds, pregapTenths);
                    }
                    start = pregap + time + sector;
                }
                return start;
            }
        }

        public int StartAddress
        {
            get { return _StartAddress; }
            set
            {
                _StartAddress = value;
                OnPropertyChanged("StartAddress");
            }
        }

        public int PreGap
        {
            get { return _PreGap; }
            set
            {
                _PreGap = value;
                OnPropertyChanged("PreGap");
            }
        }

        public bool IncludePreGap
        {
            get { return _IncludePreGap; }
            set
            {
                _IncludePreGap = value;
                OnPropertyChanged("IncludePreGap");
            }
        }

        public string LengthDisplay
        {
            get
            {
                string length = "";
                if (InfoType != TrackInfoType.DiscHeader && InfoType != TrackInfoType.SessionHeader)
                {
                    string len = "";
                    string sectors = string.Format("({0:D6})", _Length);
                    if (InfoType == TrackInfoType.AudioTrack)
                    {
                        len = ConvertSectorsToTimeString(_Length);
                    }
                    else
                    {
                        // Each sector counts as 2 KB. Example: 1000 sectors gives 2000 KB, which
                        // is 1 MB with 976 KB left, and 976 * 10 / 1024 = 9, so "1.9". The tenth
                        // is truncated, not rounded.
                        len = GetSizeString(_Length*2);     // Calculation assumes Mode 1
                    }
                    length = len + sectors;
                }
                return length;
            }
        }

        public int Length   // Really Length in Sectors
        {
            get { return _Length; }
            set
            {
                _Length = value;
                OnPropertyChanged("Length");
            }
        }

        #endregion

        #region Private/Protected Members

        string ConvertSectorsToTimeString(int sectors)
        {
            // Leftover sectors under one second are dropped, so 4574 sectors still show "1:00 ".
            // The trailing space keeps the time apart from the sector count that follows it.
            int secs = sectors / 75;
            int mins = secs / 60;
            int right = secs - (mins * 60);
            return string.Format("{0:D}:{1:D2} ", mins, right);
        }
        string GetSizeString(int sizeInKB)
        {
            string sizeString = "";

            // Sizes below 1024 KB are shown as whole kilobytes. Larger ones are shown as megabytes
            // with one decimal.
            if (sizeInKB < 1024)
            {
                // The format comes from the resources merged by MyPlugin.LoadResources, and its
                // {0} receives the number. If the key is not found, the format is null and
                // String.Format throws.
                string str = (string)Application.Current.TryFindResource("RcsKB");
                sizeString = String.Format(str, string.Format("{0:D}", sizeInKB));
            }
            else
            {
                int MB = sizeInKB / 1024;
                int dec = (sizeInKB - (MB * 1024)) * 10 / 1024;

                string str = (string)Application.Current.TryFindResource("RcsMB");
                sizeString = String.Format(str, string.Format("{0:D}.{1:D}", MB, dec));
            }
            return sizeString;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            // The event is raised only when something has subscribed to it.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        /// <summary>
        /// Resets every field through its setter, so subscribers get one notification per property.
        /// The type returns to DiscHeader, which makes both display strings empty.
        /// </summary>
        public void Clear()
        {
            ImagePath = "";
            Description = "";
            InfoType = TrackInfoType.DiscHeader;
            StartAddress = 0;
            PreGap = 0;
            IncludePreGap = false;
            Length = 0;
        }


    }
}
