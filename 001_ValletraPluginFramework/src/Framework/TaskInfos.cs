using System.ComponentModel;
using System.Runtime.CompilerServices;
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

        public IInputElement CommandTarget
        {
            get { return _CommandTarget; }
            set { Set(ref _CommandTarget, value); }
        }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class ProgressInfo : TaskInfoBase
    {
        /// <summary>
        /// The panel's cancel command, the same command the screens bind as ProgressCancel.
        /// </summary>
        public static readonly RoutedCommand CancelCommand = RcTaskCommands.ProgressCancel;

        private bool _IsCancelEnabled = true;
        private double _CurrentSpeed;
        private double _TargetSpeed;
        private int _Percent;
        private int _SecondsLeft;
        private string _Text;
        private string _AdditionalText;
        private string _DriveText;
        private Visibility _SpeedValuesVisibility = Visibility.Visible;

        public bool IsCancelEnabled { get { return _IsCancelEnabled; } set { Set(ref _IsCancelEnabled, value); } }
        public double CurrentSpeed { get { return _CurrentSpeed; } set { Set(ref _CurrentSpeed, value); } }
        public double TargetSpeed { get { return _TargetSpeed; } set { Set(ref _TargetSpeed, value); } }
        public int Percent { get { return _Percent; } set { Set(ref _Percent, value); } }
        public int SecondsLeft { get { return _SecondsLeft; } set { Set(ref _SecondsLeft, value); } }
        public string Text { get { return _Text; } set { Set(ref _Text, value); } }
        public string AdditionalText { get { return _AdditionalText; } set { Set(ref _AdditionalText, value); } }
        public string DriveText { get { return _DriveText; } set { Set(ref _DriveText, value); } }
        public Visibility SpeedValuesVisibility { get { return _SpeedValuesVisibility; } set { Set(ref _SpeedValuesVisibility, value); } }
    }

    public class CompleteInfo : TaskInfoBase
    {
        private bool _ShowDone;
        private bool _ShowDiscLabeler;
        private bool _ShowMakeAnother;
        private bool _ShowSave;
        private string _Text;

        public bool ShowDone { get { return _ShowDone; } set { Set(ref _ShowDone, value); } }
        public bool ShowDiscLabeler { get { return _ShowDiscLabeler; } set { Set(ref _ShowDiscLabeler, value); } }
        public bool ShowMakeAnother { get { return _ShowMakeAnother; } set { Set(ref _ShowMakeAnother, value); } }
        public bool ShowSave { get { return _ShowSave; } set { Set(ref _ShowSave, value); } }
        public string Text { get { return _Text; } set { Set(ref _Text, value); } }
    }

    public class ErrorInfo : TaskInfoBase
    {
        private ErrorButtons _ErrorButtons;
        private string _Text;
        private bool _ShowAdvanced;
        private string _AdvancedText;
        private bool _ShowExplain;

        public ErrorButtons ErrorButtons { get { return _ErrorButtons; } set { Set(ref _ErrorButtons, value); } }
        public string Text { get { return _Text; } set { Set(ref _Text, value); } }
        public bool ShowAdvanced { get { return _ShowAdvanced; } set { Set(ref _ShowAdvanced, value); } }
        public string AdvancedText { get { return _AdvancedText; } set { Set(ref _AdvancedText, value); } }
        public bool ShowExplain { get { return _ShowExplain; } set { Set(ref _ShowExplain, value); } }

        /// <summary>
        /// Clears what an earlier error set, before the next one is filled in. The buttons fall
        /// back to OK, so an error that sets none can still be closed.
        /// </summary>
        public void Reset()
        {
            Text = null;
            ErrorButtons = ErrorButtons.OK;
            ShowAdvanced = false;
            AdvancedText = null;
            ShowExplain = false;
        }
    }
}
