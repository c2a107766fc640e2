/*
 * Edits the slideshow settings held by the view model: on load the transition style, slide
 * duration, BGM path and play flags are copied into the controls, and OK copies them back through
 * the reverse index mapping. OK closes the dialog only when IsShowIncludeMovieWarning is false;
 * otherwise it shows an error and stays open. A BGM file can be picked from a file dialog or
 * dropped onto the path box, and either way must pass IsSupportedAudio. The window's minimize and
 * maximize boxes are removed through the Win32 style once its handle exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoLor.MiscUtility;
using System.Windows.Interop;

namespace DalnoLor.View
{
    /// <summary>
    /// スライドショー設定ウインドウのコードビハインド
    /// </summary>
    public partial class SlideshowSettingWindow : System.Windows.Window
    {
        private moviecreatormodel.CNorbelioSlideshowWindowViewModel viewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Used only by the drop path as a first filter; entries include the leading dot, as
        /// Path.GetExtension returns it.
        /// </summary>
        private string[] acceptableAudioExtensions = { ".wav", ".m4a" };
        /// <summary>
        /// Supplies localized strings by ID and the IsSupportedAudio check.
        /// </summary>
        private moviecreatormodel.CQuaroNex AppModel;
        /// <summary>
        /// Set in the constructor and read on load to decide whether to try the 32-bit warning.
        /// </summary>
        private bool _isFirstTime;
        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        const int GWL_STYLE = (-16);

        const int WS_MAXIMIZEBOX = 0x00010000;
        const int WS_MINIMIZEBOX = 0x00020000;

        /// <summary>
        /// The HWND exists only from SourceInitialized on, so the style is edited here; AND NOT
        /// clears just the two box bits and keeps the other style bits.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr _Handle = new WindowInteropHelper(this).Handle;

            int style = GetWindowLong(_Handle, GWL_STYLE);
            style = style & ~WS_MAXIMIZEBOX;
            style = style & ~WS_MINIMIZEBOX;
            SetWindowLong(_Handle, GWL_STYLE, style);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SlideshowSettingWindow(moviecreatormodel.CNorbelioSlideshowWindowViewModel model, bool isFirstTime)
        {
            this.InitializeComponent();
            this.viewModel = model;
            this.AppModel = App.GetAbsoluteModel();
            this.Title = this.AppModel.GetString("IDS_DIALOG_SLIDESHOW_SETTING_TITLE");
            this._isFirstTime = isFirstTime;
        }

        private void SlideshowSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //適用するトランジション
            switch (this.viewModel.GetStyle())
            {
                case moviecreatormodel.eTransitionStyle.kTransitionStandard:
                    this.comboBoxStyle.SelectedIndex = 0;
                    break;
                case moviecreatormodel.eTransitionStyle.kFadeinFadeout:
                    this.comboBoxStyle.SelectedIndex = 1;
                    break;
                case moviecreatormodel.eTransitionStyle.kWipe:
                    this.comboBoxStyle.SelectedIndex = 2;
                    break;
                case moviecreatormodel.eTransitionStyle.kRandom:
                    this.comboBoxStyle.SelectedIndex = 3;
                    break;
                default:
                    this.comboBoxStyle.SelectedIndex = 0;
                    break;
            }

            //再生時間
            switch (this.viewModel.GetDuration())
            {
                case 3:
                    this.comboBoxDuration.SelectedIndex = 0;
                    break;
                case 5:
                    this.comboBoxDuration.SelectedIndex = 1;
                    break;
                case 10:
                    this.comboBoxDuration.SelectedIndex = 2;
                    break;
                default:
                    this.comboBoxDuration.SelectedIndex = 0;
                    break;
            }

            //BGMファイルパス
            this.textBGM.PathText = this.viewModel.GetBGMPath();

            //BGM再生するか
            this.checkBoxBGM.IsChecked = this.viewModel.IsPlayBGM();

            //ムービー再生するか
            this.checkBoxMovie.IsChecked = this.viewModel.IsPlayMovie();

            //エンドレス再生するか
            this.checkBoxLoopPlay.IsChecked = this.viewModel.IsContinutiy();

            //BGM
            if (this.viewModel.IsPlayBGM() == true)
            {
                this.textBGM.Foreground = new SolidColorBrush(Colors.Black);
                this.textBGM.IsEnabled = true;
                this.buttonBGM.IsEnabled = true;
            }

            //初回表示時はダイアログを表示させる
            if (this._isFirstTime)
            {
                CNorbelioMiscUtil.TryToShow32bitWarningDialog(this, true);
            }
        }

        /// <summary>
        /// Guidance follows the index mapping used in Loaded, with the standard text for any other
        /// index.
        /// </summary>
        private void cmbbSlideshowStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //トランジションのアドバイス
            switch (this.comboBoxStyle.SelectedIndex)
            {
                case 0: //スタンダード
                    this.txtblockGuidance.Text = this.AppModel.GetString("IDS_AREA_STYLESET_STYLE_STANDARD_GUIDANCE");
                    break;
                case 1: //フェード
                    this.txtblockGuidance.Text = this.AppModel.GetString("IDS_AREA_STYLESET_STYLE_FADE_GUIDANCE");
                    break;
                case 2: //ワイプ
                    this.txtblockGuidance.Text = this.AppModel.GetString("IDS_AREA_STYLESET_STYLE_WIPE_GUIDANCE");
                    break;
                case 3: //ランダム
                    this.txtblockGuidance.Text = this.AppModel.GetString("IDS_AREA_STYLESET_STYLE_RANDOM_GUIDANCE");
                    break;
                default:
                    this.txtblockGuidance.Text = this.AppModel.GetString("IDS_AREA_STYLESET_STYLE_STANDARD_GUIDANCE");
                    break;
            }
        }

        /// <summary>
        /// Leaves the view model untouched by this handler, but a file already picked in
        /// buttonBGM_Click has already been stored there along with its folder.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            //エンドレス再生設定
            bool bEndles = this.checkBoxLoopPlay.IsChecked == true;
            this.viewModel.SetContinutiy(bEndles);

            //BGM再生設定
            bool playBGM = this.checkBoxBGM.IsChecked == true;
            this.viewModel.SetPlayBGM(playBGM);

            //ムービー再生設定
            bool playMovie = this.checkBoxMovie.IsChecked == true;
            this.viewModel.SetPlayMovie(playMovie);

            //適用するトランジション
            moviecreatormodel.eTransitionStyle transtionStyle = moviecreatormodel.eTransitionStyle.kTransitionStandard;
            // Reverses the mapping used in Loaded. An unexpected index is saved as kTransitionStandard.
            switch (this.comboBoxStyle.SelectedIndex)
            {
                case 0:
                    transtionStyle = moviecreatormodel.eTransitionStyle.kTransitionStandard;
                    break;
                case 1:
                    transtionStyle = moviecreatormodel.eTransitionStyle.kFadeinFadeout;
                    break;
                case 2:
                    transtionStyle = moviecreatormodel.eTransitionStyle.kWipe;
                    break;
                case 3:
                    transtionStyle = moviecreatormodel.eTransitionStyle.kRandom;
                    break;
                default:
                    transtionStyle = moviecreatormodel.eTransitionStyle.kTransitionStandard;
                    break;
            }
            this.viewModel.SetStyle(transtionStyle);

            //再生時間
            int duration = 0;
            // Reverse of the Loaded mapping; an unexpected index saves 3.
            switch (this.comboBoxDuration.SelectedIndex)
            {
                case 0:
                    duration = 3;
                    break;
                case 1:
                    duration = 5;
                    break;
                case 2:
                    duration = 10;
                    break;
                default:
                    duration = 3;
                    break;
            }
            this.viewModel.SetDuration(duration);
            // The path box's text is stored even when BGM is unchecked, so a dropped file reaches
            // the view model here.
            this.viewModel.SetBGMPath(this.textBGM.PathText);

            // The check runs after every setter, so it sees the values just chosen; those values
            // stay in the view model even when the dialog remains open.
            if (this.viewModel.IsShowIncludeMovieWarning())
            {
                CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_SLIDESHOW_NO_IMAGE", "IDS_DIALOG_SLIDESHOW_SETTING_TITLE", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void buttonBGM_Click(object sender, RoutedEventArgs e)
        {
            //BGM選択ダイアログを開く
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.FileName = "";
            ofd.DefaultExt = "*.*";
            ofd.Filter = this.AppModel.GetString("IDS_DIALOG_ADD_AUDIO_FILTER");
            ofd.Multiselect = false;
            ofd.Title = this.AppModel.GetString("IDS_DIALOG_ADD_AUDIO_TITLE");
            string oldPath = this.viewModel.GetBGMFolder();
            // Uses the last BGM folder only if it is non-empty and still exists; otherwise the
            // sample BGM folder.
            if (0 < oldPath.Length && System.IO.Directory.Exists(oldPath) == true)
            {
                //前と同じフォルダを規定値として設定する
                ofd.InitialDirectory = oldPath;
            }
            else
            {
                ofd.InitialDirectory = CNorbelioMiscUtil.GetSampleBGMPath();
            }

            var ret = ofd.ShowDialog();
            if (ret == true && ofd.FileName != null)
            {
                string path = ofd.FileName;
                // An unsupported file only shows an error; the previous path is kept.
                if (this.AppModel.IsSupportedAudio(path) == false)
                {
                    this.ShowInvalidFileError(path);
                }
                else
                {
                    this.textBGM.PathText = path;
                    this.viewModel.SetBGMPath(path);
                    // Unlike a drop, a picked file goes straight to the view model and its folder
                    // is saved for the next dialog.
                    this.viewModel.SaveBGMFolder();
                }
            }
        }

        private void textBgm_Drop(object sender, DragEventArgs e)
        {
            // Data that is not a file-drop string array gives null, and the drop is ignored.
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null)
            {
                return;
            }

            // Only the first path with an accepted extension is handled; the loop stops there even
            // if that file turns out unsupported. Example: dropping a.jpg, b.M4A and c.wav
            // considers b.M4A only.
            foreach (var path in paths)
            {
                if (this.IsAudioFile(path) == true)
                {
                    if (this.AppModel.IsSupportedAudio(path) == false)
                    {
                        this.ShowInvalidFileError(path);
                    }
                    else
                    {
                        // Only the text is set here; the view model receives it through SetBGMPath
                        // when OK is pressed.
                        this.textBGM.PathText = path;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true when the extension matches an accepted one ignoring case; null, or a path
        /// with no extension (empty string), gives false.
        /// </summary>
        private bool IsAudioFile(string filePath)
        {
            bool bIsVideo = false;
            if (filePath != null)
            {
                string ext = System.IO.Path.GetExtension(filePath);

                foreach (var audioExt in this.acceptableAudioExtensions)
                {
                    if (string.Compare(ext, audioExt, true) == 0)
                    {
                        bIsVideo = true;
                        break;
                    }
                }
            }
            return bIsVideo;
        }

        private void ShowInvalidFileError(string invalidFilePath)
        {
            // The message shows only the file name, not the full path, followed by the localized
            // text on a new line.
            CNorbelioMiscUtil.ShowCustomTextMsgBox(System.IO.Path.GetFileName(invalidFilePath) + Environment.NewLine + this.AppModel.GetString("IDS_ERROR_MESSAGE_UNSUPPORTED_FILE")
                , "IDS_DIALOG_SLIDESHOW_SETTING_TITLE", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// BGMチェックをクリックした時
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベント引数</param>
        private void checkBoxBGM_Clicked(object sender, RoutedEventArgs e)
        {
            // An indeterminate checkbox counts as unchecked and greys out the path box and browse
            // button.
            if (this.checkBoxBGM.IsChecked == true)
            {
                this.textBGM.Foreground = new SolidColorBrush(Colors.Black);
                this.textBGM.IsEnabled = true;
                this.buttonBGM.IsEnabled = true;
            }
            else
            {
                this.textBGM.Foreground = new SolidColorBrush(Colors.Gray);
                this.textBGM.IsEnabled = false;
                this.buttonBGM.IsEnabled = false;
            }
        }

        private void textBgm_DragOver(object sender, DragEventArgs e)
        {
            // Marking DragOver handled stops it from routing further; the drop effects are left
            // unchanged.
            e.Handled = true;
        }
    }
}
