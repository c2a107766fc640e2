using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace DalnoLor.View
{
    /// <summary>
    /// The full-screen surface the slideshow engine draws on, with the control bar that shows while
    /// the mouse moves and hides after a while.
    /// </summary>
    public partial class SlideshowWindow : Window
    {
        private static readonly TimeSpan ControlBarHideTime = TimeSpan.FromSeconds(3);

        private readonly SlideshowMainWindow mainWindow;
        private readonly SlideshowControlWindow controlWindow;
        private readonly DispatcherTimer hideTimer;
        private bool isEnded;

        public SlideshowWindow(SlideshowMainWindow main)
        {
            InitializeComponent();
            mainWindow = main;
            DpiScale dpi = VisualTreeHelper.GetDpi(main);
            Left = main.slideshowRect.X / dpi.DpiScaleX;
            Top = main.slideshowRect.Y / dpi.DpiScaleY;
            Width = main.slideshowRect.Width / dpi.DpiScaleX;
            Height = main.slideshowRect.Height / dpi.DpiScaleY;
            controlWindow = new SlideshowControlWindow(main, this);
            hideTimer = new DispatcherTimer { Interval = ControlBarHideTime };
            hideTimer.Tick += (sender, args) => HideControlBar();
        }

        public IntPtr Handle
        {
            get { return new WindowInteropHelper(this).EnsureHandle(); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            controlWindow.Owner = this;
            controlWindow.Show();
            controlWindow.Left = Left + (Width - controlWindow.ActualWidth) / 2;
            controlWindow.Top = Top + Height - controlWindow.ActualHeight - 16;
            RestartTimer();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            hideTimer.Stop();
            controlWindow.Close();
        }

        /// <summary>
        /// Enables or disables the control bar's buttons. Enabled after the end, a new show (a replay in
        /// this window) has begun: the control bar works and shows again.
        /// </summary>
        public void UpdateState(bool bEnable)
        {
            controlWindow.UpdateState(bEnable);
            if (bEnable && isEnded)
            {
                isEnded = false;
                RestartTimer();
            }
        }

        /// <summary>
        /// Shows the control bar and starts its hide time again.
        /// </summary>
        public void RestartTimer()
        {
            if (isEnded)
            {
                return;
            }
            controlWindow.Visibility = Visibility.Visible;
            hideTimer.Stop();
            hideTimer.Start();
        }

        /// <summary>
        /// The show is over: the control bar goes away.
        /// </summary>
        public void EndSlideshow()
        {
            isEnded = true;
            HideControlBar();
        }

        /// <summary>
        /// The control bar lost the focus: it hides.
        /// </summary>
        public void DoDeactivate()
        {
            HideControlBar();
        }

        private void HideControlBar()
        {
            hideTimer.Stop();
            controlWindow.Visibility = Visibility.Hidden;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            RestartTimer();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Enter) || (e.Key == Key.Escape))
            {
                mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.eExit);
            }
        }
    }
}
