/*
 * Runs a dialog for entering or editing a text clip's wording, font, text colour and background
 * colour while a preview plays in a hosted Windows Forms surface. The caller first calls
 * PrepareModifyText to edit a storyboard panel's clip or PrepareMakeTextClip to create one, then
 * shows the window. Window_Loaded reads that mode and the clip kind and fills the text box with
 * existing text, stored application defaults or a greyed input guide. Most events go to the view
 * model, which holds text, font, colours and playback, and the window copies its state back into
 * the controls. A Win32 message hook redraws the preview on move, paint and activation, and
 * rebuilds it when the colour profile changes. OK and Cancel finish editing through the view model
 * and set DialogResult, and the caller then reads the results through the getters or NewTextInfo.
 */
namespace DalnoLor.View
{
    using DalnoLor.ViewModel;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;
    using DalnoLor.MiscUtility;
    using moviecreatormodel;

    public partial class TextSetWindow : Window, IEventListenable
    {
        /// <summary>
        /// These are the Win32 style index and system-menu bit that OnSourceInitialized uses to
        /// strip the caption's system menu.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// This runs once the native window exists, so the handle is valid here. Clearing
        /// WS_SYSMENU removes the title-bar icon menu and close button, so the title bar offers no
        /// close button for the dialog.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var hWnd = new WindowInteropHelper(this).Handle;
            var style = GetWindowLong(hWnd, GWL_STYLE);
            // Only the system-menu bit is cleared; every other style bit is written back
            // unchanged.
            style = style & ~WS_SYSMENU;
            SetWindowLong(hWnd, GWL_STYLE, style);
        }

        /// <summary>
        /// Holds the colour profile path seen on the last WM_MOVE. It starts null, so the first
        /// move always rebuilds the preview.
        /// </summary>
        private string ColorProfilePath;

        /// <summary>
        /// These are the window message codes that WndProc reacts to.
        /// </summary>
        private const int WM_MOVE = 3;
        private const int WM_PAINT = 0x000F;
        private const int WM_ACTIVATE = 6;

        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        public static extern bool PostMessage(IntPtr hWnd, int Msg,
        IntPtr wParam, IntPtr lParam);

        //メッセージを捕捉するフィルター関数
        private IntPtr WndProc(IntPtr hwnd, int msg,
        IntPtr wParam, IntPtr lParam,
        ref bool handled)
        {
            // Each case still returns zero with handled left false, so WPF processes these
            // messages normally and the hook only adds preview refreshes.
            switch (msg)
            {
                // Moving the window can put it on a monitor with another colour profile. The
                // preview is rebuilt unless the old and new paths are both non-empty and equal
                // ignoring case. For example, the same path in different letter case skips the
                // rebuild, while an empty path on either side forces it.
                case WM_MOVE:
                    {
                        bool doUpdatePropartyEvents = true;

                        string checkColorProfilePath = CNorbelioMiscUtil.GetColorProfilePath(this);
                        if ((!String.IsNullOrEmpty(checkColorProfilePath)) && (!String.IsNullOrEmpty(ColorProfilePath)))
                        {
                            if (checkColorProfilePath.Equals(ColorProfilePath, StringComparison.OrdinalIgnoreCase))
                            {
                                doUpdatePropartyEvents = false;
                            }
                        }

                        if (doUpdatePropartyEvents)
                        {
                            // The path is stored before the refresh so the next move compares
                            // against the profile now in use.
                            ColorProfilePath = checkColorProfilePath;

                            ViewModel.UpdatePreviewObject();
                        }

                        break;
                    }
                // Repaints and activation both redraw the current preview frame, so it reappears
                // when the window is exposed or refocused.
                case WM_PAINT:
                    {
                        ViewModel.UpdateDraw();
                        break;
                    }
                case WM_ACTIVATE:
                    {
                        ViewModel.UpdateDraw();
                        break;
                    }
            }
            return IntPtr.Zero;
        }

        #region 内部変数

        /// <summary>
        /// The view model is also the DataContext and is built with this window as its argument.
        /// </summary>
        private CNorbelioTextSetWindowViewModel ViewModel;
        private SolidColorBrush EnableTextBrush;
        private SolidColorBrush DisableTextBrush;
        /// <summary>
        /// This is the public result slot. PrepareMakeTextClip stores the caller's object here, and
        /// OK replaces it with the view model's container.
        /// </summary>
        public CTextInfo NewTextInfo;
        public System.Drawing.Color NewBgColor;
        /// <summary>
        /// Only PrepareModifyText sets this panel, so it stays null in create mode; OK checks for
        /// null before writing back.
        /// </summary>
        private StoryboardPanel CalledPanel;

