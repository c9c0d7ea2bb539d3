/*
 * Keeps three display texts for one drive and raises PropertyChanged after each assignment, so a
 * view bound to them refreshes; Clear empties all three through the same setters.
 */
using System;
using System.ComponentModel;

namespace Valletra.RCPlugin.RcTools
{
    /// <summary>
    /// Holds the preformatted texts shown for the selected drive on the drive info screen.
    /// </summary>
    public class DriveInfo : INotifyPropertyChanged
    {
        #region Protected Members

        String _Manufacturer;       // vendor and model
        String _Firmware;           // firmware revision
        String _SupportedMedia;     // media the drive handles, as a list

        #endregion

        #region Public Members

        public String Manufacturer
        {
            get { return _Manufacturer; }
            set
            {
                _Manufacturer = value;
                // Raised even when the new value equals the old one; the string must match the
                // property name exactly, or bindings to Manufacturer miss the change.
                OnPropertyChanged("Manufacturer");
            }
        }

        public String Firmware
        {
            get { return _Firmware; }
            set
            {
                _Firmware = value;
                OnPropertyChanged("Firmware");
            }
        }

        public String SupportedMedia
        {
            get { return _SupportedMedia; }
            set
            {
                _SupportedMedia = value;
                OnPropertyChanged("SupportedMedia");
            }
        }

        /// <summary>
        /// Sets empty strings rather than null, and goes through the setters so each of the three
        /// properties announces its change.
        /// </summary>
        public void Clear()
        {
            Manufacturer = "";
            Firmware = "";
            SupportedMedia = "";
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            // PropertyChanged is null while nothing has subscribed, and invoking it then would
            // throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
