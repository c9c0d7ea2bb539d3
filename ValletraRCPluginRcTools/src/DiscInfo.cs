using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Collections.ObjectModel;


namespace Valletra.RCPlugin.RcTools
{
    /// <summary>
    /// Used to hold information about a disc that has been selected in Recordnow
    /// so that it can be viewed in greater detail.
    /// 
    /// Holds a list of Tracks for all of the files/tracks/zones on the disc.
    /// </summary>
    public class DiscInfo : INotifyPropertyChanged
    {   
        #region Protected Members

        /// <summary>
        /// All disc values are preformatted text, shown exactly as given.
        /// </summary>
        String _DiscType;       // Disc Type/Format file system

        String _NumberOfTracksOrZones;          // how many tracks (audio or data) or zones (on dvds)
        String _FreeSpace;                      // How much remaining spare
        String _UsedSpace;                      // Used space on the disc

        // Information about each of the individual tracks/zones.
        private ObservableCollection<TrackInfo> _Tracks;

        // dynamically determined in runtime
        bool _IsDVD;

        #endregion

        #region Public Members

        #region /*** Constructors/Destructors ***/

        /// <summary>
        /// Starts with an empty collection so the track methods work before any disc is read.
        /// </summary>
        public DiscInfo()
        {
            Tracks = new ObservableCollection<TrackInfo>();
        }

        #endregion

        #region /*** Disc Properties ***/

        public String DiscType
        {
            get { return _DiscType; }
            set
            {
                _DiscType = value;
                OnPropertyChanged("DiscType");
            }
        }

        public String NumberOfTracksOrZones
        {
            get { return _NumberOfTracksOrZones; }
            set
            {
                _NumberOfTracksOrZones = value;
                OnPropertyChanged("NumberOfTracksOrZones");
            }
        }

        public String FreeSpace
        {
            get { return _FreeSpace; }
            set
            {
                _FreeSpace = value;
                OnPropertyChanged("FreeSpace");
            }
        }

        public String UsedSpace
        {
            get { return _UsedSpace; }
            set
            {
                _UsedSpace = value;
                OnPropertyChanged("UsedSpace");
            }
        }

        public bool IsDVD
        {
            get { return _IsDVD; }
            set
            {
                _IsDVD = value;
                OnPropertyChanged("IsDVD");
            }
        }

        public ObservableCollection<TrackInfo> Tracks
        {
            get { return _Tracks; }
            // Replacing the collection notifies Tracks. A null here makes the track methods below
            // throw.
            set
            {
                _Tracks = value;
                OnPropertyChanged("Tracks");
            }
        }

        #endregion

        #region /*** Accessor Methods ***/

        public void AddTrack(TrackInfo track)
        {
            Tracks.Add(track);
        }

        /// <summary>
        /// A track not in the list is ignored, and only its first matching entry is removed.
        /// </summary>
        public void RemoveTrack(TrackInfo track)
        {
            Tracks.Remove(track);
        }

        /// <summary>
        /// Out-of-range indexes give null rather than an exception, so callers must check the
        /// result.
        /// </summary>
        public TrackInfo GetTrack(int index)
        {
            if (index >= Tracks.Count || index < 0)
                return null;
            return Tracks[index];
        }

        public void ClearTracks()
        {
            Tracks.Clear();
        }

        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names must match exactly for bindings to refresh.
        /// </summary>
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }


        #endregion

        /// <summary>
        /// Keeps the same Tracks instance, so bound lists stay attached and see a reset rather than
        /// a new collection.
        /// </summary>
        public void Clear()
        {
            DiscType = "";
            NumberOfTracksOrZones = "";
            FreeSpace = "";
            UsedSpace = "";
            IsDVD = false;
            Tracks.Clear();
        }


    }
}
