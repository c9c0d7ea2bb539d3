/*
 * Hosts the progress, completed, error, error-at-start and cancelled views of a task and switches
 * among them. Setting TaskUIState runs a static change callback that raises one bubbling routed
 * event per state. The constructor hooks this panel's own handlers to those events, and each
 * handler resets the panels, shows one of them, starts or stops the disc spin and slides the
 * control in or out. The cancelled view has no state of its own: its event is raised only after
 * the user confirms the Cancel prompt. Spinning also follows the plugin manager's animation switch
 * and the render tier, and both can change mid-task.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Valletra.WPF.Windows;
using Valletra.WPF.Windows.Interop;
using PelvaNia.Framework;

namespace PelvaNia
{
	/// <summary>
	/// Interaction logic for ProgressErrorCompletePanel.xaml
	/// </summary>
	public partial class ProgressErrorCompletePanel : UserControl
	{
		#region Public Dependency Properties

		/// <summary>
		/// Defaults to Normal. The callback is the only place the shown events (other than
		/// CancelShown) are raised, so views change only by setting this property.
		/// </summary>
		public static DependencyProperty TaskUIStateProperty = DependencyProperty.Register("TaskUIState", typeof(TaskUIState), typeof(ProgressErrorCompletePanel), 
			new PropertyMetadata(TaskUIState.Normal, OnTaskUIStateChanged));

	
		/// <summary>
		/// There is no change callback. The code here reads it when completing and cancelling, so
		/// it must be set before the state reaches Complete or the user cancels.
		/// </summary>
		public static DependencyProperty ProgressDataProperty = 
			DependencyProperty.Register("ProgressData", typeof(ProgressInfo), typeof(ProgressErrorCompletePanel));

		public static DependencyProperty CompleteDataProperty = 
			DependencyProperty.Register("CompleteData", typeof(CompleteInfo), typeof(ProgressErrorCompletePanel));

		public static DependencyProperty ErrorDataProperty = 
			DependencyProperty.Register("ErrorData", typeof(ErrorInfo), typeof(ProgressErrorCompletePanel));
	
		
		#endregion
			
		#region Public Routed Events

		/// <summary>
		/// These events bubble, so ancestors can react to view changes as well as the handlers this
		/// panel attaches to itself.
		/// </summary>
		public static RoutedEvent ShowNormalEvent = EventManager.RegisterRoutedEvent( "NormalShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProgressErrorCompletePanel));
		public static RoutedEvent ShowProgressEvent = EventManager.RegisterRoutedEvent( "ProgressShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProgressErrorCompletePanel));
		public static RoutedEvent ShowCompleteEvent = EventManager.RegisterRoutedEvent( "CompleteShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProgressErrorCompletePanel));
		public static RoutedEvent ShowErrorEvent = EventManager.RegisterRoutedEvent( "ErrorShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProgressErrorCompletePanel));
		public static RoutedEvent ShowErrorAtStartEvent = EventManager.RegisterRoutedEvent( "ErrorAtStartShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProgressErrorCompletePanel));
		public static RoutedEvent ShowCancelEvent = EventManager.RegisterRoutedEvent( "CancelShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProgressErrorCompletePanel));

		public event RoutedEventHandler NormalShown
		{
			add { AddHandler(ShowNormalEvent, value); }
			remove { RemoveHandler(ShowNormalEvent, value); }
		}

		public event RoutedEventHandler ProgressShown
		{
			add { AddHandler(ShowProgressEvent, value); }
			remove { RemoveHandler(ShowProgressEvent, value); }
		}

		public event RoutedEventHandler CompleteShown
		{
			add { AddHandler(ShowCompleteEvent, value); }
			remove { RemoveHandler(ShowCompleteEvent, value); }
		}

		public event RoutedEventHandler ErrorShown
		{
			add { AddHandler(ShowErrorEvent, value); }
			remove { RemoveHandler(ShowErrorEvent, value); }
		}

		public event RoutedEventHandler ErrorAtStartShown
		{
			add { AddHandler(ShowErrorAtStartEvent, value); }
			remove { RemoveHandler(ShowErrorAtStartEvent, value); }
		}

		public event RoutedEventHandler CancelShown
		{
			add { AddHandler(ShowCancelEvent, value); }
			remove { RemoveHandler(ShowCancelEvent, value); }
		}

		#endregion

		#region Public Properties

		public TaskUIState TaskUIState
		{
			get { return (TaskUIState)GetValue(TaskUIStateProperty); }
			set { SetValue(TaskUIStateProperty, value); }
		}

		public ProgressInfo ProgressData
		{
			get { return (ProgressInfo)GetValue(ProgressDataProperty); }
			set { SetValue(ProgressDataProperty, value); }
		}

		public CompleteInfo CompleteData
		{
			get { return (CompleteInfo)GetValue(CompleteDataProperty); }
			set { SetValue(CompleteDataProperty, value); }
		}

		public ErrorInfo ErrorData
		{
			get { return (ErrorInfo)GetValue(ErrorDataProperty); }
			set { SetValue(ErrorDataProperty, value); }
		}

		#endregion

		#region Private Properties

		private static void OnTaskUIStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				if (d is UIElement)
				{
					// Any state other than those named below falls to the default case and shows
					// the normal view.
					TaskUIState newState = (TaskUIState)e.NewValue;
					RoutedEventArgs args;
					switch (newState)
					{
						case TaskUIState.Normal:
							args = new RoutedEventArgs(ShowNormalEvent);
							break;

						case TaskUIState.Progress:
							args = new RoutedEventArgs(ShowProgressEvent);
							break;

						// The three end states hand the machine back to the user: a minimized main
						// window is restored, the thread execution state is reset to ES_CONTINUOUS
						// alone, and the screen saver setting is turned back on.
						case TaskUIState.Complete:
							if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
							{
								Application.Current.MainWindow.WindowState = WindowState.Normal;
							}
							Win32.SetThreadExecutionState(Win32.EXECUTION_STATE.ES_CONTINUOUS);
                            Win32.SystemParametersInfo(0x11 /*SPI_SETSCREENSAVEACTIVE*/, 1/*on*/, IntPtr.Zero, 0);
							args = new RoutedEventArgs(ShowCompleteEvent);
							break;
						
						case TaskUIState.Error:
							if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
							{
								Application.Current.MainWindow.WindowState = WindowState.Normal;
							}
							Win32.SetThreadExecutionState(Win32.EXECUTION_STATE.ES_CONTINUOUS);
                            Win32.SystemParametersInfo(0x11 /*SPI_SETSCREENSAVEACTIVE*/, 1/*on*/, IntPtr.Zero, 0);
							args = new RoutedEventArgs(ShowErrorEvent);
							break;

						case TaskUIState.ErrorAtStart:
							if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
							{
								Application.Current.MainWindow.WindowState = WindowState.Normal;
							}
							Win32.SetThreadExecutionState(Win32.EXECUTION_STATE.ES_CONTINUOUS);
                            Win32.SystemParametersInfo(0x11 /*SPI_SETSCREENSAVEACTIVE*/, 1/*on*/, IntPtr.Zero, 0);
							args = new RoutedEventArgs(ShowErrorAtStartEvent);
							break;

						default:
							args = new RoutedEventArgs(ShowNormalEvent);
							break;
					}

					((UIElement)d).RaiseEvent(args);
				}
			}
		}

		#endregion

		/// <summary>
		/// These are looked up in the constructor and stay null if the lookup fails or the resource
		/// is not a Storyboard; every user of them checks for null.
		/// </summary>
		private Storyboard _ShowControl;
		private Storyboard _HideControl;
	    private Storyboard _SpinningDisc;

		/// <summary>
		/// Tracks whether the show storyboard was the last one started, so ShowControl replays an
		/// animation only when visibility actually flips.
		/// </summary>
		private bool _IsControlShowing = false;

		/// <summary>
		/// Holds the most recent cancel confirmation box so that a move to Normal or Complete can
		/// close it while it is still open.
		/// </summary>
		private MessageBoxWindow _MsgBox;

		public ProgressErrorCompletePanel()
		{
			// Any failure is logged and swallowed, leaving a partly built panel.
			// InitializeComponent runs first because the storyboards are looked up in the
			// resources it loads.
			try
			{
				this.InitializeComponent();
				this.NormalShown += new RoutedEventHandler(ProgressErrorCompletePanel_NormalShown);
				this.ProgressShown += new RoutedEventHandler(ProgressErrorCompletePanel_ProgressShown);
				this.CompleteShown += new RoutedEventHandler(ProgressErrorCompletePanel_CompleteShown);
				this.ErrorShown += new RoutedEventHandler(ProgressErrorCompletePanel_ErrorShown);
				this.ErrorAtStartShown += new RoutedEventHandler(ProgressErrorCompletePanel_ErrorAtStartShown);
				this.CancelShown += new RoutedEventHandler(ProgressErrorCompletePanel_CancelShown);

				// Both subscriptions are to static sources, so spin changes reach this panel for
				// as long as it exists.
				Valletra.PluginFramework.PluginMgr.Current.OnEnableAnimations += new Valletra.PluginFramework.PluginMgr.EnableAnimationsDelegate(Current_OnEnableAnimations);
				RenderCapability.TierChanged += new EventHandler(RenderCapability_TierChanged);

				_ShowControl = this.FindResource("ShowControl") as Storyboard;
				_HideControl = this.FindResource("HideControl") as Storyboard;
			    _SpinningDisc = this.FindResource("SpinningDisc") as Storyboard;
			}
			catch (Exception ex)
			{  
				UTrace.TraceOut.Error(ex);
			}
		}

		/// <summary>
		/// Only a panel in the Progress state reacts. Below the threshold it force-stops the spin
		/// even when animations are switched off, since the storyboard may still be running.
		/// </summary>
		void RenderCapability_TierChanged(object sender, EventArgs e)
		{
			if (this.TaskUIState == TaskUIState.Progress)
			{
				if (RenderCapability.Tier >= 0x00020000)
				{
					UTrace.TraceOut.Info("RenderCapability.Tier changed to {0}, starting spin animation.", RenderCapability.Tier);
					this.StartSpin();
				}
				else
				{
					UTrace.TraceOut.Info("RenderCapability.Tier changed to {0}, stopping spin animation.", RenderCapability.Tier);
					this.StopSpin(true);
				}
			}
		}

		/// <summary>
		/// Acts only during Progress. Turning animations off passes a forced stop, because the
		/// non-forced stop does nothing when animations are disabled.
		/// </summary>
		void Current_OnEnableAnimations(bool bEnabled)
		{
			if (this.TaskUIState == TaskUIState.Progress)
			{
				if (bEnabled)
				{
					this.StartSpin();
				}
				else
				{
					this.StopSpin(true);
				}
			}
		}

		/// <summary>
		/// Resets to the baseline that every view handler builds on: all content panels hidden, the
		/// progress ring shown and the error image hidden.
		/// </summary>
		private void HideAllPanels()
		{
			ProgressPanel.Visibility = Visibility.Hidden;
			CompletePanel.Visibility = Visibility.Hidden;
			ErrorPanel.Visibility = Visibility.Hidden;
			ErrorAtStartPanel.Visibility = Visibility.Hidden;
			CancelledPanel.Visibility = Visibility.Hidden;
			ProgressRing.Visibility = Visibility.Visible;
			ErrorImage.Visibility = Visibility.Hidden;
		}

	    /// <summary>
	    /// The spin starts only when three gates pass: the storyboard was found, animations are
	    /// enabled and the render tier meets the threshold. Begin is called as controllable, which
	    /// lets StopSpin halt it later with Stop(this).
	    /// </summary>
	    private void StartSpin()
		{
			if (_SpinningDisc != null)
            {
                if (Valletra.PluginFramework.PluginMgr.Current.EnableAnimations)
                {
                    if (RenderCapability.Tier >= 0x00020000)
                    {
                        _SpinningDisc.RepeatBehavior = RepeatBehavior.Forever;
                        _SpinningDisc.Begin(this, true);
                    }
                    else
                    {
                        UTrace.TraceOut.Info("RenderCapability.Tier is {0}, skipping spin animation.", RenderCapability.Tier);
                    }
                }
            }
		}

		private void StopSpin()
		{
			StopSpin(false);
		}

		/// <summary>
		/// Without forceStop, nothing happens while animations are disabled. The repeat count is
		/// set to zero before stopping so the storyboard no longer loops forever.
		/// </summary>
		private void StopSpin(bool forceStop)
		{
			if (_SpinningDisc != null)
			{
				if (Valletra.PluginFramework.PluginMgr.Current.EnableAnimations || forceStop)
				{
					_SpinningDisc.RepeatBehavior = new RepeatBehavior(0.0);
					_SpinningDisc.Stop(this);
				}
			}
		}

		/// <summary>
		/// Closes any cancel prompt still open, which ends its ShowDialog call in
		/// ProgressCancel_Click.
		/// </summary>
		private void ProgressErrorCompletePanel_NormalShown(object sender, RoutedEventArgs e)
		{
			ShowControl( false );
			
			if (null != _MsgBox)
			{
				_MsgBox.Close();
			}
		}

		private void ProgressErrorCompletePanel_ProgressShown(object sender, RoutedEventArgs e)
		{
			HideAllPanels();
			ProgressPanel.Visibility = System.Windows.Visibility.Visible;
			this.StartSpin();
			
			ShowControl( true );
		}

		private void ProgressErrorCompletePanel_CompleteShown(object sender, RoutedEventArgs e)
		{
			HideAllPanels();
			// This throws if ProgressData is null.
			ProgressData.Percent = 100;   // force to draw disc as being "full"
			CompletePanel.Visibility = System.Windows.Visibility.Visible;
			this.StopSpin();
			ShowControl( true );
			
			if (null != _MsgBox)
			{
				_MsgBox.Close();
			}
			else
			{
				UTrace.TraceOut.Info("_MsgBox is null");
			}
		}

		private void ProgressErrorCompletePanel_ErrorShown(object sender, RoutedEventArgs e)
		{
			HideAllPanels();
			// The error views replace the progress ring with the error image after the baseline
			// reset.
			ProgressRing.Visibility = System.Windows.Visibility.Hidden;
			ErrorImage.Visibility = System.Windows.Visibility.Visible;
			ErrorPanel.Visibility = System.Windows.Visibility.Visible;
			this.StopSpin();
			ShowControl( true );
		}

		private void ProgressErrorCompletePanel_ErrorAtStartShown(object sender, RoutedEventArgs e)
		{
			HideAllPanels();
			ProgressRing.Visibility = System.Windows.Visibility.Hidden;
			ErrorImage.Visibility = System.Windows.Visibility.Visible;
			ErrorAtStartPanel.Visibility = System.Windows.Visibility.Visible;
			this.StopSpin();
			ShowControl( true );
		}

		private void ProgressErrorCompletePanel_CancelShown(object sender, RoutedEventArgs e)
		{
			// Keeps a late cancel from covering the completed view.
			if (TaskUIState == TaskUIState.Complete)
			{
				return;
			}

			HideAllPanels();
			CancelledPanel.Visibility = System.Windows.Visibility.Visible;
			this.StopSpin();
			ShowControl( true );
		}

		/// <summary>
		/// Repeated calls with the same value do nothing, so moving from one shown view to another
		/// does not replay the slide-in. The flag is updated even when the storyboard is missing.
		/// </summary>
		private void ShowControl( bool show )
		{
			if (show != _IsControlShowing)
			{
				_IsControlShowing = show;
				Storyboard storyboard = show ? _ShowControl : _HideControl;
				if (storyboard != null)
				{
					storyboard.Begin( this, true );
					// When animations are off or the render tier is 0, the storyboard jumps to its
					// end values, so the control still ends up shown or hidden.
					if( !Valletra.PluginFramework.PluginMgr.Current.EnableAnimations || RenderCapability.Tier == 0 )
					{
						storyboard.SkipToFill( this );
					}
				}
			}
		}
		/// <summary>
		/// The prompt appears only during Progress. While it is open, a move to Normal or Complete
		/// closes it through _MsgBox.
		/// </summary>
		private void ProgressCancel_Click(object sender, RoutedEventArgs e)
		{
			if (this.TaskUIState == TaskUIState.Progress)
			{
				_MsgBox = new MessageBoxWindow();
				_MsgBox.Title = RxCertificates.ProductName;
				_MsgBox.ButtonStyle = MessageBoxButton.YesNo;
				_MsgBox.ImageStyle = MessageBoxImage.Question;
				_MsgBox.MessageText = Properties.Resources.RcsCancelConfirm;
				_MsgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;

				_MsgBox.ShowDialog();

				// A job that failed or ended while the box was open is left as it is.
				if (MessageBoxResult.Yes	== _MsgBox.MessageBoxResult && this.TaskUIState == TaskUIState.Progress)
				{
					// Shows the cancelled view before the cancel command runs.
					this.RaiseEvent(new RoutedEventArgs(ProgressErrorCompletePanel.ShowCancelEvent));
					// The cancel command is sent to the command target that ProgressData supplies,
					// so ProgressData must be set by then.
					ProgressInfo.CancelCommand.Execute(null, this.ProgressData.CommandTarget);
				}

                _MsgBox.Close();
			}
		}
	}
}
