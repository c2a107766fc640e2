/*
 * Runs the on-screen control panel of a slideshow: each button, key or mouse action is turned into
 * an eMessage posted to the SlideshowMainWindow, and playback actions also restart the timer of
 * the parent SlideshowWindow. The view model is taken from the main window once, in the
 * constructor, and is then only read. All buttons start disabled on load and stay that way until
 * UpdateState is called, which enables them according to the transition state and to CanPrev and
 * CanNext, and refreshes the "current/count" position text. On close both window references are
 * cleared.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace DalnoLor.View
{
    /// <summary>
    /// スライドショーのコントロールウインドウクラス
    /// </summary>
    public partial class SlideshowControlWindow : System.Windows.Window
    {
        private SlideshowWindow parentWindow;
        private SlideshowMainWindow mainWindow;
        private moviecreatormodel.CNorbelioSlideshowWindowViewModel viewModel;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="main">メインウインドウへのポインタ</param>
        /// <param name="parent">親ウインドウへのポインタ</param>
        public SlideshowControlWindow(SlideshowMainWindow main, SlideshowWindow parent)
        {
            this.InitializeComponent();
            this.mainWindow = main;
            this.parentWindow = parent;

            // Taken once here; if the main window has no view model yet, UpdateState and the
            // volume setup in Window_Loaded do nothing for the life of this window.
            this.viewModel = mainWindow.viewModel;
            if (this.viewModel != null)
            {
                // Shows e.g. "3/12" for position 3 of 12 sources.
                this.txtblockPosition.Text = string.Format("{0}/{1}", viewModel.GetCurrentPosition(), viewModel.GetSourceCount());
            }
        }

        /// <summary>
        /// 本ウインドウへのポインタを取得
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                if (source != null)
                {
                    return source.Handle;
                }
                else
                {
                    return new IntPtr(0);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Everything starts disabled so nothing can be pressed until the owner calls
            // UpdateState.
            this.buttonSetting.IsEnabled = false;
            this.buttonCreateMovie.IsEnabled = false;
            this.buttonPrev.IsEnabled = false;
            this.buttonPlay.IsEnabled = false;
            this.buttonPause.IsEnabled = false;
            this.buttonNext.IsEnabled = false;
            this.buttonVolumeEnable.IsEnabled = false;
            this.buttonVolumeDisable.IsEnabled = false;

            if (this.viewModel != null)
            {
                // Exactly one of the volume pair is visible: when muted only buttonVolumeDisable
                // shows, otherwise only buttonVolumeEnable.
                this.buttonVolumeEnable.Visibility = viewModel.IsMute() ? Visibility.Hidden : Visibility.Visible;
                this.buttonVolumeDisable.Visibility = viewModel.IsMute() ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// ボタンの状態を更新
        /// </summary>
        /// <param name="bEnable">有効かどうか?</param>
        public void UpdateState(bool bEnable)
        {
            if (this.mainWindow != null)
            {
                if (this.viewModel != null)
                {
                    bool bEnablePrev = bEnable;
                    bool bEnableNext = bEnable;

                    // During a transition even bEnable true yields all-disabled buttons, so no
                    // command can be posted mid-transition.
                    if (this.viewModel.IsPlayTransition() == true)
                    {
                        bEnable = false;
                        bEnablePrev = false;
                        bEnableNext = false;
                    }
                    else
                    {
                        if (this.viewModel.CanNext() != true)
                        {
                            bEnableNext = false;
                        }

                        if (this.viewModel.CanPrev() != true)
                        {
                            bEnablePrev = false;
                        }
                    }

                    this.buttonSetting.IsEnabled = bEnable;
                    this.buttonCreateMovie.IsEnabled = bEnable;
                    this.buttonPrev.IsEnabled = bEnablePrev;
                    this.buttonPlay.IsEnabled = bEnable;
                    this.buttonPause.IsEnabled = bEnable;
                    this.buttonNext.IsEnabled = bEnableNext;
                    this.buttonVolumeEnable.IsEnabled = bEnable;
                    this.buttonVolumeDisable.IsEnabled = bEnable;

                    // Refreshed on every call, whatever the enabled state.
                    this.txtblockPosition.Text = string.Format("{0}/{1}", viewModel.GetCurrentPosition(), viewModel.GetSourceCount());
                }
            }
        }

        private void buttonSetting_Click(object sender, RoutedEventArgs e)
        {
            // Setting, movie creation and return do not restart the parent timer; only the
            // playback and volume buttons do.
            this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.eSetting);
        }

        private void buttonCreateMovie_Click(object sender, RoutedEventArgs e)
        {
            this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.eCreateMovie);
        }

        private void buttonPrev_Click(object sender, RoutedEventArgs e)
        {
            this.parentWindow.RestartTimer();
            this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.ePrev);
        }

        private void buttonPlay_Click(object sender, EventArgs e)
        {
            this.parentWindow.RestartTimer();
            // Play and Pause swap visibility so only one is shown at a time; the message is posted
            // after the swap.
            this.buttonPlay.Visibility = System.Windows.Visibility.Hidden;
            this.buttonPause.Visibility = System.Windows.Visibility.Visible;
            this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.ePlay);
        }

        private void buttonPause_Click(object sender, EventArgs e)
        {
            this.parentWindow.RestartTimer();
            this.buttonPause.Visibility = System.Windows.Visibility.Hidden;
            this.buttonPlay.Visibility = System.Windows.Visibility.Visible;
            this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.ePause);
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            this.parentWindow.RestartTimer();
            this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.eNext);
        }

        private void buttonVolume_Click(object sender, EventArgs e)
        {
            this.parentWindow.RestartTimer();
            // Only the visible icon depends on which button was clicked; the same eMute message is
            // posted in both cases.
            if (sender == this.buttonVolumeEnable)
            {
                this.buttonVolumeEnable.Visibility = System.Windows.Visibility.Hidden;
                this.buttonVolumeDisable.Visibility = System.Windows.Visibility.Visible;
            }
            else if (sender == this.buttonVolumeDisable)
            {
                this.buttonVolumeDisable.Visibility = System.Windows.Visibility.Hidden;
                this.buttonVolumeEnable.Visibility = System.Windows.Visibility.Visible;
            }
            this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.eMute);
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.eExit);
        }

        #region スライドショーウインドウのイベント

        private void SlideshowControlWindow_Deactivate(object sender, EventArgs e)
        {
            this.parentWindow.DoDeactivate();
        }

        /// <summary>
        /// After this, handlers that use mainWindow or parentWindow must not run.
        /// </summary>
        private void SlideshowControlWindow_Closed(object sender, EventArgs e)
        {
            this.mainWindow = null;
            this.parentWindow = null;
        }

        private void SlideshwoControlWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == Key.Enter) || (e.Key == Key.Escape))
            {
                this.mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.eExit);
            }
        }

        /// <summary>
        /// Marking the preview event handled makes WPF cancel the focus change, so keyboard focus
        /// stays where it is.
        /// </summary>
        private void window_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// レンダリングされた時
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベント引数</param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Gives both buttons the wider of the two rendered widths. Example: CreateMovie 120
            // and Setting 80 sets Setting to 120; when they are equal the else branch assigns the
            // same value.
            if (this.buttonCreateMovie.ActualWidth > this.buttonSetting.ActualWidth)
            {
                this.buttonSetting.Width = this.buttonCreateMovie.ActualWidth;
            }
            else
            {
                this.buttonCreateMovie.Width = this.buttonSetting.ActualWidth;
            }
        }

        /// <summary>
        /// Position of the last mouse-move event, relative to the sender; starts at (0,0).
        /// </summary>
        private Point lastPoint = new Point();
        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point nowPoint = e.GetPosition((UIElement)sender);
            // WPF can raise mouse-move events without the pointer moving, so eHasFocus is posted
            // only when the position actually changed.
            if (this.lastPoint != nowPoint)
            {
                //正規の動作時のみコントロールパネルにフォーカスを移動する
                this.lastPoint = nowPoint;
                mainWindow.PostMessage(this, SlideshowMainWindow.eMessage.eHasFocus);
            }
        }
    }
}