        /// <summary>
        /// These localised defaults are loaded once in the constructor: a greyed input guide for
        /// message and other clips, and starting text for the two title kinds.
        /// </summary>
        private string DefaultStr_Input;
        private string DefaultStr_Title;
        private string DefaultStr_Ending;
        /// <summary>
        /// This is true only while a slider press has paused a playing preview and issued a seek;
        /// the window's mouse-up uses it to resume playback.
        /// </summary>
        private bool IsRepeatButtonPressedOnPlaying;

        #endregion 内部変数

        #region Constructor

        /// <summary>
        /// The handlers are registered with handledEventsToo set to true, so they still fire when
        /// the slider's parts have already handled the mouse events.
        /// </summary>
        public TextSetWindow(Window parentOwnerWindow)
        {
            Owner = parentOwnerWindow;
            InitializeComponent();

            slider.AddHandler(
                PreviewMouseLeftButtonDownEvent,
                new RoutedEventHandler(sliderRepeatButton_PreviewMouseLeftButtonDown), true);

            window.AddHandler(
                PreviewMouseLeftButtonUpEvent,
                new RoutedEventHandler(window_PreviewMouseLeftButtonUp), true);

            slider.AddHandler(
                 Control.PreviewMouseDoubleClickEvent,
                 new RoutedEventHandler(this.sliderRepeatButton_PreviewMouseDoubleClick), true);

            // The view model needs the initialised controls, and its change events feed
            // ViewModel_PropertyChanged.
            ViewModel = new CNorbelioTextSetWindowViewModel(this);
            DataContext = ViewModel;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Dark grey marks the input guide and an unspecified font; light grey marks real text
            // and a chosen font.
            DisableTextBrush = new SolidColorBrush(
                Color.FromArgb(0xff, 0x64, 0x64, 0x64));
            EnableTextBrush = new SolidColorBrush(
                Color.FromArgb(0xff, 0xcc, 0xcc, 0xcc));

            //文字設定の初期値
            DefaultStr_Input = ViewModel.GetString("IDS_DIALOG_TEXT_DEFAULT_TEXT");
            DefaultStr_Title = ViewModel.GetString("IDS_DIALOG_TEXT_DEFAULT_TITLE");
            DefaultStr_Ending = ViewModel.GetString("IDS_DIALOG_TEXT_DEFAULT_ENDING");
        }

