using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RCEngineLib;
using Valletra.PluginFramework;
using Valletra.WPF.Windows;

namespace Valletra.RCPlugin.RcBurnSupport
{
    /// <summary>
    /// How a DiscToolsDlg ended.
    /// </summary>
    public enum DiscToolsDlgResult
    {
        kDiscToolsCancelled,
        kDiscToolsSuccessfull,
        kDiscToolsFailed
    }

    /// <summary>
    /// Runs a disc tool (format, erase, finalize) on a drive in a modal window with a progress
    /// bar and a Cancel button. The tool starts when the window opens and the window closes when
    /// the tool ends; DiscToolsDlgResult then says how.
    /// </summary>
    public class DiscToolsDlg : Window
    {
        private readonly DiscToolTaskPx _Task;
        private readonly ProgressBar _Progress = new ProgressBar();
        private bool _Running;

        public DiscToolsDlg(DrivePx drive, ToolTaskType toolType)
        {
            DiscToolsDlgResult = DiscToolsDlgResult.kDiscToolsCancelled;
            Title = Application.Current.MainWindow == null ? "" : Application.Current.MainWindow.Title;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            Button cancel = new Button();
            cancel.Content = DiscTaskHelper.LoadString("RcsCancel");
            cancel.MinWidth = 75;
            cancel.IsCancel = true;
            cancel.HorizontalAlignment = HorizontalAlignment.Right;
            cancel.Margin = new Thickness(0, 15, 0, 0);
            cancel.Click += new RoutedEventHandler(Cancel_Click);
            StackPanel body = new StackPanel();
            body.Margin = new Thickness(15);
            body.Width = 360;
            TextBlock text = new TextBlock();
            text.Text = DiscTaskHelper.LoadString("RcsDiscToolRunning", drive.GetDescription(PluginMgr.Current.Language));
            text.TextWrapping = TextWrapping.Wrap;
            body.Children.Add(text);
            _Progress.Height = 18;
            _Progress.Minimum = 0;
            _Progress.Maximum = 100;
            _Progress.Margin = new Thickness(0, 10, 0, 0);
            body.Children.Add(_Progress);
            body.Children.Add(cancel);
            Content = body;

            _Task = MyPlugin.Engine.CreateDiscToolTask(drive, toolType);
            _Task.OnProgress += Task_OnProgress;
            _Task.OnInsertMedia += Task_OnInsertMedia;
            _Task.OnComplete += Task_OnComplete;
            _Task.OnCancelled += Task_OnCancelled;
            _Task.OnError += Task_OnError;
            Loaded += DiscToolsDlg_Loaded;
        }

        public DiscToolsDlgResult DiscToolsDlgResult { get; private set; }

        private void DiscToolsDlg_Loaded(object sender, RoutedEventArgs e)
        {
            ProjectResultType result = _Task.Start(StartDiscTaskType.sdt_Normal);
            if (result == ProjectResultType.prjNone)
            {
                _Running = true;
                return;
            }
            MessageBoxWindow.Show(result == ProjectResultType.kePR_DriveBusy ? DiscTaskHelper.CreateDriveBusyString(_Task) : DiscTaskHelper.LoadString("RcsErrDiscTool", result),
                MessageBoxButton.OK, MessageBoxImage.Error);
            End(DiscToolsDlgResult.kDiscToolsFailed);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Task_OnComplete()
        {
            End(DiscToolsDlgResult.kDiscToolsSuccessfull);
        }

        private void Task_OnCancelled()
        {
            End(DiscToolsDlgResult.kDiscToolsCancelled);
        }

        private void Task_OnProgress(TaskProgressPx progress)
        {
            _Progress.Value = progress.Percent;
        }

        private void Task_OnInsertMedia(DrivePx drive, NeedMediaType mediaType, out bool cancel)
        {
            cancel = CommonBurnDlg.PromptForMedia(drive, mediaType) != MessageBoxResult.OK;
        }

        private void Task_OnError(TaskErrorPx error)
        {
            MessageBoxWindow.Show(DiscTaskHelper.LoadString("RcsErrDiscTool", DiscTaskHelper.GetSenseError(error)), MessageBoxButton.OK, MessageBoxImage.Error);
            End(DiscToolsDlgResult.kDiscToolsFailed);
        }

        private void End(DiscToolsDlgResult result)
        {
            _Running = false;
            DiscToolsDlgResult = result;
            Close();
        }

        /// <summary>
        /// Closing while the tool runs cancels it; the window closes when the tool has stopped.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_Running)
            {
                e.Cancel = true;
                _Task.cancel();
            }
            base.OnClosing(e);
        }
    }
}
