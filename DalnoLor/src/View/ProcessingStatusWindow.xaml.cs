/*
 * A progress window that strips its title-bar system menu and swallows Alt+F4. It exposes a
 * numerator, a denominator and a counter visibility, each of which writes through to the view
 * model bound as its DataContext. The system menu is removed once the window handle exists, and
 * the Alt+F4 hook is attached when the window loads.
 */
namespace DalnoLor.View
{
    using System;
    using System.Windows;
    using System.Windows.Interop;

    using System.Runtime.InteropServices;

    using DalnoLor.ViewModel;

    /// <summary>
    /// ProcessingStatusWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProcessingStatusWindow : Window
    {
        // ウィンドウのスタイルを取得・設定するAPI
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        // ウィンドウのスタイルを変更するのに必要な定数
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        // Alt+F4によるウィンドウの閉じを抑止するのに必要な定数
        private const int WM_SYSKEYDOWN = 260;
        private const int VK_F4 = 115;
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // ウィンドウのハンドルを取得し、WS_SYSMENUを除去する
            IntPtr handle = new WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU removes the caption's close button and system menu.
            int style = GetWindowLong(handle, GWL_STYLE);
            style = style & ~WS_SYSMENU;
            SetWindowLong(handle, GWL_STYLE, style);
        }

        // Alt+F4によるウィンドウの閉じを抑止する
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // The hook sees messages before WPF handles them, so marking Alt+F4 as handled keeps
            // the default close from running.
            source.AddHook(WndProc);
        }
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only Alt+F4 is consumed, and every other message passes through unhandled.
            if (msg == WM_SYSKEYDOWN && wParam.ToInt32() == VK_F4)
            {
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Created in the constructor and used as DataContext, so the properties below feed the
        /// bound display.
        /// </summary>
        private CNorbelioProcessingStatusWindowViewModel ViewModel;

        public ProcessingStatusWindow()
        {
            InitializeComponent();

            ViewModel = new CNorbelioProcessingStatusWindowViewModel();
            this.DataContext = ViewModel;
        }

        // ViewModel側のメンバ
        public int Numer
        {
            set { ViewModel.ProcessingNumer = value; }
            get { return ViewModel.ProcessingNumer; }
        }

        public int Denom
        {
            set { ViewModel.ProcessingDenom = value; }
            get { return ViewModel.ProcessingDenom; }
        }

        public System.Windows.Visibility CounterVisibility
        {
            set { ViewModel.CounterVisibility = value; }
        }
    }
}
