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
        private readonly ProgressBar _Progress = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100, Margin = new Thickness(0, 10, 0, 0) };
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

            Button cancel = new Button { Content = DiscTaskHelper.LoadString("RcsCancel"), MinWidth = 75, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 15, 0, 0) };
            cancel.Click += delegate { Close(); };
            StackPanel body = new StackPanel { Margin = new Thickness(15), Width = 360 };
            body.Children.Add(new TextBlock { Text = DiscTaskHelper.LoadString("RcsDiscToolRunning", drive.GetDescription(PluginMgr.Current.Language)), TextWrapping = TextWrapping.Wrap });
            body.Children.Add(_Progress);
            body.Children.Add(cancel);
            Content = body;

            _Task = MyPlugin.Engine.CreateDiscToolTask(drive, toolType);
            _Task.OnProgress += Task_OnProgress;
            _Task.OnInsertMedia += Task_OnInsertMedia;
            _Task.OnComplete += delegate { End(DiscToolsDlgResult.kDiscToolsSuccessfull); };
            _Task.OnCancelled += delegate { End(DiscToolsDlgResult.kDiscToolsCancelled); };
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
