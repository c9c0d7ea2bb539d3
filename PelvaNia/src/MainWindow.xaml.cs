/*
 * Runs the application's main WPF window, which hosts the task areas of plug-ins managed by
 * PluginMgr.Current and passes menu, keyboard and system events to whichever TaskUI is current.
 * The constructor resolves the online-category setting, with registry values taking precedence
 * over the saved setting. It then sizes the window for the screen size and display scaling and
 * subscribes to PluginMgr and SystemEvents callbacks. The current task is the current item of the
 * CollectionViewSource that SelectTask places in _PluginArea.DataContext, and GetCurrentTask reads
 * it back for shortcut keys, help, saving and title updates. Closing asks the active tasks,
 * refuses while tasks are busy, prompts to save, waits out pending message boxes through
 * _retryClose and stores the window bounds in the settings. Task busy state drives a Windows
 * shutdown block, and session ending is cancelled while that block is held.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using Valletra.WPF.Windows;
using Valletra.PluginFramework;
using Valletra.WPF.Windows.Controls;
using Valletra.WPF.Utils;
using Valletra.WPF.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;
using PelvaNia.Framework;
using PelvaNia.Framework.Utils;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Help = Valletra.WPF.Utils.Help;

namespace PelvaNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region Data members

        /// <summary>
        /// SelectTask fills WatermarkIcon from the selected task's category. With no metadata
        /// given, it defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty WatermarkIconProperty = DependencyProperty.Register("WatermarkIcon", typeof(object), typeof(MainWindow));
        /// <summary>
        /// Defaults to false. When it becomes true, OnStandaloneModeChanged collapses the category
        /// list, activity grid and task title bar, and shows the menu pane only if
        /// StandaloneModeShowMenu is also true.
        /// </summary>
        public static readonly DependencyProperty StandaloneModeProperty =
                DependencyProperty.Register("StandaloneMode", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(false, OnStandaloneModeChanged));
        /// <summary>
        /// Defaults to false. Its callback only toggles the menu pane while StandaloneMode is true,
        /// so a value set earlier takes effect when the StandaloneMode callback reads it.
        /// </summary>
        public static readonly DependencyProperty StandaloneModeShowMenuProperty =
                DependencyProperty.Register("StandaloneModeShowMenu", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(false, OnStandaloneModeShowMenuChanged));

        // DPI Setting info
        private static double s_DpiX = 0;

        /// <summary>
        /// Widths in device-independent units used by ResizeMainWindow. 860 is the minimum for a
        /// horizontal screen scaled 130% or more and 1024 the minimum for a vertical one. Screens
        /// narrower than 1024 physical pixels get a window as wide as the screen.
        /// </summary>
        private const double _HorizontalMainWndWidth = 860;
        private const double _VerticalMainWndWidth = 1024;
        /// <summary>
        /// Folder name appended to the Documents path when ProjectSavePath has no stored value.
        /// </summary>
        private const string _projectSavePathFolder = "Valletra Projects";
        /// <summary>
        /// Base width for scale factors above 1 and below 1.3. ResizeMainWindow divides it by the
        /// factor for the minimum width, e.g. 1200 / 1.25 = 960.
        /// </summary>
        private const double _HDPI120MainWndWidth = 1200;
        /// <summary>
        /// 720 minus the 30 margin gives the 690 height used on a 1280x720 screen whose working
        /// area is not shorter than the screen. 680 is the height set on a 1280x768 screen at a
        /// 1.25 scale factor.
        /// </summary>
        private const double _Wnd720Height = 720;
        private const double _WndMarginHeight = 30;
        private const double _Wnd768HDPI120Height = 680;
        /// <summary>
        /// Nesting count of OnLockUI requests, changed through Interlocked. The main grid stays
        /// disabled until the count returns to zero.
        /// </summary>
        private long _LockCount = 0;
        /// <summary>
        /// Registered id of the QueryCancelAutoPlay message, compared in WndProc. It is set once in
        /// the constructor.
        /// </summary>
        private uint _QueryCancelAutoPlayMsgID = 0;
        /// <summary>
        /// These views are looked up from the window resources, and either may be null if its
        /// resource is missing. SelectTask places one of them in _PluginArea.DataContext: the
        /// active-tasks view for ordinary selections and the guide-page view for guide selections.
        /// </summary>
        private CollectionViewSource _activeTasksView;
        private CollectionViewSource _GuidePageTasksView;
        /// <summary>
        /// Set once OnClosing accepts a close. It ends the wait loop in Current_OnShowMsgBox and
        /// stops any message box still waiting there from being shown.
        /// </summary>
        private bool _isClosing = false;
        /// <summary>
        /// Set when a close was postponed because message boxes were still pending. The last of
        /// them calls Close again, and OnClosing then skips the save prompts.
        /// </summary>
        private bool _retryClose = false;
        /// <summary>
        /// Set by ResizeMainWindow so that the next SizeChanged only notifies listeners. That
        /// handler then skips the working-area clamp and the WindowMaxSize update.
        /// </summary>
        private bool _ResizeMainWindow = false;
        /// <summary>
        /// True while a shutdown block reason is registered for this window handle.
        /// SystemEvents_SessionEnding cancels while it is set.
        /// </summary>
        private bool _BlockShutdown = false;
        /// <summary>
        /// Counts Current_OnShowMsgBox calls that have not returned yet, including those still
        /// waiting for their task to become current.
        /// </summary>
        private int _waitingMsgBoxCount = 0;
        /// <summary>
        /// Task-switch storyboard from the resources. When it completes, the task stored in
        /// _bumpTransitionTaskUI is activated.
        /// </summary>
        private Storyboard _bumpTransition;
        private TaskUI _bumpTransitionTaskUI;
        /// <summary>
        /// Usage recorder that exists only while EnableUEIP is on. Each use checks it for null.
        /// </summary>
        private UsabilityWriter _usabilityWriter;
        /// <summary>
        /// Element that had keyboard focus before the file menu took over. Alt or Escape gives
        /// focus back to it.
        /// </summary>
        private IInputElement _previouslyFocused = null;
        /// <summary>
        /// Kept current by MouseEnter and MouseLeave on _NWMenu, so clicks and Alt presses can tell
        /// whether the pointer is over the menu.
        /// </summary>
        private bool _mouseOverNWMenu = false;
        private bool _focusFileMenu = false; // We default to false so the normal, non-file pane is visible initially + set to false every time we move to a new task

        #endregion Data members

        #region Internal Helper Functions

        /// <summary>
        /// Registers a reason text that Windows shows when this window blocks a shutdown or logoff.
        /// It returns false on failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShutdownBlockReasonCreate")]
        public static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pwszReason);

        /// <summary>
        /// Removes the reason registered for the given window handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShutdownBlockReasonDestroy")]
        public static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

        #endregion Internal Helper Functions

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // All setup runs inside one try. An exception at any step is only logged: the steps
            // after it, including later event subscriptions, are skipped, yet the window is still
            // created.
            try
            {
                // hook up delegates that callback into the app level
                (PluginMgr.Current as RcPluginMgr).OnCreateRedirectURL += new RcPluginMgr.CreateRedirectURLDelegate(MainWindow_OnCreateRedirectURL);

                // ForceOffline enables the backdoor to force offline mode
                PluginMgr.Current.VLPDisableOnline = RxCertificates.ForceOffline;

                // we ignore the registry if the app is not configured to support online offers or if we're forcing offline mode
                if (!RxCertificates.ShowOnlineCategory || PluginMgr.Current.VLPDisableOnline)
                {
                    // When online offers are switched off by configuration or offline mode is
                    // forced, this overrides the stored setting and the registry. This in-memory
                    // value is what PluginMgr receives a few steps later.
                    PelvaNia.Properties.Settings.Default.EnableOnlineCategory = false;
                }
                else
                {
                    // Check to see if the SKU level is set in the Registry. This is for productization during installation
                    LoadOnlineCategorySettingFromRegistry();
                }

                // Set the ValletraCentral product title
                this.Title = RxCertificates.ProductName;
                // Set the ValletraCentral window startup position
                SetWindowStartupLocation();

                // Named elements such as _NWMenu, _CategoryList and _PluginArea exist only after
                // this call, so the subscriptions and bindings below must follow it.
                InitializeComponent();

                // Sets the initial size before the window is shown. It also sets
                // _ResizeMainWindow, so the SizeChanged that follows skips the working-area clamp.
                ResizeMainWindow();

                // Suspend cancels running tasks, and session ending is refused while a shutdown
                // block is held. Display-setting changes rerun the sizing below.
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

                // Hooking up SessionEnding event when operatig system shotdown, user logout or restart.

                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
                SystemEvents.DisplaySettingsChanged += new EventHandler(MainWindow_OrientationChanged);

                // Pushes the saved preferences into PluginMgr before any task is created. Later
                // changes come back through OnEnableAnimations and OnEnableOnlineCategory.
                PluginMgr.Current.EnableAnimations = PelvaNia.Properties.Settings.Default.EnableAnimations;
                PluginMgr.Current.EnableOnlineCategory = PelvaNia.Properties.Settings.Default.EnableOnlineCategory;
                PluginMgr.Current.EnableTouchPoints = PelvaNia.Properties.Settings.Default.EnableTouchPoints;

                // A missing storyboard is allowed; SelectTask then activates tasks at once instead
                // of after the transition.
                _bumpTransition = TryFindResource("_taskTransition") as Storyboard;
                if (_bumpTransition != null)
                {
                    _bumpTransition.Completed += _bumpTransition_Completed;
                }

                PluginMgr.Current.OnEnableAnimations += Current_OnEnableAnimations;
                PluginMgr.Current.OnEnableOnlineCategory += Current_OnEnableOnlineCategory;

                // These PluginMgr callbacks route task selection, embedded task creation, launcher
                // links, cursor changes, UI locks, message boxes and the options dialog to this
                // window.
                PluginMgr.Current.OnTaskSelected += Current_OnTaskSelected;
                PluginMgr.Current.OnEmbeddedTaskUIPreCreate += Current_OnEmbeddedTaskUIPreCreate;
                PluginMgr.Current.OnEmbeddedTaskUIPostCreate += Current_OnEmbeddedTaskUIPostCreate;

                PluginMgr.Current.OnGuidePageTaskSelected += Current_OnGuidePageTaskSelected;

                PluginMgr.Current.OnLauncherTaskSelected += Current_OnLauncherTaskSelected;
                PluginMgr.Current.OnTaskAreaCursorChange += Current_OnTaskAreaCursorChange;

                PluginMgr.Current.OnLockUI += Current_OnLockUI;
                PluginMgr.Current.OnShowMsgBox += Current_OnShowMsgBox;

                PluginMgr.Current.OnShowOptionsDlg += Current_OnShowOptionsDlg;
                // The window's own shortcuts are handled first in each of the four key handlers.
                // Any key still unhandled is re-raised on the current task.
                PreviewKeyDown += new KeyEventHandler(MainWindow_PreviewKeyDown);
                KeyDown += new KeyEventHandler(MainWindow_KeyDown);
                PreviewKeyUp += new KeyEventHandler(MainWindow_PreviewKeyUp);
                KeyUp += new KeyEventHandler(MainWindow_KeyUp);

                this.SizeChanged += MainWindow_SizeChanged;

                // Pointer and click state on the menu feed the Alt and Escape focus logic in
                // MainWindow_PreviewKeyDown.
                _NWMenu.MouseEnter += _NWMenu_MouseEnter;
                _NWMenu.MouseLeave += _NWMenu_MouseLeave;
                _NWMenu.PreviewMouseDown += _NWMenu_PreviewMouseDown;
                this.PreviewMouseDown += MainWindow_PreviewMouseDown;

                // The resource keys must match the XAML. A null result is tolerated by SelectTask,
                // Current_OnShowMsgBox and OnClosing.
                _activeTasksView = TryFindResource("RcrActiveTasksViewSource") as CollectionViewSource;
                _GuidePageTasksView = TryFindResource("RcGuidePageTasksViewSource") as CollectionViewSource;

                // RegisterWindowMessage returns the same id for the same name across the system,
                // so WndProc can recognize the shell's AutoPlay query by it.
                if (_QueryCancelAutoPlayMsgID == 0)
                {
                    _QueryCancelAutoPlayMsgID = Win32.RegisterWindowMessage("QueryCancelAutoPlay");
                }

                // The message hook needs an HWND, which exists only once SourceInitialized fires.
                SourceInitialized += new EventHandler(MainWindow_SourceInitialized);

                // This binding is NOT set in XAML because we need the ApplicationSettingsBase to be in memory to use - context in XAML, SetBinding preserves Default use
                Binding bindingStartupKey = new Binding("StartupKey");
                bindingStartupKey.Source = PelvaNia.Properties.Settings.Default;
                bindingStartupKey.Mode = BindingMode.OneWay;
                bindingStartupKey.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _CategoryList.SetBinding(CategoryList.DefaultCategoryKeyProperty, bindingStartupKey);

                // set correct online category region display location
                if (PluginMgr.Current.EnableOnlineCategory)
                {
                    // Places the Online category according to the final EnableOnlineCategory
                    // value: on the category shelf when enabled, hidden otherwise.
                    // Current_OnEnableOnlineCategory applies the same rule after later changes.
                    PluginMgr.Current.CategoryList["Online"].DisplayLocation = DisplayLocation.CategoryShelf;
                }
                else
                {
                    PluginMgr.Current.CategoryList["Online"].DisplayLocation = DisplayLocation.None;
                }

                // Passing true also uploads a pending usage file at startup when the writer
                // reports that an upload is required.
                SetupEnableUEIP(true);
            }
            catch (Exception ex)
            {
                UTrace.TraceOut.Error(ex);
            }
        }

        #endregion Construction

        #region Private Methods

        /// <summary>
        /// Display changes, including a screen rotation, rerun the full sizing pass.
        /// </summary>
        private void MainWindow_OrientationChanged(object sender, EventArgs e)
        {
            ResizeMainWindow();
        }

        private void MainWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Every size change is reported to Functions and to each guide page among the task UIs
            // before any clamping happens.
            Functions.MainWindowSizeChanged(this.ActualHeight, this.ActualWidth);

            // Expects _PluginArea.DataContext to be a CollectionViewSource whose Source is a
            // TaskUIs collection, which the casts require.
            TaskUIs mTaskUIs = (TaskUIs)((CollectionViewSource)_PluginArea.DataContext).Source;
            foreach (TaskUI mTaskUI in mTaskUIs)
            {
                if (mTaskUI is RcGuidePageTaskUI)
                {
                    ((RcGuidePageTaskUI)mTaskUI).OnMainWindowSizeChanged(this.ActualHeight, this.ActualWidth);
                }
            }

            // The size change caused by ResizeMainWindow clears the flag and stops here.
            if (_ResizeMainWindow)
            {
                _ResizeMainWindow = false;
                return;
            }

            // Clamping happens only when the last session saved a maximized window and a startup
            // size was stored. The working area is in pixels of the primary screen.
            if (PelvaNia.Properties.Settings.Default.WindowMaxSize && PelvaNia.Properties.Settings.Default.WindowStartupSet)
            {
                // define desired window size from the primary screen working area
                double wHeight = Screen.PrimaryScreen.WorkingArea.Height; // define window desired height
                double wWidth = Screen.PrimaryScreen.WorkingArea.Width;


                // Arrange window for actual screen area -- incase of dual monitor mode.
                if ((Width >= wWidth))
                {
                    if (Height >= wHeight) //found that sometimes .5 px difference prevents ==
                    {
                        Top = 0;
                        Left = 0;
                        Width = wWidth; // Switch maximized window to actual screen area
                        Height = wHeight;
                    }
                    else
                    {
                        Left = 0;
                        Width = wWidth;
                        if ((Top + Height) > wHeight)  // main window bottom out of the screen
                        {
                            Top = (wHeight - Height) / 2;// Set window location to middle of the screen
                        }
                    }
                }
                else
                {
                    // For a window narrower than the working area, the height is clamped to it and
                    // a window whose bottom passes it is centred vertically. A window whose right
                    // edge passes it is centred horizontally.
                    if (Height >= wHeight) //sometimes .5 px difference prevents ==
                    {
                        Top = 0;
                        Height = wHeight;
                    }
                    else if ((Top + Height) > wHeight)
                    {
                        Top = (wHeight - Height) / 2;
                    }
                    if ((Left + Width) > wWidth)
                    {
                        Left = (wWidth - Width) / 2;
                    }
                }
            }
            // WindowMaxSize follows the current state on each size change that ResizeMainWindow
            // did not cause.
            if (WindowState == WindowState.Maximized)
            {
                PelvaNia.Properties.Settings.Default.WindowMaxSize = true;
            }
            else
            {
                PelvaNia.Properties.Settings.Default.WindowMaxSize = false;
            }
        }

        /// <summary>
        /// Sizing runs in stages. Short and narrow screens come first, then division by the scale
        /// factor from PresentationSource. It ends in one of three ways: an early maximize flag,
        /// the saved startup size clamped to the working area, or a default size for scaled
        /// displays.
        /// </summary>
        private void ResizeMainWindow()
        {
            _ResizeMainWindow = true;
            int height; //Height of the primary screen in physical pixels
            int width;  //Width of the primary screen in physical pixels
            int zoomedWidth;
            // Starting values for the two scale factors. Both are replaced by
            // TransformToDevice.M11 when a presentation source exists; otherwise these constants
            // are the divisors used below.
            double zoomedFactor = 0.8;
            double adjustedFactor = 0.720703125;
            
            // Get the primary screen size
            height = Screen.PrimaryScreen.Bounds.Height;
            width = Screen.PrimaryScreen.Bounds.Width;

            // On screens under 768 pixels high, the height is the screen height times
            // adjustedFactor, truncated: e.g. 600 x 0.720703125 = 432.4, giving 432.
            if (height < 768)
            {
                double screenDPI120Height;

                screenDPI120Height = (int)(height * adjustedFactor);

                this.MinHeight = screenDPI120Height;
                this.Height = screenDPI120Height;

                // On a 1280x720 screen the window takes the working-area height when that is less
                // than 720, otherwise 720 - 30 = 690.
                if (width == 1280 && height == _Wnd720Height)
                {
                    double workingAreaHeight = Screen.PrimaryScreen.WorkingArea.Height;
                    if (height > workingAreaHeight)
                    {
                        this.MinHeight = workingAreaHeight;
                        this.Height = workingAreaHeight;
                    }
                    else
                    {
                        this.MinHeight = _Wnd720Height - _WndMarginHeight;
                        this.Height = _Wnd720Height - _WndMarginHeight;
                    }
                }
            }

            // A screen narrower than 1024 physical pixels gets a window exactly as wide as the
            // screen.
            if (width < _VerticalMainWndWidth)
            {
                this.MinWidth = width;
                this.Width = width;
            }

            // Get the size in DPI
            PresentationSource mPresentationSrc = PresentationSource.FromVisual(Application.Current.MainWindow);
            if (mPresentationSrc != null)
            {
                // M11 is the horizontal device scale, e.g. 1.25 at 120 DPI. It is used for both
                // the width and the height corrections.
                adjustedFactor = mPresentationSrc.CompositionTarget.TransformToDevice.M11;
                zoomedFactor = mPresentationSrc.CompositionTarget.TransformToDevice.M11;
            }

            if (adjustedFactor == 1.25 && height == 768 && width == 1280)
            {
                this.Height = _Wnd768HDPI120Height;
            }


            // A vertical layout replaces the earlier size with 1024 x 738 before scaling.
            if (!Functions.getScreenOrientation()) // if the initial layout is vertical
            {
                this.Width = _VerticalMainWndWidth;
                this.Height = 738;//738+30=768
            }

            // Correct the main window's size for Windows Display Properties -> Advanced -> Make things on screen the right size
            height = (int)(this.Height / adjustedFactor);
            this.MinHeight = height;
            this.Height = height;

            // Correct the main window's size for Windows Display Properties -> Advanced -> Make things on screen the right size
            zoomedWidth = (int)(this.Width / zoomedFactor);
            this.MinWidth = zoomedWidth;
            this.Width = zoomedWidth;

            // Arrange window for actual screen area -- incase of dual monitor mode.

            if (Functions.ScreenHeight <= 768)
            {
                PelvaNia.Properties.Settings.Default.WindowMaxSize = true;
                return;
            }

            // A 1280-wide screen that is 768 high, or whose working area is 768 or lower, is also
            // flagged maximized when GDI+ reports 120 DPI or more. s_DpiX is a static cache of
            // that reading, so it is taken once per process.
            if (Functions.ScreenWidth == 1280
                && (Functions.ScreenHeight == 768 || Screen.PrimaryScreen.WorkingArea.Height <= 768))
            {
                if (s_DpiX == 0)
                {
                    WindowInteropHelper wih = new WindowInteropHelper(this);
                    IntPtr hWnd = wih.Handle;
                    System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(hWnd);
                    s_DpiX = graphics.DpiX;
                    graphics.Dispose();
                }

                if (s_DpiX >= 120)
                {
                    PelvaNia.Properties.Settings.Default.WindowMaxSize = true;
                    return;
                }
            }

            bool horizontal = Functions.getScreenOrientation();

            // Width-to-height ratio of 1024 / 738, about 1.3875, used to derive minimum heights
            // from minimum widths.
            double mainWidthHeightRatio = _VerticalMainWndWidth / 738;
            // The working area is converted to device-independent units: e.g. 1920x1040 at 1.25
            // gives 1536 x 832. A saved window at least that large in both directions is flagged
            // maximized. A window only as wide is pinned to the left at full width and centred
            // vertically if it overflows.
            if (PelvaNia.Properties.Settings.Default.WindowStartupSet == true)
            {
                // Get the saved window size
                Width = PelvaNia.Properties.Settings.Default.WindowStartupWidth;
                Height = PelvaNia.Properties.Settings.Default.WindowStartupHeight;

                double screenAreaWidth_DIP = (Screen.PrimaryScreen.WorkingArea.Width / zoomedFactor);
                double screenAreaHeight_DIP = (Screen.PrimaryScreen.WorkingArea.Height / adjustedFactor);
                if (Width >= screenAreaWidth_DIP)
                {
                    if (Height >= screenAreaHeight_DIP)
                    {
                        PelvaNia.Properties.Settings.Default.WindowMaxSize = true;
                    }
                    else
                    {
                        Left = 0;
                        Width = screenAreaWidth_DIP;
                        if ((Top + Height) > screenAreaHeight_DIP)  // main window bottom out of the screen
                        {
                            Top = (screenAreaHeight_DIP - Height) / 2;// Set window location to middle of the screen
                        }
                    }
                }
                else
                {
                    // A saved window narrower than the working area follows the same height clamp
                    // and centring rules as MainWindow_SizeChanged, in device-independent units.
                    if (Height >= screenAreaHeight_DIP) // sometimes .5 px difference prevents ==
                    {
                        Top = 0;
                        Height = screenAreaHeight_DIP;
                    }
                    else if ((Top + Height) > screenAreaHeight_DIP)
                    {
                        Top = (screenAreaHeight_DIP - Height) / 2;
                    }

                    if ((Left + Width) > screenAreaWidth_DIP)
                    {
                        Left = (screenAreaWidth_DIP - Width) / 2;
                    }
                }

                // Scaled displays also get a minimum size. Below 1.3 the minimum width is 1200 /
                // factor (960 at 1.25), otherwise 860 or 1024 by orientation. The minimum height
                // is the width / 1.3875 (about 691.9 for 960). Both are capped at the working
                // area, and a smaller current size is raised to meet them.
                if (zoomedFactor > 1)
                {
                    if (zoomedFactor < 1.3)
                    {
                        MinWidth = _HDPI120MainWndWidth / zoomedFactor;
                    }
                    else if (horizontal)
                    {
                        MinWidth = _HorizontalMainWndWidth;
                    }
                    else
                    {
                        MinWidth = _VerticalMainWndWidth;
                    }

                    MinHeight = MinWidth / mainWidthHeightRatio;
                    if (MinWidth > screenAreaWidth_DIP)
                    {
                        MinWidth = screenAreaWidth_DIP;
                    }
                    if (MinHeight > screenAreaHeight_DIP)
                    {
                        MinHeight = screenAreaHeight_DIP;
                    }

                    if (Width < MinWidth)
                    {
                        Width = MinWidth;
                    }
                    if (Height < MinHeight)
                    {
                        Height = MinHeight;
                    }
                }
            }
            else if (zoomedFactor > 1)
            {
                double zoomedMiniHeight = 0;
                double zoomedMiniWidth = 0;

                if (zoomedFactor < 1.3)
                {
                    zoomedMiniWidth = _HDPI120MainWndWidth;
                }
                else if (horizontal)
                {
                    zoomedMiniWidth = _HorizontalMainWndWidth * zoomedFactor;
                }
                else
                {
                    zoomedMiniWidth = _VerticalMainWndWidth * zoomedFactor;
                }

                if (width < zoomedMiniWidth)// if the screen width is less than the minimum width
                {
                    this.Width = width;
                }
                else
                {
                    this.Width = zoomedMiniWidth;
                }

                zoomedWidth = (int)(this.Width / (zoomedFactor));
                zoomedMiniHeight = zoomedWidth / mainWidthHeightRatio;

                this.MinWidth = zoomedWidth;
                this.Width = zoomedWidth;

                // The height is capped so that, converted back to physical pixels, it fits the
                // working-area height.
                if (zoomedMiniHeight * adjustedFactor > Screen.PrimaryScreen.WorkingArea.Height)
                {
                    zoomedMiniHeight = Screen.PrimaryScreen.WorkingArea.Height / adjustedFactor;
                }

                MinHeight = zoomedMiniHeight;
                Height = zoomedMiniHeight;
            }
        }

        /// <summary>
        /// The title is the product name, followed by " - " and the project file name only when the
        /// current task saves projects, is able to save, and has a non-empty project file name.
        /// Example: C:\P\disc.rox gives "ProductName - disc.rox".
        /// </summary>
        private void UpdateAppTitle()
        {
            Title = RxCertificates.ProductName;
            TaskUI mTaskUI = GetCurrentTask();
            // get the app base file name from the task, append it to the title, if valid
            if (mTaskUI != null && mTaskUI.TaskInfo != null)
            {
                if (mTaskUI.TaskInfo.ProjectSaveEnabled && !mTaskUI.UnableToSaveProject)
                {
                    string mProjectName = mTaskUI.ProjectFileName;
                    if (!string.IsNullOrEmpty(mProjectName))
                    {
                        Title = string.Format("{0} - {1}", Title, Path.GetFileName(mProjectName));
                    }
                }
            }
        }

        /// <summary>
        /// Saved Top and Left are used only when a startup position was stored; otherwise the
        /// window is centred. ResizeMainWindow handles the size separately.
        /// </summary>
        private void SetWindowStartupLocation()
        {
            bool valid = false;
            if (PelvaNia.Properties.Settings.Default.WindowStartupSet == true)
            {
                Top = PelvaNia.Properties.Settings.Default.WindowStartupTop;
                Left = PelvaNia.Properties.Settings.Default.WindowStartupLeft;
                WindowStartupLocation = WindowStartupLocation.Manual;
                valid = true;
            }
            if (!valid)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// Reads the machine-wide value. Only a DWORD equal to 1 means true, and any other DWORD
        /// means false. A missing key, a non-DWORD value or an exception returns defaultValue.
        /// </summary>
        internal static bool GetDefaultOnlineCategorySettingFromRegistry(bool defaultValue)
        {
            bool returnVal = defaultValue;

            try
            {
                // HKLM registry value overrides default
                string productKeyName = "Software\\Valletra\\ValletraCentral50\\Preference";

                RegistryKey mRegKey = Registry.LocalMachine.OpenSubKey(productKeyName);
                UTrace.TraceOut.Info("checking HKLM EnableOnlineCategory value.");
                if (mRegKey != null)
                {
                    object regObj = mRegKey.GetValue("EnableOnlineCategory");

                    if (regObj != null && regObj is Int32)
                    {
                        returnVal = ((int)regObj) == 1;
                        UTrace.TraceOut.Info(string.Format("Found HKLM EnableOnlineCategory value of {0}", returnVal));
                    }
                    mRegKey.Close();
                }
            }
            catch (Exception ex)
            {
                UTrace.TraceOut.Error(ex);
            }

            return returnVal;
        }

        /// <summary>
        /// The per-user registry value wins, then the machine value, then the saved setting. A
        /// per-user value that exists but is not a DWORD still skips the machine lookup, leaving
        /// the saved setting. The settings are written only on a change, e.g. saved true with a
        /// per-user 0 gives false and a Save.
        /// </summary>
        private static void LoadOnlineCategorySettingFromRegistry()
        {
            bool valFromRegistry = PelvaNia.Properties.Settings.Default.EnableOnlineCategory;

            try
            {
                // HKCU registry value overrides everything
                // store this key to do the check once.
                object valueAlreadySaved = null;
                string productKeyName = "Software\\Valletra\\ValletraCentral50\\Preference";
                RegistryKey mCurrentUserKey = Registry.CurrentUser.OpenSubKey(productKeyName);
                if (mCurrentUserKey != null)
                {
                    valueAlreadySaved = mCurrentUserKey.GetValue("EnableOnlineCategory");
                    if (valueAlreadySaved != null && valueAlreadySaved is Int32)
                    {
                        valFromRegistry = ((int)valueAlreadySaved) == 1;
                        UTrace.TraceOut.Info(string.Format("Found HKCU EnableOnlineCategory value of {0}", valFromRegistry));
                    }
                    mCurrentUserKey.Close();
                }

                // if value does not exist in user key, try hklm
                if (valueAlreadySaved == null)
                {
                    valFromRegistry = GetDefaultOnlineCategorySettingFromRegistry(valFromRegistry);
                }
            }
            catch (Exception ex)
            {
                UTrace.TraceOut.Error(ex);
            }

            // only save the value back to the local drive if necessary.
            if (valFromRegistry != PelvaNia.Properties.Settings.Default.EnableOnlineCategory)
            {
                UTrace.TraceOut.Info(string.Format("Overriding EnableOnlineCategory value with registry value of {0}", valFromRegistry));
                PelvaNia.Properties.Settings.Default.EnableOnlineCategory = valFromRegistry;
                PelvaNia.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Handed to RcPluginMgr so that plug-ins build redirect URLs through the application's
        /// Functions helper.
        /// </summary>
        private string MainWindow_OnCreateRedirectURL(string redirectParam)
        {
            return PelvaNia.Utils.Functions.CreateRedirectURL(redirectParam);
        }

        /// <summary>
        /// With UEIP on, creates the writer if it is missing and uploads a pending file when asked.
        /// With UEIP off, deletes the recorded file and drops the writer, so later WriteEntry calls
        /// are skipped. Repeated calls with the same setting change nothing beyond the upload
        /// check.
        /// </summary>
        public void SetupEnableUEIP(bool checkUploadRequired)
        {
            // Start/Stop UEIP if necessary
            if (PelvaNia.Properties.Settings.Default.EnableUEIP)
            {
                if (_usabilityWriter == null)
                {
                    UTrace.TraceOut.Info("UEIP Now Enabled");
                    _usabilityWriter = new UsabilityWriter();
                }

                if (checkUploadRequired && _usabilityWriter != null && _usabilityWriter.IsUploadRequired())
                {
                    _usabilityWriter.UploadFile();
                }
            }
            else
            {
                if (_usabilityWriter != null)
                {
                    UTrace.TraceOut.Info("UEIP Now Disabled");
                    _usabilityWriter.RemoveFile();
                    _usabilityWriter = null;
                }
            }
        }

        /// <summary>
        /// Only the first path is examined. Nothing happens for an empty array, a first path that
        /// does not exist, or a path without an extension.
        /// </summary>
        public void HandleFiles(string[] files)
        {
            // ensure there are some files to handle
            if (files.GetLength(0) == 0 || !File.Exists(files[0]))
            {
                return;
            }

            // get the file extension
            string fileExt = Path.GetExtension(files[0]).ToLower();
            if (!string.IsNullOrEmpty(fileExt))
            {
                // if rox, valletra handle
                if (fileExt == ".rox" || fileExt == ".valletra")
                {
                    OpenProjectFile(files[0]);
                }
                else
                {
                    // query PluginMgr's FileAssociations for this file type
                    string taskKey = string.Empty;
                    // Other file types go to the task that FileAssociations registers for the
                    // extension; it is selected and given the whole array. When no task is found,
                    // the home category is shown instead.
                    FileAssociation fileAssoc = PluginMgr.Current.FileAssociations.GetItem(fileExt);
                    if (fileAssoc != null && !string.IsNullOrEmpty(fileAssoc.TaskKey))
                    {
                        taskKey = fileAssoc.TaskKey;
                    }

                    // see if we got a valid task back
                    Task mTask = PluginMgr.Current.TaskList[taskKey];
                    if (mTask != null)
                    {
                        // now select the task, get back the task UI and call the Find function on it
                        TaskUI mTaskUI = PluginMgr.Current.SelectTask(mTask);
                        if (mTaskUI != null)
                        {
                            mTaskUI.HandleFiles(files);
                        }
                    }
                    else
                    {
                        // switch to the home page
                        this._CategoryList.SelectCategory(PluginMgr.Current.CategoryList["Home"]);
                    }
                }
            }
        }

        private void _NWMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            this._mouseOverNWMenu = false;
        }

        private void _NWMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            this._mouseOverNWMenu = true;
        }

        /// <summary>
        /// Tunnelling preview events reach the window before the menu, so
        /// MainWindow_PreviewMouseDown clears this flag first and a click on the menu then sets it
        /// again.
        /// </summary>
        private void _NWMenu_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this._focusFileMenu = true;
        }

        /// <summary>
        /// A click outside the menu records the focused element before the click moves focus, so
        /// Alt can return to it later.
        /// </summary>
        private void MainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this._mouseOverNWMenu)
            {
                this._previouslyFocused = Keyboard.FocusedElement;
            }

            this._focusFileMenu = false;
        }

        /// <summary>
        /// Key-up events not yet handled are re-raised on the current task's UI with the same event
        /// arguments.
        /// </summary>
        private void MainWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            UTrace.TraceOut.Info("--Entering MainWindow_PreviewKeyUp({0})", e.Key.ToString());

            if (!e.Handled)
            {
                TaskUI mTaskUI = GetCurrentTask();
                if (mTaskUI != null)
                {
                    mTaskUI.RaiseEvent(e);
                }
            }

            UTrace.TraceOut.Info("--Leaving MainWindow_PreviewKeyUp({0})", e.Key.ToString());
        }

        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            UTrace.TraceOut.Info("--Entering MainWindow_KeyUp({0})", e.Key.ToString());

            if (!e.Handled)
            {
                TaskUI mTaskUI = GetCurrentTask();
                if (mTaskUI != null)
                {
                    mTaskUI.RaiseEvent(e);
                }
            }

            UTrace.TraceOut.Info("--Leaving MainWindow_KeyUp({0})", e.Key.ToString());
        }

        /// <summary>
        /// Alt switches between the file menu and the element focused before it. The first press
        /// with the pointer off the menu records focus and enters file-menu mode. With the pointer
        /// over the menu it focuses FileMenu directly. A later press gives focus back to the
        /// recorded element and consumes the key.
        /// </summary>
        void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UTrace.TraceOut.Info("--Entering MainWindow_PreviewKeyDown({0})", e.Key.ToString());

            switch (e.Key)
            {
                case Key.System:
                    switch (e.SystemKey)
                    {
                        case Key.LeftAlt:
                        case Key.RightAlt:
                            if (!this._mouseOverNWMenu && (this._previouslyFocused == null || !this._focusFileMenu))
                            {
                                this._focusFileMenu = true;
                                this._previouslyFocused = Keyboard.FocusedElement;
                            }
                            else if (this._mouseOverNWMenu && !this._NWMenu.IsSubmenuOpen && !this._NWMenu.FileMenu.IsFocused)
                            {
                                this._focusFileMenu = true;
                                this._NWMenu.FileMenu.Focus();
                                e.Handled = true; // known limitation: alt-enter/return on a submenu will cause that submenu to open and then immediately close
                            }
                            else if (this._previouslyFocused != null)
                            {
                                this._focusFileMenu = false;
                                this._previouslyFocused.Focus();
                                this._previouslyFocused = null;
                                e.Handled = true;
                            }
                            break;
                    }
                    break;
                // Escape with no menu item open or focused records the current focus. Escape
                // inside the menu with its submenu closed gives focus back to the recorded element
                // and consumes the key.
                case Key.Escape:
                    if (!this._NWMenu.IsSubmenuOpen && !this._NWMenu.FileMenu.IsFocused && !this._NWMenu.IsMenuItemFocused)
                    {
                        this._previouslyFocused = Keyboard.FocusedElement;
                        this._focusFileMenu = false;
                    }
                    else if (this._previouslyFocused != null && !this._NWMenu.IsSubmenuOpen)
                    {
                        this._focusFileMenu = false;
                        this._previouslyFocused.Focus();
                        this._previouslyFocused = null;
                        e.Handled = true;
                    }
                    break;
            }

            // Keys still unhandled after the menu logic go on to the current task.
            if (!e.Handled)
            {
                TaskUI mTaskUI = GetCurrentTask();
                if (mTaskUI != null)
                {
                    mTaskUI.RaiseEvent(e);
                }
            }

            UTrace.TraceOut.Info("--Leaving MainWindow_PreviewKeyDown({0})", e.Key.ToString());
        }

        void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            UTrace.TraceOut.Info("--Entering MainWindow_KeyDown({0})", e.Key.ToString());

            e.Handled = false;

            switch (e.Key)
            {
                case Key.F1:
                    OnHelp();
                    e.Handled = true;
                    break;
                case Key.N:
                    // Modifiers must equal Control exactly, so Ctrl+Shift+N and similar
                    // combinations fall through to the task.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        OnNewProject();
                        e.Handled = true;
                    }
                    break;
                case Key.O:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        OnOpenProject();
                        e.Handled = true;
                    }
                    break;
                case Key.S:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        OnSaveProject();
                        e.Handled = true;
                    }
                    break;
                // Navigation keys pressed outside the menu update the remembered focus and leave
                // file-menu mode. They are not consumed.
                case Key.Tab:
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                    if (!this._NWMenu.IsSubmenuOpen && !this._NWMenu.FileMenu.IsFocused)
                    {
                        this._previouslyFocused = Keyboard.FocusedElement;
                        this._focusFileMenu = false;
                    }
                    break;
            }

            if (!e.Handled)
            {
                TaskUI mTaskUI = GetCurrentTask();
                if (mTaskUI != null)
                {
                    mTaskUI.RaiseEvent(e);
                }
            }

            UTrace.TraceOut.Info("--Leaving MainWindow_KeyDown({0})", e.Key.ToString());
        }


        /// <summary>
        /// Blocks until the message's task is current. If another task is shown, the message's task
        /// is marked NeedsAttention, and the loop sleeps 10 ms and pumps the dispatcher with
        /// DoEvents until the user switches to it or closing starts. A call without a task, or
        /// without the active-tasks view, shows the box at once.
        /// </summary>
        MessageBoxResult Current_OnShowMsgBox(TaskUI taskUI, string messageText, MessageBoxButton buttonStyle, MessageBoxImage imageStyle, int focusedButtonIdx, bool promptShowAgain, out bool dontShowAgain)
        {
            // Counts this call so that OnClosing can postpone the close while it is pending.
            _waitingMsgBoxCount++;
            bool dontWait = false;
            if (taskUI == null || _activeTasksView == null)
            {
                dontWait = true;
            }

            // check if we are on the taskUI for this message bozx
            if (taskUI != null && GetCurrentTask() != taskUI)
            {
                taskUI.NeedsAttention = true;
            }

            while (!dontWait && !_isClosing)
            {
                if (GetCurrentTask() == taskUI)
                {
                    dontWait = true;
                }
                else
                {
                    // insert small sleep to let the UI become responsive again
                    System.Threading.Thread.Sleep(10);
                    (System.Windows.Application.Current as ApplicationBase).DoEvents();
                }
            }

            if (taskUI != null)
            {
                taskUI.NeedsAttention = false;
            }

            // show the msgbox
            MessageBoxResult retVal = MessageBoxResult.None;
            // Once closing, no box is shown; the result is MessageBoxResult.None and dontShowAgain
            // is false.
            if (!_isClosing)
            {
                // does the messagebox have a "don't show again" checkbox?
                if (promptShowAgain)
                {
                    retVal = MessageBoxWindow.Show(RxCertificates.ProductName, messageText, buttonStyle, imageStyle, out dontShowAgain);
                }
                else
                {
                    dontShowAgain = false;

                    // does this msg box have a focused button?
                    if (-1 == focusedButtonIdx)
                    {
                        retVal = MessageBoxWindow.Show(RxCertificates.ProductName, messageText, buttonStyle, imageStyle);
                    }
                    else
                    {
                        retVal = MessageBoxWindow.Show(RxCertificates.ProductName, messageText, buttonStyle, imageStyle, (MessageBoxWindow.ButtonIdx)focusedButtonIdx);
                    }
                }
            }
            else
            {
                dontShowAgain = false;
            }
            _waitingMsgBoxCount--;

            // check if we're closing and have waited for the msg box to close
            if (_waitingMsgBoxCount == 0 && _retryClose)
            {
                Close();
            }

            return retVal;
        }

        void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            HwndSource hwndSource = HwndSource.FromHwnd(helper.Handle);

            hwndSource.AddHook(WndProc);
        }

        /// <summary>
        /// Only the AutoPlay query is answered. A reply of 1 tells the shell to cancel AutoPlay;
        /// all other messages pass through unhandled.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int returnValue = 0;

            handled = false;
            if (msg == _QueryCancelAutoPlayMsgID)
            {
                handled = true;
                returnValue = 1;
            }


            return new IntPtr(returnValue);
        }

        /// <summary>
        /// Lock requests nest. Two locks and one unlock leave the grid disabled; the second unlock
        /// brings the count to 0 and enables it.
        /// </summary>
        void Current_OnLockUI(bool lockUI)
        {
            if (lockUI)
            {
                Interlocked.Increment(ref _LockCount);
                _MainWindow.IsEnabled = false;
            }
            else
            {
                if (Interlocked.Decrement(ref _LockCount) == 0)
                {
                    _MainWindow.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The key is tried first as a category, then as a task. Returns false for a null or empty
        /// key, or when neither list has it. When _CategoryList is null, a category key falls
        /// through to the task lookup.
        /// </summary>
        public bool Navigate(string key)
        {
            bool didNavigate = false;
            if (!string.IsNullOrEmpty(key))
            {
                Category cat = PluginMgr.Current.CategoryList[key];
                if (cat != null && _CategoryList != null)
                {
                    _CategoryList.SelectCategory(cat);
                    didNavigate = true;
                }
                else
                {
                    Task task = PluginMgr.Current.TaskList[key];
                    if (task != null)
                    {
                        PluginMgr.Current.SelectTask(task);
                        didNavigate = true;
                    }
                    else
                    {
                        UTrace.TraceOut.Error("GUID not valid. Cannot Navigate to {0}", key);
                    }
                }
            }

            return didNavigate;
        }

        /// <summary>
        /// Each stage runs only if nothing has cancelled yet. Tasks may refuse through QueryClose,
        /// and busy tasks are listed in an error box. Modified projects are then offered for
        /// saving, and pending message boxes postpone the close. Finally the restore bounds and the
        /// maximized state are saved.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // The first task whose QueryCloseArgs.CanClose is false cancels the close and stops
            // the loop.
            if (e.Cancel == false)
            {
                // Each active task may refuse the close, e.g. while it reads a disc.
                foreach (TaskUI taskUI in PluginMgr.Current.ActiveTaskUIList)
                {
                    QueryCloseArgs queryCloseArgs = new QueryCloseArgs();
                    RcTaskCommands.QueryClose.Execute(queryCloseArgs, taskUI);
                    if (!queryCloseArgs.CanClose)
                    {
                        e.Cancel = true;
                        break;
                    }
                }
            }

            if (e.Cancel == false)
            {
                if (_activeTasksView != null && !_activeTasksView.View.IsEmpty)
                {
                    StringBuilder sb = new StringBuilder();
                    // first becomes true after the first busy task, so later names get a ", "
                    // separator. Two busy tasks, Copy and Burn, give the text "Copy", "Burn"
                    // including the quotes.
                    bool first = false;
                    foreach (TaskUI taskUI in _activeTasksView.View)
                    {
                        if (taskUI.Busy == true)
                        {
                            if (first == true)
                            {
                                sb.Append(", ");
                            }

                            first = true;
                            sb.AppendFormat("\"{0}\"", taskUI.TaskInfo.DisplayName);
                        }
                    }

                    if (first == true)
                    {
                        MessageBoxWindow.Show(RxCertificates.ProductName, PelvaNia.Properties.Resources.RcsTasksBusyFormat(sb.ToString()), MessageBoxButton.OK, MessageBoxImage.Error);
                        e.Cancel = true;
                    }
                }
            }

            if (e.Cancel == false && PelvaNia.Properties.Settings.Default.PromptToSaveOnExit)
            {
                // Skipped on the retried close, since the prompts already ran before the close was
                // postponed.
                if (!_retryClose && _activeTasksView != null && !_activeTasksView.View.IsEmpty)
                {
                    FileArgs args = new PelvaNia.Framework.FileArgs();
                    foreach (TaskUI taskUI in _activeTasksView.View)
                    {
                        if (taskUI.TaskInfo.ProjectSaveEnabled)
                        {
                            if (taskUI.ProjectModified)
                            {
                                // A project that can be saved gets a Yes/No/Cancel save prompt. A
                                // project that cannot be saved is first brought to the front if
                                // another task is current, then the user is asked whether to
                                // continue. The first refusal stops the loop.
                                if (!taskUI.UnableToSaveProject)
                                {
                                    e.Cancel = !PromptAndSaveProject(taskUI);
                                }
                                else
                                {
                                    TaskUI currTaskUI = GetCurrentTask();
                                    if (currTaskUI != null && currTaskUI.TaskInfo.Key != taskUI.TaskInfo.Key)
                                    {
                                        PluginMgr.Current.SelectTask(taskUI.TaskInfo);
                                    }
                                    e.Cancel = !PromptAndContinueProject(taskUI);
                                }
                            }
                        }
                        if (e.Cancel)
                        {
                            break;
                        }
                    }
                }
            }

            if (!e.Cancel)
            {
                //normal close
                _isClosing = true;
                // Message boxes still waiting in Current_OnShowMsgBox see _isClosing and return.
                // The close is cancelled now and retried by the last of them.
                if (_waitingMsgBoxCount > 0)
                {
                    // there is still a message box open....
                    _retryClose = true;
                    e.Cancel = true;
                }
            }

            //Save the window position when exit
            if (!e.Cancel)
            {
                // RestoreBounds holds the normal-state bounds even while maximized. The next start
                // therefore gets a usable restored size, with WindowMaxSize recording the
                // maximized state.
                PelvaNia.Properties.Settings.Default.WindowStartupTop = RestoreBounds.Top;
                PelvaNia.Properties.Settings.Default.WindowStartupLeft = RestoreBounds.Left;
                PelvaNia.Properties.Settings.Default.WindowStartupWidth = RestoreBounds.Width;
                PelvaNia.Properties.Settings.Default.WindowStartupHeight = RestoreBounds.Height;

                if (WindowState == WindowState.Maximized)
                {
                    PelvaNia.Properties.Settings.Default.WindowMaxSize = true;
                }
                else
                {
                    PelvaNia.Properties.Settings.Default.WindowMaxSize = false;
                }

                // WindowStartupSet makes SetWindowStartupLocation and ResizeMainWindow use these
                // values on the next start.
                PelvaNia.Properties.Settings.Default.WindowStartupSet = true;
                PelvaNia.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Returns false without blocking when ForceShutdown is set, and true at once when already
        /// blocked. Otherwise it returns the result of registering the formatted reason for the
        /// window handle, which also becomes _BlockShutdown.
        /// </summary>
        public bool CreateBlockReasonForShutdown()
        {
            if (RxCertificates.ForceShutdown)
            {
                return false;
            }

            if (_BlockShutdown)
            {
                return true;
            }

            // hanlde code for this hook
            IntPtr mHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            string reasonMessage = string.Format(PelvaNia.Properties.Resources.RcsWaitingForBurnWhenShutdown, RxCertificates.ProductName);

            _BlockShutdown = ShutdownBlockReasonCreate(mHandle, reasonMessage);

            return _BlockShutdown;
        }

        /// <summary>
        /// Returns true when nothing is blocked or the reason was removed. If removal fails the
        /// flag stays set, so SystemEvents_SessionEnding keeps refusing.
        /// </summary>
        public bool DestroyBlockReasonForShutdown()
        {
            if (!_BlockShutdown)
            {
                return true;
            }

            // hanlde code for this hook
            IntPtr mHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            if (ShutdownBlockReasonDestroy(mHandle))
            {
                _BlockShutdown = false;
                return true;
            }

            return false;
        }

        #region System Event Handlers

        /// <summary>
        /// Cancelling refuses the logoff or shutdown while a block reason is held.
        /// </summary>
        void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (_BlockShutdown)
            {
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
            return;
        }

        /// <summary>
        /// On suspend, with Windows NT major version 6 or later, each active task in progress is
        /// cancelled. If the visible progress panel belongs to a cancelled task, it switches to its
        /// cancel state. One box then lists the drives of all cancelled tasks.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                if (System.Environment.OSVersion.Platform == PlatformID.Win32NT && System.Environment.OSVersion.Version.Major >= 6)
                {
                    string publisherNames = null;
                    bool somethingCanceled = false;
                    TaskUIs taskUIs = PluginMgr.Current.ActiveTaskUIList;
                    // The foreach casts each entry of ActiveTaskUIList to RcTaskUI.
                    foreach (RcTaskUI item in taskUIs)
                    {
                        if (item.TaskUIState == TaskUIState.InProgress)
                        {
                            // Drive texts are joined with ", ", starting from null, which
                            // concatenation treats as empty.
                            publisherNames += (publisherNames == null ? "" : ", ") + item.ProgressData.DriveText;
                            ProgressInfo.CancelCommand.Execute(null, item.ProgressData.CommandTarget);
                            if (item.ProgressData == _ProgressPanel.ProgressData) _ProgressPanel.RaiseEvent(new RoutedEventArgs(ProgressErrorCompletePanel.ShowCancelEvent));
                            somethingCanceled = true;
                        }
                    }
                    if (somethingCanceled)
                    {
                        MessageBox.Show(this, PelvaNia.Properties.Resources.RcsProjectCancelledBySuspendFormat(RxCertificates.ProductName, publisherNames), RxCertificates.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }

        #endregion System Event Handlers

        /// <summary>
        /// A new project is started only when the current task is idle; a busy task shows a message
        /// with its name instead.
        /// </summary>
        public void OnNewProject()
        {
            TaskUI mTaskUI = GetCurrentTask();
            if (mTaskUI != null)
            {
                if (!mTaskUI.Busy)
                {
                    PluginCommands.FileNewCommand.Execute(null, mTaskUI);
                    UpdateAppTitle();
                }
                else
                    MessageBoxWindow.Show(RxCertificates.ProductName, PelvaNia.Properties.Resources.RcsCannotOpenProjectFormat(mTaskUI.TaskInfo.DisplayName), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Nothing happens when no task is current, nothing has changed, or the task cannot save.
        /// </summary>
        public void OnSaveProject()
        {
            TaskUI mTaskUI = GetCurrentTask();
            if ((mTaskUI != null) && mTaskUI.ProjectModified && !mTaskUI.UnableToSaveProject)
            {
                PluginCommands.FileSaveCommand.Execute(null, mTaskUI);
                UpdateAppTitle();
            }
        }

        public void OnSaveProjectAs()
        {
            TaskUI mTaskUI = GetCurrentTask();
            if (mTaskUI != null)
            {
                // Keeps only the file-name part of ProjectFileName before Save As, e.g.
                // C:\Disc\a.rox becomes a.rox. This happens even when the save itself is then
                // skipped.
                mTaskUI.ProjectFileName = Path.GetFileName(mTaskUI.ProjectFileName);
            }
            if ((mTaskUI != null) && (!mTaskUI.UnableToSaveProject))
            {
                PluginCommands.FileSaveAsCommand.Execute(null, mTaskUI);
                UpdateAppTitle();
            }
        }

        /// <summary>
        /// Keeps a most-recent-first list of at most five paths. An existing entry moves to the
        /// front; otherwise entries beyond four are dropped before the insert. Examples:
        /// [a,b,c,d,e] plus f gives [f,a,b,c,d], and plus c gives [c,a,b,d,e]. StringCollection
        /// compares case-sensitively, so paths that differ only in case are separate entries.
        /// </summary>
        public void AddRecentProject(string projectPath)
        {
            if (PelvaNia.Properties.Settings.Default.RecentProjects == null)
            {
                PelvaNia.Properties.Settings.Default.RecentProjects = new System.Collections.Specialized.StringCollection();
            }

            if (PelvaNia.Properties.Settings.Default.RecentProjects.Contains(projectPath))
            {
                PelvaNia.Properties.Settings.Default.RecentProjects.Remove(projectPath);
            }

            while (PelvaNia.Properties.Settings.Default.RecentProjects.Count > 4) // Maintain a maximum of 5 recent projects in the list
            {
                PelvaNia.Properties.Settings.Default.RecentProjects.RemoveAt(PelvaNia.Properties.Settings.Default.RecentProjects.Count - 1);
            }

            PelvaNia.Properties.Settings.Default.RecentProjects.Insert(0, projectPath);
            PelvaNia.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The dialog starts in ProjectSavePath, whose getter creates the default project folder
        /// when needed.
        /// </summary>
        public void OnOpenProject()
        {
            System.Windows.Forms.OpenFileDialog mOpenDlg = new System.Windows.Forms.OpenFileDialog();
            mOpenDlg.ValidateNames = true;
            mOpenDlg.Multiselect = false;
            mOpenDlg.RestoreDirectory = true;
            mOpenDlg.CheckFileExists = true;
            mOpenDlg.FilterIndex = 0;
            mOpenDlg.InitialDirectory = ProjectSavePath;
            mOpenDlg.Filter = PelvaNia.Properties.Resources.RcsProjectLoadFilter;

            if (mOpenDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                OpenProjectFile(mOpenDlg.FileName);
            }
        }

        /// <summary>
        /// The file is parsed and its task selected. A busy task is refused, unsaved changes are
        /// offered for saving, and only then does the open command run. Any other extension, an
        /// invalid file, an unknown task or a disabled task shows the load error.
        /// </summary>
        public void OpenProjectFile(string projectFileName)
        {
            string extension = System.IO.Path.GetExtension(projectFileName).ToLower();
            if (extension == ".rox" || extension == ".valletra")
            {
                Framework.ProjectFileInfo pfi = null;
                Framework.LegacyProjectFileInfo lpfi = null;
                Task t = null;

                // .valletra files go through the legacy reader and name their task by NewTaskGuid;
                // .rox files name it by TaskKey.
                if (extension == ".valletra")
                {
                    lpfi = new Framework.LegacyProjectFileInfo(projectFileName);
                    if (lpfi.Valid)
                    {
                        t = PluginMgr.Current.TaskList[lpfi.NewTaskGuid];
                    }
                }

                else
                {
                    pfi = Framework.RcProjectFile.ProjectLoadFile(projectFileName);
                    if (pfi.Valid)
                    {
                        t = PluginMgr.Current.TaskList[pfi.TaskKey];
                    }
                }

                if (t != null && t.State != Task.TaskState.Disabled)
                {
                    TaskUI taskUI = PluginMgr.Current.SelectTask(t);
                    bool fileOpenFailed = false;
                    // verify the taskUI object
                    if (taskUI != null)
                    {
                        // ensure this task is not busy doing something else
                        if (taskUI.Busy)
                        {
                            MessageBoxWindow.Show(RxCertificates.ProductName, PelvaNia.Properties.Resources.RcsCannotOpenProjectFormat(taskUI.TaskInfo.DisplayName), MessageBoxButton.OK, MessageBoxImage.Hand);
                            fileOpenFailed = true;
                        }
                        else
                        {
                            // ensure we save unsaved changes
                            if (taskUI.ProjectModified)
                            {
                                fileOpenFailed = !PromptAndSaveProject(taskUI);
                            }
                        }
                    }
                    else
                    {
                        MessageBoxWindow.Show(RxCertificates.ProductName, PelvaNia.Properties.Resources.RcsProjectLoadErrorFormat(projectFileName), MessageBoxButton.OK, MessageBoxImage.Hand);
                        fileOpenFailed = true;
                    }

                    // finally, open the file
                    if (!fileOpenFailed)
                    {
                        // A successful open makes the file's folder the new ProjectSavePath and
                        // puts the file at the top of the recent list before the task loads it.
                        this.ProjectSavePath = Path.GetDirectoryName(projectFileName);
                        AddRecentProject(projectFileName);

                        // pfi is set only on the .rox path, so it decides between the current and
                        // the legacy open command.
                        if (pfi != null)
                        {
                            PluginCommands.FileOpenCommand.Execute(pfi, taskUI);
                        }
                        else
                        {
                            PluginCommands.FileOpenLegacyCommand.Execute(lpfi, taskUI);
                        }
                        UpdateAppTitle();
                    }
                }
                else
                {
                    MessageBoxWindow.Show(RxCertificates.ProductName, PelvaNia.Properties.Resources.RcsProjectLoadErrorFormat(projectFileName), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                MessageBoxWindow.Show(RxCertificates.ProductName, PelvaNia.Properties.Resources.RcsProjectLoadErrorFormat(projectFileName),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Returns true to go on. Yes saves and goes on unless the save was cancelled, No goes on
        /// without saving, and Cancel stops. Any other result also counts as going on.
        /// </summary>
        bool PromptAndSaveProject(TaskUI taskUI)
        {
            MessageBoxResult userRes = MessageBoxWindow.Show(RxCertificates.ProductName, PelvaNia.Properties.Resources.RcsPromptForProjectSaveFormat(taskUI.TaskInfo.DisplayName),
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            bool cancel = false;
            switch (userRes)
            {
                case MessageBoxResult.Yes:
                    FileArgs saveArgs = new FileArgs();
                    PluginCommands.FileSaveCommand.Execute(saveArgs, taskUI);
                    if (saveArgs.Cancelled)
                    {
                        cancel = true;
                    }
                    break;
                case MessageBoxResult.No:
                    break;
                case MessageBoxResult.Cancel:
                    cancel = true;
                    break;
            }

            return !cancel;
        }

        /// <summary>
        /// Returns true only for No. Yes and Cancel both return false, which keeps the window open
        /// when OnClosing calls it.
        /// </summary>
        bool PromptAndContinueProject(TaskUI taskUI)
        {
            bool cancel = false;
            StringBuilder message = new StringBuilder(PelvaNia.Properties.Resources.RcsStagedFiles);
            message.Append(" ");
            message.Append(PelvaNia.Properties.Resources.RcsStagedExitPrompt);
            MessageBoxResult userRes = MessageBoxWindow.Show(RxCertificates.ProductName, message.ToString(),
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            switch (userRes)
            {
                case MessageBoxResult.Yes:
                    cancel = true;
                    break;
                case MessageBoxResult.No:
                    break;
                case MessageBoxResult.Cancel:
                    cancel = true;
                    break;
            }

            return !cancel;
        }

        /// <summary>
        /// Closing this window ends the whole application.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The current task gets the first chance through HelpCommand. The general help opens only
        /// when no task has set HelpArgs.Handled.
        /// </summary>
        public void OnHelp()
        {
            HelpArgs helpArgs = new HelpArgs();

            TaskUI curTask = GetCurrentTask();
            if (curTask != null)
            {
                PluginCommands.HelpCommand.Execute(helpArgs, curTask);
            }

            if (!helpArgs.Handled)
            {
                // Open default help page for the main window (ie. not launched by a task)
                Help.LaunchHelp();
            }
        }

        /// <summary>
        /// Follows the same pattern with TutorialCommand and the general tutorial.
        /// </summary>
        public void OnTutorials()
        {
            HelpArgs helpArgs = new HelpArgs();

            TaskUI curTask = GetCurrentTask();
            if (curTask != null)
            {
                PluginCommands.TutorialCommand.Execute(helpArgs, curTask);
            }

            if (!helpArgs.Handled)
            {
                // Open default help page for the main window (ie. not launched by a task)
                Help.LaunchTutorial();
            }
        }

        /// <summary>
        /// Opens a modal options dialog owned by this window for the task that asked for it.
        /// </summary>
        void Current_OnShowOptionsDlg(Task callingTask)
        {
            MainOptions dlg = new MainOptions(callingTask);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        public void OnAbout()
        {
            AboutWindow dlg = new AboutWindow();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Reads the current item of the view that SelectTask placed in _PluginArea.DataContext.
        /// Returns null before any selection or when the context is not a CollectionViewSource.
        /// </summary>
        public TaskUI GetCurrentTask()
        {
            TaskUI currentTask = null;

            if (_PluginArea.DataContext is CollectionViewSource)
            {
                currentTask = (TaskUI)(_PluginArea.DataContext as CollectionViewSource).View.CurrentItem;
            }
            return currentTask;
        }

        // Add handler for the event in PluginMgr
        void Current_OnEnableAnimations(bool bEnabled)
        {
            _DefaultGuideBtn.EnableAnimations = bEnabled;
        }

        /// <summary>
        /// Hiding the online category also resets the startup key to "Home" if it named that
        /// category, so the startup key never points at a hidden category.
        /// </summary>
        void Current_OnEnableOnlineCategory(bool bEnabled)
        {
            Category onlineCategory = PluginMgr.Current.CategoryList["Online"];
            if (onlineCategory != null)
            {
                onlineCategory.DisplayLocation = bEnabled ? DisplayLocation.CategoryShelf : DisplayLocation.None;

                if (!bEnabled && onlineCategory.Key == PelvaNia.Properties.Settings.Default.StartupKey)
                {
                    PelvaNia.Properties.Settings.Default.StartupKey = "Home";
                }
            }
        }

        /// <summary>
        /// Starts the spinner before an embedded task is built. Current_OnEmbeddedTaskUIPostCreate
        /// stops it, except for guide pages.
        /// </summary>
        void Current_OnEmbeddedTaskUIPreCreate(EmbeddedTask task)
        {
            if (PelvaNia.Properties.Settings.Default.EnableAnimations)
            {
                (BusySpinner.FindResource("StartLaunchTaskAnimation") as Storyboard).Begin(this);
            }
        }

        void Current_OnEmbeddedTaskUIPostCreate(TaskUI taskUI)
        {
            if (!(taskUI is RcGuidePageTaskUI))
            {
                if (PelvaNia.Properties.Settings.Default.EnableAnimations)
                {
                    (BusySpinner.FindResource("StopLaunchTaskAnimation") as Storyboard).Begin(this);
                }
            }

            // Tasks that save projects get the title handler. Every non-null task gets the Busy
            // handler that drives the shutdown block.
            if (taskUI != null && taskUI.TaskInfo.ProjectSaveEnabled)
            {
                taskUI.PropertyChanged += new PropertyChangedEventHandler(taskUI_PropertyChanged);
            }

            if (taskUI != null)
            {
                taskUI.PropertyChanged += new PropertyChangedEventHandler(taskUI_BusyChanged);
            }
        }

        /// <summary>
        /// A logoff or shutdown is blocked while any active task is busy, and no longer once none is.
        /// </summary>
        void taskUI_BusyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Busy is recomputed over all active tasks on each change. With two busy tasks, one
            // finishing keeps the block and the second one finishing removes it.
            if (e.PropertyName == "Busy")
            {
                bool busy = false;
                foreach (TaskUI taskUI in PluginMgr.Current.ActiveTaskUIList)
                {
                    busy = busy || taskUI.Busy;
                }

                if (busy)
                {
                    CreateBlockReasonForShutdown();
                }
                else
                {
                    DestroyBlockReasonForShutdown();
                }
            }
        }

        /// <summary>
        /// Only UnableToSaveProject affects the title, because UpdateAppTitle omits the project
        /// name when a task cannot save.
        /// </summary>
        void taskUI_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "UnableToSaveProject":
                    UpdateAppTitle();
                    break;
            }
        }

        /// <summary>
        /// Cursor changes from tasks that are not current are ignored; only the current task sets
        /// the task-area cursor.
        /// </summary>
        void Current_OnTaskAreaCursorChange(TaskUI task)
        {
            if (task != null && task == GetCurrentTask())
            {
                TaskAreaGrid.Cursor = task.Cursor;
            }
        }

        /// <summary>
        /// While UEIP is on, each ordinary selection is logged to the usage file with the time and
        /// the task key.
        /// </summary>
        void Current_OnTaskSelected(TaskUI taskUISelected)
        {
            SelectTask(taskUISelected, _activeTasksView);

            if (_usabilityWriter != null)
            {
                _usabilityWriter.WriteEntry(System.DateTime.Now, taskUISelected.TaskInfo.Key);
            }
        }

        /// <summary>
        /// Guide pages receive the current window size on selection. Only guide pages in the
        /// "Online" category are logged.
        /// </summary>
        void Current_OnGuidePageTaskSelected(TaskUI taskUISelected)
        {
            SelectTask(taskUISelected, _GuidePageTasksView);

            if (taskUISelected is RcGuidePageTaskUI)
            {
                ((RcGuidePageTaskUI)taskUISelected).OnMainWindowSizeChanged(this.ActualHeight, this.ActualWidth);
            }

            if (taskUISelected.TaskInfo.CategoryKey == "Online")
            {
                if (_usabilityWriter != null)
                {
                    _usabilityWriter.WriteEntry(System.DateTime.Now, taskUISelected.TaskInfo.Key);
                }
            }
        }

        /// <summary>
        /// Updates the DataContext and current item, the title bar, the watermark, the default-page
        /// button and the category highlight. It then activates the task, either after the
        /// transition storyboard or at once.
        /// </summary>
        private void SelectTask(TaskUI taskUISelected, CollectionViewSource viewSource)
        {
            /*
             * u need to set the datacontext, so the guide controls can access
             * items from the collection view source. if u give it the item
             * (taskUISelected) directly, it will nullref when u try to access
             * object.OnTaskSelect from the xaml.
             */

            if (viewSource != null && viewSource.View != null && taskUISelected != null && taskUISelected.TaskInfo != null)
            {
                // Update the LowestTitleBar collection view source adapter
                _PluginArea.DataContext = viewSource;
                viewSource.View.MoveCurrentTo(taskUISelected);

                _TitleBarText.Text = taskUISelected.TaskInfo.DisplayName;
                if(taskUISelected.TaskInfo.Category != null)
                {
                    WatermarkIcon = taskUISelected.TaskInfo.Category.WatermarkIcon;
                }

                // Display the Set/Clear default startup page buttons
                if (taskUISelected.TaskInfo is GuidePageTask)
                {
                    _DefaultGuideBtn.Visibility = Visibility.Visible;

                    // Before the button is loaded, its checked state is set by the Loaded handler
                    // instead, which reads the current task at that point.
                    if (_DefaultGuideBtn.IsLoaded)
                    {
                        _DefaultGuideBtn.IsChecked = (taskUISelected.TaskInfo.CategoryKey == PelvaNia.Properties.Settings.Default.StartupKey);
                    }
                    else
                    {
                        _DefaultGuideBtn.Loaded += _DefaultGuideBtn_Loaded;
                    }
                }
                else
                {
                    _DefaultGuideBtn.Visibility = Visibility.Hidden;
                }

                _CategoryList.HighlightCategory(taskUISelected.TaskInfo.Category);

                _focusFileMenu = false; // we always default to false so the normal, non-file pane is visible initially + set to false every time we move to a new task

                // The storyboard runs only with animations on and a render tier above 0; the task
                // is then activated from _bumpTransition_Completed. Passing true to Begin makes
                // the storyboard controllable.
                if (_bumpTransition != null && PluginMgr.Current.EnableAnimations && System.Windows.Media.RenderCapability.Tier > 0)
                {
                    _bumpTransitionTaskUI = taskUISelected;
                    _bumpTransition.Begin(this, true);
                }
                else
                {
                    PluginCommands.ActivateCommand.Execute(null, taskUISelected);
                }

                UpdateAppTitle();
            }
        }

        /// <summary>
        /// Falls back to the current task when no target was stored.
        /// </summary>
        void _bumpTransition_Completed(object sender, EventArgs e)
        {
            PluginCommands.ActivateCommand.Execute(null, _bumpTransitionTaskUI != null ? _bumpTransitionTaskUI : GetCurrentTask());
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes itself after setting the animation flag and the
        /// checked state.
        /// </summary>
        void _DefaultGuideBtn_Loaded(object sender, RoutedEventArgs e)
        {
            _DefaultGuideBtn.EnableAnimations = PluginMgr.Current.EnableAnimations;

            TaskUI guidePage = GetCurrentTask();

            if (guidePage != null && guidePage.TaskInfo is GuidePageTask)
            {
                _DefaultGuideBtn.IsChecked = (guidePage.TaskInfo.CategoryKey == PelvaNia.Properties.Settings.Default.StartupKey);
            }
            _DefaultGuideBtn.Loaded -= _DefaultGuideBtn_Loaded;
        }

        /// <Summary>
        /// Launch an Extenal App from a link here
        /// </Summary>
        void Current_OnLauncherTaskSelected(LauncherTask taskSelected)
        {
            // A gray launcher with a URL only starts that URL and returns. Otherwise LaunchPath is
            // looked up under the machine's App Paths key. Its default value gives the executable,
            // and the first entry of its Path value gives the working directory, falling back to
            // the executable's folder. Without a registry entry or a path, nothing is started.
            if (taskSelected.IsGrayLauncher && !string.IsNullOrEmpty(taskSelected.GrayURL))
            {
                Process grayProcess = Process.Start(taskSelected.GrayURL);
                if (grayProcess != null)
                {
                    grayProcess.Dispose();
                }
                return;
            }

            // Launch the application
            if (!string.IsNullOrEmpty(taskSelected.LaunchPath))
            {
                Process oProcess = new Process();
                ProcessStartInfo sInfo = new ProcessStartInfo();

                UTrace.TraceOut.Info("{0} - Attempting to launch...", taskSelected.TaskInfo.DisplayName);
                // read the launch path from the registry
                string regKeyPath = string.Format("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\{0}", taskSelected.LaunchPath);
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyPath);
                if (regKey != null)
                {
                    string regValue = regKey.GetValue(string.Empty) as string;
                    if (!string.IsNullOrEmpty(regValue))
                    {
                        sInfo.FileName = regValue;
                        UTrace.TraceOut.Info("{0} - Found launch path for \"{1}\": {2}", taskSelected.TaskInfo.DisplayName, taskSelected.LaunchPath, sInfo.FileName);
                    }
                    else
                    {
                        UTrace.TraceOut.Error("{0} - Launch path not found for \"{1}\"", taskSelected.TaskInfo.DisplayName, taskSelected.LaunchPath);
                    }

                    // ok, we have the launch path- now see if they listed the working directory as well
                    if (!string.IsNullOrEmpty(sInfo.FileName))
                    {
                        // try to figure out a working directory- first look at the "Path" reg key
                        regValue = regKey.GetValue("Path") as string;
                        if (!string.IsNullOrEmpty(regValue))
                        {
                            // the "Path" reg key can contain multiple levels i.e. "%windowsroot;%windowsroot\\XSys"
                            // we'll attempt to use the first item
                            string[] buff = new string[] { ";" };
                            // Example: a Path value of C:\App;C:\App\Bin splits to C:\App, which
                            // GetFullPath then makes absolute. Split always returns at least one
                            // element.
                            string[] paths = regValue.Split(buff, StringSplitOptions.None);
                            if (paths.GetLength(0) > 0)
                            {
                                regValue = paths[0];
                            }

                            // now make sure we got something
                            if (!string.IsNullOrEmpty(regValue))
                            {
                                sInfo.WorkingDirectory = System.IO.Path.GetFullPath(regValue);
                                UTrace.TraceOut.Info("{0} - Found working directory for \"{1}\": {2}", taskSelected.TaskInfo.DisplayName, taskSelected.LaunchPath, sInfo.WorkingDirectory);
                            }
                        }

                        // did we get the working dir?
                        if (string.IsNullOrEmpty(sInfo.WorkingDirectory))
                        {
                            // we didn't get it from the registry, so just try to get it from the launch path
                            UTrace.TraceOut.Info("{0} - Trying to get Working Directory from launch path...", taskSelected.TaskInfo.DisplayName);
                            // GetDirectoryName of the executable, e.g. C:\App\app.exe gives
                            // C:\App.
                            string workingDir = System.IO.Path.GetDirectoryName(sInfo.FileName);
                            if (!string.IsNullOrEmpty(workingDir))
                            {
                                sInfo.WorkingDirectory = workingDir;
                                UTrace.TraceOut.Info("{0} - Found working directory for \"{1}\": {2}", taskSelected.TaskInfo.DisplayName, taskSelected.LaunchPath, sInfo.WorkingDirectory);
                            }
                        }

                        // output debug status
                        if (string.IsNullOrEmpty(sInfo.WorkingDirectory))
                        {
                            UTrace.TraceOut.Info("{0} - Working directory not found for \"{1}\"", taskSelected.TaskInfo.DisplayName, taskSelected.LaunchPath);
                        }
                    }

                    regKey.Close();
                }
                else
                {
                    UTrace.TraceOut.Error("{0} - Could not open reg key {1}", taskSelected.TaskInfo.DisplayName, regKeyPath);
                }

                // Arguments are set even when the launch is then skipped.
                sInfo.Arguments = taskSelected.CommandLineArguments;

                UTrace.TraceOut.Info("{0} - Starting \"{1}\" with args \"{2}\"...", taskSelected.TaskInfo.DisplayName, sInfo.FileName, sInfo.Arguments);
                oProcess.StartInfo = sInfo;
                if (!string.IsNullOrEmpty(sInfo.FileName))
                {
                    oProcess.Start();

                    // The launch animation and the usage entry follow only a started process.
                    if (PelvaNia.Properties.Settings.Default.EnableAnimations)
                    {
                        (BusySpinner.FindResource("LauncherAnimation") as Storyboard).Begin(this);
                    }

                    if (_usabilityWriter != null)
                    {
                        _usabilityWriter.WriteEntry(System.DateTime.Now, taskSelected.TaskInfo.Key);
                    }
                }
                else
                {
                    UTrace.TraceOut.Error("{0} - Skipping launch, Launch Path is empty", taskSelected.TaskInfo.DisplayName);
                }

                // The started program keeps running; only this process handle is released.
                oProcess.Dispose();
                UTrace.TraceOut.Info("{0} - Started", taskSelected.TaskInfo.DisplayName);
            }
            else
            {
                UTrace.TraceOut.Error("{0} - Launch path for task is empty.", taskSelected.TaskInfo.DisplayName);
            }
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// The setter stores and saves the value at once. OpenProjectFile sets it to the folder of
        /// each project it opens.
        /// </summary>
        public string ProjectSavePath
        {
            get
            {
                // An empty setting falls back to a "Valletra Projects" folder under Documents. The
                // fallback is not stored, so it is rebuilt and checked on each read.
                string retStr = PelvaNia.Properties.Settings.Default.ProjectSavePath;
                if (String.IsNullOrEmpty(retStr))
                {
                    retStr = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    retStr += System.IO.Path.DirectorySeparatorChar;
                    retStr += _projectSavePathFolder;
                    if (!Directory.Exists(retStr))
                    {
                        //KB 211871
                        try
                        {
                            // A failure to create the folder is only logged, and the path is
                            // returned whether or not the folder exists.
                            System.IO.Directory.CreateDirectory(retStr);
                        }
                        catch (Exception ex)
                        {
                            UTrace.TraceOut.Error(ex);
                        }
                    }
                }
                return retStr;
            }
            set
            {
                PelvaNia.Properties.Settings.Default.ProjectSavePath = value;
                PelvaNia.Properties.Settings.Default.Save();
            }
        }

        #endregion Public Properties

        private void DefaultGuideBtn_Click(object sender, RoutedEventArgs e)
        {
            TaskUI guidePage = GetCurrentTask();

            if (guidePage != null && guidePage.TaskInfo is GuidePageTask)
            {
                // Stores the current guide page's category as the startup page; the one-way
                // binding then updates the category list. Saved at once, so a reload of the
                // settings (Options, Cancel) keeps it.
                PelvaNia.Properties.Settings.Default.StartupKey = guidePage.TaskInfo.CategoryKey;
                PelvaNia.Properties.Settings.Default.Save();
            }

        }

        #region Static Methods

        /// <summary>
        /// Acts only while StandaloneMode is true. The menu pane follows StandaloneModeShowMenu,
        /// the selection panes collapse, and the task area loses its margin.
        /// </summary>
        static void OnStandaloneModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainWindow mainWnd = d as MainWindow;
            if (mainWnd != null && mainWnd.StandaloneMode == true)
            {
                mainWnd._NWMenuContainer.Visibility = mainWnd.StandaloneModeShowMenu ? Visibility.Visible : Visibility.Collapsed;
                mainWnd._CategoryList.Visibility = Visibility.Collapsed;
                mainWnd.activityGrid.Visibility = Visibility.Collapsed;
                mainWnd._TaskTitleBar.Visibility = Visibility.Collapsed;
                mainWnd.TaskAreaContainer.Margin = new Thickness(0);
            }
        }

        static void OnStandaloneModeShowMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainWindow mainWnd = d as MainWindow;
            if (mainWnd != null && mainWnd.StandaloneMode == true)
            {
                // only show or hide the menu pane if standalone mode enabled
                mainWnd._NWMenuContainer.Visibility = mainWnd.StandaloneModeShowMenu ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion Static Methods

        #region Dependency Property Properties

        public object WatermarkIcon
        {
            get { return GetValue(WatermarkIconProperty); }
            set { SetValue(WatermarkIconProperty, value); }
        }

        /// <summary>
        /// DP set when Valletra Central is providing a subset of functionality.   Every part of Valletra Central is available
        /// except the category and task selection UI...instead that UI will be provided by the host process.
        /// </summary>
        public bool StandaloneMode
        {
            get { return (bool)GetValue(StandaloneModeProperty); }
            set { SetValue(StandaloneModeProperty, value); }
        }

        /// <summary>
        /// DP that controls whether the menu pane is shown while standalone mode is enabled.
        /// </summary>
        public bool StandaloneModeShowMenu
        {
            get { return (bool)GetValue(StandaloneModeShowMenuProperty); }
            set { SetValue(StandaloneModeShowMenuProperty, value); }
        }
        #endregion Dependency Property Properties
    }
}
