/*
 * Holds the data objects that a task screen fills for its progress, complete and error panels.
 * Each property setter stores the value and then raises PropertyChanged with the property's own
 * name through the shared base, so bound panel elements refresh as soon as a screen assigns a
 * value; the event fires even when the new value equals the old one. CommandTarget, in the base,
 * tells the panel which element its buttons send their routed commands to. ErrorInfo has the only
 * method, Reset, which clears an earlier error before the next one is described.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace PelvaNia.Framework
{
    /// <summary>
    /// Data a task screen hands to the progress, complete or error panel. The panel sends its
    /// commands to CommandTarget.
    /// </summary>
    public abstract class TaskInfoBase : INotifyPropertyChanged
    {
        private IInputElement _CommandTarget;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigning it raises PropertyChanged, so a panel bound to it picks up a new target even
        /// after it has been shown.
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return _CommandTarget; }
            set
            {
                _CommandTarget = value;
                OnPropertyChanged("CommandTarget");
            }
        }

        /// <summary>
        /// Raises only when a handler is attached. The string must match the property name exactly,
        /// or bindings to that property will not update.
        /// </summary>
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// RcTaskUI creates one instance per screen, read-only, for the screen's whole life, so values
    /// from a finished job stay until they are overwritten.
    /// </summary>
    public class ProgressInfo : TaskInfoBase
    {
        /// <summary>
        /// The panel's cancel command, the same command the screens bind as ProgressCancel.
        /// </summary>
        public static readonly RoutedCommand CancelCommand = RcTaskCommands.ProgressCancel;

        /// <summary>
        /// Cancel starts enabled and the speed values start visible. Every other field starts at
        /// zero or null, so a fresh panel shows 0 percent and no text until the screen sets them.
        /// </summary>
        private bool _IsCancelEnabled = true;
        private double _CurrentSpeed;
        private double _TargetSpeed;
        private int _Percent;
        private int _SecondsLeft;
        private string _Text;
        private string _AdditionalText;
        private string _DriveText;
        private Visibility _SpeedValuesVisibility = Visibility.Visible;

        public bool IsCancelEnabled
        {
            get { return _IsCancelEnabled; }
            set
            {
                _IsCancelEnabled = value;
                OnPropertyChanged("IsCancelEnabled");
            }
        }

        /// <summary>
        /// CurrentSpeed and TargetSpeed are plain doubles with no unit enforced here; the screen
        /// and the panel must agree on one.
        /// </summary>
        public double CurrentSpeed
        {
            get { return _CurrentSpeed; }
            set
            {
                _CurrentSpeed = value;
                OnPropertyChanged("CurrentSpeed");
            }
        }

        public double TargetSpeed
        {
            get { return _TargetSpeed; }
            set
            {
                _TargetSpeed = value;
                OnPropertyChanged("TargetSpeed");
            }
        }

        /// <summary>
        /// Stored as given, with no clamping: a screen that computes 150 or -1 passes that straight
        /// to the panel.
        /// </summary>
        public int Percent
        {
            get { return _Percent; }
            set
            {
                _Percent = value;
                OnPropertyChanged("Percent");
            }
        }

        public int SecondsLeft
        {
            get { return _SecondsLeft; }
            set
            {
                _SecondsLeft = value;
                OnPropertyChanged("SecondsLeft");
            }
        }

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                OnPropertyChanged("Text");
            }
        }

        public string AdditionalText
        {
            get { return _AdditionalText; }
            set
            {
                _AdditionalText = value;
                OnPropertyChanged("AdditionalText");
            }
        }

        public string DriveText
        {
            get { return _DriveText; }
            set
            {
                _DriveText = value;
                OnPropertyChanged("DriveText");
            }
        }

        public Visibility SpeedValuesVisibility
        {
            get { return _SpeedValuesVisibility; }
            set
            {
                _SpeedValuesVisibility = value;
                OnPropertyChanged("SpeedValuesVisibility");
            }
        }
    }

    public class CompleteInfo : TaskInfoBase
    {
        /// <summary>
        /// All four button flags start false and nothing in this class sets them, so the screen
        /// turns on each button it wants before it shows the complete view.
        /// </summary>
        private bool _ShowDone;
        private bool _ShowDiscLabeler;
        private bool _ShowMakeAnother;
        private bool _ShowSave;
        private string _Text;

        public bool ShowDone
        {
            get { return _ShowDone; }
            set
            {
                _ShowDone = value;
                OnPropertyChanged("ShowDone");
            }
        }

        public bool ShowDiscLabeler
        {
            get { return _ShowDiscLabeler; }
            set
            {
                _ShowDiscLabeler = value;
                OnPropertyChanged("ShowDiscLabeler");
            }
        }

        public bool ShowMakeAnother
        {
            get { return _ShowMakeAnother; }
            set
            {
                _ShowMakeAnother = value;
                OnPropertyChanged("ShowMakeAnother");
            }
        }

        public bool ShowSave
        {
            get { return _ShowSave; }
            set
            {
                _ShowSave = value;
                OnPropertyChanged("ShowSave");
            }
        }

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                OnPropertyChanged("Text");
            }
        }
    }

    public class ErrorInfo : TaskInfoBase
    {
        /// <summary>
        /// Starts at 0, which matches no named button, until the screen sets it or calls Reset.
        /// Combined values are flag ORs: for example, YESNO is 0x8 | 0x4 | 0x2 = 14.
        /// </summary>
        private ErrorButtons _ErrorButtons;
        private string _Text;
        private bool _ShowAdvanced;
        private string _AdvancedText;
        private bool _ShowExplain;

        public ErrorButtons ErrorButtons
        {
            get { return _ErrorButtons; }
            set
            {
                _ErrorButtons = value;
                OnPropertyChanged("ErrorButtons");
            }
        }

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                OnPropertyChanged("Text");
            }
        }

        public bool ShowAdvanced
        {
            get { return _ShowAdvanced; }
            set
            {
                _ShowAdvanced = value;
                OnPropertyChanged("ShowAdvanced");
            }
        }

        public string AdvancedText
        {
            get { return _AdvancedText; }
            set
            {
                _AdvancedText = value;
                OnPropertyChanged("AdvancedText");
            }
        }

        public bool ShowExplain
        {
            get { return _ShowExplain; }
            set
            {
                _ShowExplain = value;
                OnPropertyChanged("ShowExplain");
            }
        }

        /// <summary>
        /// Clears what an earlier error set, before the next one is filled in. The buttons fall
        /// back to OK, so an error that sets none can still be closed.
        /// </summary>
        public void Reset()
        {
            // Each assignment goes through its setter, so Reset raises five PropertyChanged
            // events. CommandTarget is left as it was, so the panel keeps sending its commands to
            // the same screen.
            Text = null;
            ErrorButtons = ErrorButtons.OK;
            ShowAdvanced = false;
            AdvancedText = null;
            ShowExplain = false;
        }
    }
}