        /// <summary>
        /// コンテンツの文字変更を行う
        /// </summary>
        public void PrepareModifyText(StoryboardPanel calledPanel, string fileFullPath, eTextClipKind textClipKind)
        {
            // This sets edit mode and must run before the window loads, because Window_Loaded
            // reads these settings. The stored panel later receives the range, duration and font
            // flag on OK.
            this.CalledPanel = calledPanel;

            //テキスト変更
            ViewModel.IsModifyTextToStoryboard = true;
            ViewModel.TargetTextClipKind = textClipKind;
            ViewModel.TargetObjectGuid = CalledPanel.GetGuid();
            ViewModel.TargetFilePath = fileFullPath;

            // The background colour row is hidden only for kOtherClip.
            if (textClipKind == eTextClipKind.kOtherClip)
            {
                ViewModel.BGColorVisibility = Visibility.Hidden;
            }
            else
            {
                ViewModel.BGColorVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// テキスト生成を行う
        /// </summary>
        public void PrepareMakeTextClip(eTextClipKind textClipKind, CTextInfo outTextInfo)
        {
            // In create mode the background colour row is always shown, and outTextInfo is kept as
            // NewTextInfo until OK replaces it.
            ViewModel.IsModifyTextToStoryboard = false;
            ViewModel.TargetTextClipKind = textClipKind;

            NewTextInfo = outTextInfo;
            ViewModel.BGColorVisibility = Visibility.Visible;
        }
        #endregion Constructor

        /// <summary>
        /// Each combo is fitted to its widest item, then all three get the largest of those widths,
        /// with a floor of 120. For example, widths 90, 140 and 110 all become 140, while 80, 95
        /// and 100 all become 120.
        /// </summary>
        private void AdjustCombo()
        {
            CNorbelioMiscUtil.AdjustComboboxWidthToWidestChildItem(cmbbPosition);
            CNorbelioMiscUtil.AdjustComboboxWidthToWidestChildItem(cmbbRange);
            CNorbelioMiscUtil.AdjustComboboxWidthToWidestChildItem(cmbbDuration);

            double w1 = (cmbbPosition.Width > cmbbRange.Width) ? cmbbPosition.Width : cmbbRange.Width;
            double w2 = (cmbbDuration.Width > w1) ? cmbbDuration.Width : w1;
            double cw = (w2 > 120) ? w2 : 120;

            CNorbelioMiscUtil.SetComboboxWidth(cmbbPosition, cw);
            CNorbelioMiscUtil.SetComboboxWidth(cmbbRange, cw);
            CNorbelioMiscUtil.SetComboboxWidth(cmbbDuration, cw);
        }

        #region UI側のイベントハンドル

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AdjustCombo();

            //HWNDが作られるのはLoaded完了後なので、その時にメッセージをフックする
            HwndSource hwndSource = PresentationSource.FromVisual(formsHost) as HwndSource;
            // This forces software rendering for this window's HWND source before the message hook
            // is added.
            hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            hwndSource.AddHook(new HwndSourceHook(WndProc));

            // This hands the window to the host as its IEventListenable listener.
            formsHost.ParentListenableWnd = this;

            // プレビューにハンドルを渡す
            ViewModel.InitializePreview(formsHost.Handle, wfPicBox.Handle);

            // The slider spans the clip's in and out points, so its value is a position in the
            // same units passed to SetCurrentPosValue and SetSeek.
            slider.Minimum = ViewModel.ActualClipIn;
            slider.Maximum = ViewModel.ActualClipOut;

            // Existing text, or editing a title kind, keeps the current text and takes the font
            // flag from the panel. Otherwise the stored App defaults for the clip kind are loaded.
            bool hasCurrentText = (!string.IsNullOrWhiteSpace(ViewModel.CurrentText));

            if (hasCurrentText
                || ((ViewModel.TargetTextClipKind == eTextClipKind.kTitleClip || ViewModel.TargetTextClipKind == eTextClipKind.kTitleClipBgColor)
                && ViewModel.IsModifyTextToStoryboard == true))
            {
                txtSetArea.Foreground = EnableTextBrush;
                ViewModel.IsTempInputGuideShow = false;

                ViewModel.IsFontSpecified = CalledPanel.IsSpecifiedFontUsing;

                txtFontName.Foreground = ViewModel.IsFontSpecified ? EnableTextBrush : DisableTextBrush;
            }
            else
            {
                bool isFontLoaded = false;
                switch (ViewModel.TargetTextClipKind)
                {
                    case eTextClipKind.kTitleClip:
                    case eTextClipKind.kTitleClipBgColor:
                        ViewModel.LoadTextInfo(App.StoredTextInfoForTitleEnding);
                        isFontLoaded = App.IsTitleEndingFontSpecified;
                        break;

                    case eTextClipKind.kMessageClip:
                        ViewModel.LoadTextInfo(App.StoredTextInfoForMessage);
                        isFontLoaded = App.IsMessageClipFontSpecified;
                        break;

                    case eTextClipKind.kOtherClip:
                        ViewModel.LoadTextInfo(App.StoredTextInfoForOthers);
                        isFontLoaded = App.IsOtherClipFontSpecified;
                        break;
                }

                ViewModel.IsFontSpecified = isFontLoaded;
                txtFontName.Foreground = ViewModel.IsFontSpecified ? EnableTextBrush : DisableTextBrush;

                //事前に特徴的な文字を表示させる
                if (ViewModel.TargetTextClipKind == eTextClipKind.kOtherClip || ViewModel.TargetTextClipKind == eTextClipKind.kMessageClip)
                {
                    txtSetArea.Foreground = DisableTextBrush;
                    ViewModel.IsTempInputGuideShow = true;
                    txtSetArea.Text = DefaultStr_Input;
                    ViewModel.CurrentText = string.Empty;

                    ViewModel.UpdateTextOnPreview();
                }
                else
                {
                    txtSetArea.Foreground = EnableTextBrush;
                    ViewModel.IsTempInputGuideShow = false;

                    switch (ViewModel.TargetTextClipKind)
                    {
                        case eTextClipKind.kTitleClip:
                            ViewModel.CurrentText = DefaultStr_Title;
                            break;

                        case eTextClipKind.kTitleClipBgColor:
                            ViewModel.CurrentText = DefaultStr_Ending;
                            break;
                    }
                }
            }

            txtFontName.Text = ViewModel.GetCurrentFontName();

            // The swatch is set only when the colour row is visible, copying the System.Drawing
            // channels into a WPF colour.
            if (ViewModel.BGColorVisibility == Visibility.Visible)
            {
                System.Drawing.Color col = ViewModel.CurrentBgColor;
                rectBackColor.Fill = new SolidColorBrush(
                Color.FromArgb(col.A, col.R, col.G, col.B));
            }
        }

        /// <summary>
        /// This forwards every media event to the view model. Only the first 0x2000000A event seen
        /// by this window instance starts the redraw timer.
        /// </summary>
        public void OnMediaEvent(int eventCode, uint errorCode)
        {
            ViewModel.OnMediaEvent(eventCode, errorCode);

            if (eventCode == 0x2000000A)
            {
                if (isFirst == true)
                {
                    //Video Image描画のため、最初にStart直後のGraphState変更イベント発生時にUpdateDrawを行う。
                    //Play直後に無効となりPlayされるため、再度UpdateDrawを行う。

                    DispatcherTimer timer;
                    timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.01) };
                    timer.Start();

                    // The timer stops itself on its first tick, so UpdateDraw runs once, about 10
                    // ms after the event.
                    timer.Tick += (s, args) =>
                    {
                        timer.Stop();
                        ViewModel.UpdateDraw();
                    };

                    isFirst = false;
                }
            }
        }

        /// <summary>
        /// The flag is cleared after the first matching event and is never reset.
        /// </summary>
        private bool isFirst = true;

        public void OnSizeChangedChildFormsHost(int newWidth, int newHeight)
        {
            return;
        }

        #endregion UI側のイベントハンドル

        #region パブリックメソッド

        /// <summary>
        /// These getters read the view model live, so the caller gets the confirmed values after
        /// the dialog closes.
        /// </summary>
        public CTextInfo GetNewTextInfo()
        {
            return ViewModel.NewTextInfoContainer;
        }

        public System.Drawing.Color GetNewBgColor()
        {
            return ViewModel.CurrentBgColor;
        }

        public bool GetIsFontSpecified()
        {
            return ViewModel.IsFontSpecified;
        }

        #endregion パブリックメソッド

        #region 文字のフォント・フォントカラー・背景色に関するUIのイベント

        /// <summary>
        /// Both checkbox handlers refresh the shown font name; only its colour depends on the check
        /// state.
        /// </summary>
        private void chkbFont_Checked(object sender, RoutedEventArgs e)
        {
            txtFontName.Foreground = EnableTextBrush;
            txtFontName.Text = ViewModel.GetCurrentFontName();
        }

        private void chkbFont_UnChecked(object sender, RoutedEventArgs e)
        {
            txtFontName.Foreground = DisableTextBrush;
            txtFontName.Text = ViewModel.GetCurrentFontName();
        }

        /// <summary>
        /// Playback is paused before the modal font dialog opens. If the dialog throws, a warning
        /// is shown and the font resets to App.CommonDefautFont, with white text for the title
        /// kinds and black otherwise.
        /// </summary>
        private void btnFontChange_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Pause();

            System.Windows.Forms.FontDialog fd = new System.Windows.Forms.FontDialog();
            fd.ShowColor = true;
            fd.AllowVerticalFonts = false;
            fd.AllowScriptChange = false;

            fd.Font = ViewModel.CurrentFont;
            fd.Color = ViewModel.CurrentTextColor;

            try
            {
                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ViewModel.SetNewUserFontAndColor(fd.Font, fd.Color);
                    txtFontName.Text = ViewModel.GetCurrentFontName();
                }
            }
            catch (System.Exception)
            {
                //ファイルが他のアプリケーションにより使用されています。別のアプリケーションで使用している、使用中のフォントファイル範囲での描画に失敗すると、ダイアログで例外が発生します
                CNorbelioMiscUtil.ShowMsgBox("IDS_WARNING_MESSAGE_USING_BY_OTHER_APP2", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Warning);
                System.Drawing.Color textColor = System.Drawing.Color.Black;
                if (ViewModel.TargetTextClipKind == eTextClipKind.kTitleClip || ViewModel.TargetTextClipKind == eTextClipKind.kTitleClipBgColor)
                {
                    textColor = System.Drawing.Color.White;
                }
                ViewModel.SetNewUserFontAndColor(App.CommonDefautFont, textColor);
                txtFontName.Text = ViewModel.GetCurrentFontName();
            }
        }

        /// <summary>
        /// The swatch and the view model's background colour change only on OK; cancelling leaves
        /// both as they were.
        /// </summary>
        private void btnPalletOpen_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Pause();

            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color col = cd.Color;
                rectBackColor.Fill = new SolidColorBrush(
                Color.FromArgb(col.A, col.R, col.G, col.B));

                ViewModel.UpdateBgColor(col);
            }
        }

        #endregion 文字のフォント・フォントカラー・背景色に関するUIのイベント

        #region スライダー

        /// <summary>
        /// The preview seeks only while it is not playing; during playback, the press handler does
        /// the seeking.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsPlaying == false)
            {
                ViewModel.SetCurrentPosValue((long)slider.Value);
            }
        }

        private void slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            //[Bug107237][Bug107252]対応:WindowsMediaPlayerみたいなシークバーの位置決定動作にする
            ViewModel.Pause();
        }

        /// <summary>
        /// A press while playing pauses the preview. Near the end, it jumps to the end and will not
        /// resume; otherwise it seeks to the slider value and marks the press for resuming on
        /// release. A press while paused does nothing here.
        /// </summary>
        private void sliderRepeatButton_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            //[Bug107237][Bug107252]対応:WindowsMediaPlayerみたいなシークバーの位置決定動作にする
            IsRepeatButtonPressedOnPlaying = false;
            if (ViewModel.IsPlaying == true)
            {
                ViewModel.Pause();

                if (ViewModel.IsCurrentNearEndPos() == true)
                {
                    ViewModel.SeekToEndPos();
                    return;
                }

                ViewModel.SetSeek((long)slider.Value);
                IsRepeatButtonPressedOnPlaying = true;
            }
        }

        /// <summary>
        /// This is registered on the whole window, so a release outside the slider still ends the
        /// press. Playback resumes only if the press paused it and the position is not near the
        /// end. Near the end, it snaps to the end unless it is already there, and the flag is
        /// cleared in every case.
        /// </summary>
        private void window_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            if (IsRepeatButtonPressedOnPlaying == true)
            {
                if (ViewModel.IsCurrentNearEndPos() == false)
                {
                    ViewModel.Play();
                }
                else
                {
                    if (ViewModel.IsCurrentEqualEndPos() == false)
                    {
                        ViewModel.SeekToEndPos();
                    }
                }
            }
            IsRepeatButtonPressedOnPlaying = false;
        }

        /// <summary>
        /// Double-clicks on the slider are marked handled so they stop here.
        /// </summary>
        private void sliderRepeatButton_PreviewMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        #endregion スライダー

        #region テキスト本文IDに関するUIのイベント

        /// <summary>
        /// The typed text goes to the view model, the input guide does not.
        /// </summary>
        private void txtSetArea_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel.IsTempInputGuideShow == false)
            {
                ViewModel.CurrentText = txtSetArea.Text;
            }
        }

        /// <summary>
        /// View-model text is copied into the box only when it differs, which stops TextChanged and
        /// PropertyChanged from feeding each other. The copy is skipped while the guide is showing.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentText" && ViewModel.IsTempInputGuideShow == false && txtSetArea.Text != ViewModel.CurrentText)
            {
                txtSetArea.Text = ViewModel.CurrentText;
            }
        }

        /// <summary>
        /// The first focus clears the guide. Because IsTempInputGuideShow is still true when Text
        /// is emptied, TextChanged ignores that change, and CurrentText stays empty.
        /// </summary>
        private void txtSetArea_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsTempInputGuideShow == true)
            {
                txtSetArea.Foreground = EnableTextBrush;
                txtSetArea.Text = string.Empty;
                ViewModel.IsTempInputGuideShow = false;
            }
        }

        #endregion テキスト本文IDに関するUIのイベント

        #region OKボタンとキャンセルボタンに関するUIのイベント

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Play();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Pause();
        }

        /// <summary>
        /// FinishEditText(true) runs before NewTextInfoContainer is read, so the read sees the
        /// committed values. Range and duration go back only to image panels, while the font flag
        /// goes to any edit-mode panel.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.FinishEditText(true);

            NewTextInfo = ViewModel.NewTextInfoContainer;

            if (CalledPanel != null && CalledPanel.GetMediaType() == eMediaType.kImageType)
            {
                CalledPanel.SetImageTextRange(NewTextInfo.rangeDisp);
                CalledPanel.SetImageTextDuration(NewTextInfo.durationDisp);
            }

            if (CalledPanel != null)
            {
                CalledPanel.IsSpecifiedFontUsing = ViewModel.IsFontSpecified;
            }

            // Setting DialogResult closes the dialog and returns true to the caller.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel finishes without committing and leaves NewTextInfo as it was.
            ViewModel.FinishEditText(false);

            DialogResult = false;
        }

        #endregion OKボタンとキャンセルボタンに関するUIのイベント
    }
}
