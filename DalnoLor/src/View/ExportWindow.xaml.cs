/*
 * Collects video export settings and starts the export, in a WPF window used for the Create,
 * Convert and Connect export types. The export type decides which styles cmbbExportStyle offers.
 * Choosing a style either shows fixed format, size and frame-rate texts, or, for the detailed
 * style, fills three combo boxes that chain: the size choice decides which frame rates are
 * offered. Selections, the destination folder and the file name are saved in static App fields and
 * restored the next time the window loads. On export, the destination is probed for write access,
 * type- and style-specific checks run, the public properties are filled, and a ProgressWindow
 * owned by this window runs the export. For Convert, the configured source files that exist are
 * held open for reading until Dispose.
 */
using telviTo;
using moviecreatormodel;
using DalnoLor.MiscUtility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace DalnoLor.View
{
    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : Window
    {
        #region Win32API
        /// <summary>
        /// Win32 calls that read and write a window's style bits; OnSourceInitialized uses them to
        /// strip the system menu.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("User32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        #endregion Win32API
        #region ダイアログスタイル設定
        #region 定数
        /// <summary>
        /// Index that makes GetWindowLong and SetWindowLong address the window style word.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bit for the caption's system menu.
        /// </summary>
        private const int WS_SYSMENU = 0x80000;
        #endregion 定数
        #region protected メソッド
        /// <summary>
        /// ダイアログのシステムメニューを非表示にする
        /// </summary>
        protected override void
        OnSourceInitialized( EventArgs e )
        {
            // The base call comes first because the native window handle exists only from this
            // point, which is why the style is changed here and not in the constructor.
            base.OnSourceInitialized( e );
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            // Read-modify-write: only the WS_SYSMENU bit is cleared and every other style bit
            // keeps its value. Without the system menu the caption also shows no close button.
            int style = GetWindowLong(hWnd, GWL_STYLE);
            style &= ~(WS_SYSMENU);
            SetWindowLong(hWnd, GWL_STYLE, style);
        }
        #endregion protected メソッド
        #endregion ダイアログスタイル設定

        #region 動的テキスト管理
        /// <summary>
        /// Display texts filled once by InitializeStrings. Handlers identify selections by
        /// comparing item contents with these fields, so the texts within each group must differ
        /// from one another.
        /// </summary>
        private string CAPTION_FINISH;
        private string STYLE_QUICK;
        private string STYLE_PC;
        private string STYLE_YT;
        private string STYLE_SNS;
        private string STYLE_DETAIL;
        private string GUIDE_PC;
        private string GUIDE_YT;
        private string GUIDE_SNS;
        private string GUIDE_DETAIL;
        private string GUIDE_DETAIL_CONVERT;
        private string GUIDE_QUICK_CONVERT;
        private string GUIDE_QUICK_CONNECT;
        private string FORM_264_AAC_MP4;
        private string FORM_264_AAC_MOV;
        private string FORM_264_PCM_MOV;
        private string FORM_ORIGINAL;
        private string SIZE_3840x2160;
        private string SIZE_1920x1080;
        private string SIZE_1280x720;
        private string SIZE_960x540;
        private string SIZE_640x480;
        private string SIZE_640x424;
        private string SIZE_ORIGINAL;
        private string FPS_24;
        private string FPS_25;
        private string FPS_30;
        private string FPS_50;
        private string FPS_60;
        private string FPS_ORIGINAL;

        /// <summary>
        /// Indexed by the integer value of the size returned from GetSuitableMovieSize: position 0
        /// holds 3840 x 2160 and position 5 holds 640 x 424.
        /// </summary>
        private List<String> SizeTextList;

        /// <summary>
        /// Loads the localized texts from Model by resource key; the sizes and frame rates are
        /// fixed literals. It must run before PrepareComboBoxItems, because every item is built
        /// from these fields.
        /// </summary>
        private void InitializeStrings()
        {
            CAPTION_FINISH = Model.GetString("IDS_DIALOG_OUTPUT_BUTTON_QUIT");
            STYLE_QUICK = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_QUICK");
            STYLE_PC = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_PC");
            STYLE_YT = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_YOUTUBE");
            STYLE_SNS = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_SNS");
            STYLE_DETAIL = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_ADVANCEDSETTINGS");
            GUIDE_PC = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_PC_GUIDANCE");
            GUIDE_YT = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_YOUTUBE_GUIDANCE");
            GUIDE_SNS = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_SNS_GUIDANCE");
            GUIDE_DETAIL = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_ADVANCEDSETTINGS_GUIDANCE2");
            GUIDE_DETAIL_CONVERT = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_ADVANCEDSETTINGS_GUIDANCE1");
            GUIDE_QUICK_CONVERT = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_QUICK_GUIDANCE_1");
            GUIDE_QUICK_CONNECT = Model.GetString("IDS_DIALOG_OUTPUT_STYLE_LST_QUICK_GUIDANCE_2");
            FORM_264_AAC_MP4 = Model.GetString("IDS_DIALOG_OUTPUT_TYPE_LST_MP4_H264AAC");
            FORM_264_AAC_MOV = Model.GetString("IDS_DIALOG_OUTPUT_TYPE_LST_MOV_H264AAC");
            FORM_264_PCM_MOV = Model.GetString("IDS_DIALOG_OUTPUT_TYPE_LST_MOV_H264PCM");
            // FORM_ORIGINAL, SIZE_ORIGINAL and FPS_ORIGINAL all use the same key; the quick style
            // shows them in place of concrete values.
            FORM_ORIGINAL = Model.GetString("IDS_DIALOG_OUTPUT_TYPE_LST_NOCHANGE");
            SIZE_3840x2160 = "3840 x 2160";
            SIZE_1920x1080 = "1920 x 1080";
            SIZE_1280x720 = "1280 x 720";
            SIZE_960x540 = "960 x 540";
            SIZE_640x480 = "640 x 480";
            SIZE_640x424 = "640 x 424";
            SIZE_ORIGINAL = Model.GetString("IDS_DIALOG_OUTPUT_TYPE_LST_NOCHANGE");
            // Called only after the six SIZE_ literals are assigned, because the list takes the
            // field values as they are at this moment.
            InitSizeTextList();
            FPS_24 = "24fps";
            FPS_25 = "25fps";
            FPS_30 = "30fps";
            FPS_50 = "50fps";
            FPS_60 = "60fps";
            FPS_ORIGINAL = Model.GetString("IDS_DIALOG_OUTPUT_TYPE_LST_NOCHANGE");
        }

        /// <summary>
        /// Rebuilds the list from scratch, largest size first. This order differs from SizeItems,
        /// which starts at 1920 x 1080, so indexes into the two lists do not line up.
        /// </summary>
        private void InitSizeTextList()
        {
            SizeTextList = new List<string>();
            SizeTextList.Add(SIZE_3840x2160);
            SizeTextList.Add(SIZE_1920x1080);
            SizeTextList.Add(SIZE_1280x720);
            SizeTextList.Add(SIZE_960x540);
            SizeTextList.Add(SIZE_640x480);
            SizeTextList.Add(SIZE_640x424);
        }

        /// <summary>
        /// Maps a frame rate to its display text, so 30 gives FPS_30, "30fps". Any value other than
        /// 24, 25, 30, 50 or 60 gives an empty string. DecideExportParams matches that string to no
        /// rate, so FrameRate keeps its previous value.
        /// </summary>
        private string GetFrameRateText(int frameRateValue)
        {
            string frameRateText = "";
            switch (frameRateValue)
            {
                case 24:
                    frameRateText = FPS_24;
                    break;
                case 25:
                    frameRateText = FPS_25;
                    break;
                case 30:
                    frameRateText = FPS_30;
                    break;
                case 50:
                    frameRateText = FPS_50;
                    break;
                case 60:
                    frameRateText = FPS_60;
                    break;
            }
            return frameRateText;
        }
        #endregion 動的テキスト管理

        /// <summary>
        /// Item lists built once by PrepareComboBoxItems and added to the combo boxes again each
        /// time the style or the size changes.
        /// </summary>
        private List<ComboBoxItem> StyleItems;
        private List<ComboBoxItem> FormatItems;
        private List<ComboBoxItem> SizeItems;
        /// <summary>
        /// FpsItems_A offers 24 to 60 fps and FpsItems_B offers 24 to 30 fps. Both lists share the
        /// same item instances for 24, 25 and 30.
        /// </summary>
        private List<ComboBoxItem> FpsItems_A;
        private List<ComboBoxItem> FpsItems_B;
        /// <summary>
        /// Source of localized strings and export configuration. It is taken from App in the
        /// constructor before any string is loaded.
        /// </summary>
        private CQuaroNex Model;
        private MainWindow ParentMainWindow;
        /// <summary>
        /// Set true in the constructor. It lets the PC style ask Model for a high-fps-capable rate,
        /// and lets 1920 x 1080 and 1280 x 720 in the detailed style offer 50 and 60 fps.
        /// </summary>
        private bool IsAllowHighFps;
        private bool IsAllowHighResolution;
        /// <summary>
        /// Created only for Convert and null for the other types, which Dispose checks for.
        /// </summary>
        private List<FileStream> LockedFileKeeperList;

        #region プロパティ
        /// <summary>
        /// Results of the dialog, filled by btnExport_Click and DecideExportParams before the
        /// ProgressWindow is created. The private setters keep them read-only outside this class.
        /// </summary>
        public eExportCodecType VideoStreamType { get; private set; }
        public eExportCodecType AudioStreamType { get; private set; }
        public int VideoStreamWidth { get; private set; }
        public int VideoStreamHeight { get; private set; }
        public int FrameRate { get; private set; }
        public int BitRate { get; private set; }
        public int AudioChannels { get; private set; }
        public int AudioSampleRate { get; private set; }
        public int AudioBitsPerSample { get; private set; }
        public bool AudioFadeout { get; private set; }
        /// <summary>
        /// Compared in btnExport_Click against the per-style length limits; the default 0 passes
        /// both limits.
        /// </summary>
        public long TimelineDuration { get; private set; }
        public string DestFolder { get; private set; }
        public string DestFileName { get; private set; }
        public string DestFileExt { get; private set; }
        public eExportType ExportType { get; private set; }
        public bool QuickMode { get; private set; }
        /// <summary>
        /// Set only when a quick Convert hits a GOP error: eOperationCopy if the user answers Yes,
        /// eOperationSkip otherwise.
        /// </summary>
        public eOperationType UnsupportedConvertOperation { get; private set; }
        #endregion プロパティ

        /// <summary>
        /// The nine characters that txtFileName_TextChanged strips from the file name as it is
        /// typed.
        /// </summary>
        private char[] InvalidFileNameChars = new char[] { '\\', '/', ':', '*', '?', '<', '>', '|', '"' };

        /// <summary>
        /// The order matters: InitializeStrings needs Model, and InitializeComponent must create
        /// the controls before the cancel caption and the file name box are touched. The defaults
        /// make this a Create export with zero duration and no parent.
        /// </summary>
        public ExportWindow( eExportType exportType = eExportType.eExportCreate,
                             long timelineDuration = 0,
                             MainWindow parent = null,
                             bool isIncludeImage = false)
        {
            // モデル更新
            Model = App.GetAbsoluteModel();
            // GUIコンポーネント初期化
            InitializeComponent();
            InitializeStrings();

            // エクスポート種別取得
            this.ExportType = exportType;
            // タイムライン総再生時間を記憶
            this.TimelineDuration = timelineDuration;
            // 親を記憶
            this.ParentMainWindow = parent;
            // GOP長が変化しうるような高速処理を許可する
            this.IsAllowHighFps = true;

            // 高精細処理を許可
            this.IsAllowHighResolution = true;
            #region ロックファイル作成
            // For Convert, each configured file that exists is opened for reading with
            // FileShare.Read. Other processes can still read it but cannot open it for writing or
            // delete it while it is held. Missing paths are skipped, and Dispose closes the
            // streams.
            if (this.ExportType == eExportType.eExportConvert)
            {
                LockedFileKeeperList = new List<FileStream>();
                List<String> filePathList = Model.GetFilePathsInConfig();
                foreach( String filePath in filePathList)
                {
                    if( File.Exists( filePath ) )
                    {
                        LockedFileKeeperList.Add(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
                    }
                }
            }
            #endregion ロックファイル作成

            // キャンセルボタン表示を初期化
            bool enableFileNameInput = true;
            // Convert and Connect relabel the cancel button with CAPTION_FINISH; Create keeps the
            // caption from the XAML.
            switch (this.ExportType)
            {
                case eExportType.eExportConvert:
                    this.btnCancel.Content = this.CAPTION_FINISH;

                    if (Model.GetMovieCountFromConfig() > 1)
                    {
                        // 変換の場合は、動画が複数あればファイル名は入力できない
                        enableFileNameInput = false;
                    }

                    break;

                case eExportType.eExportConnect:
                    this.btnCancel.Content = this.CAPTION_FINISH;
                    break;

                case eExportType.eExportCreate:
                    // CreateはデフォルトでCaptionが完了とかなってるので
                    // 特に何かすることはない
                    break;
            }

            // ファイル名テキストボックスが活性かどうか
            if(enableFileNameInput)
            {
                //デフォルトファイル名をここで決める
                DateTime localDate = DateTime.Today;
                // The default name is VIDEO_ followed by today's month and day as four digits.
                // RestoreExportSetting replaces it when a stored name is not blank.
                string mmdd = localDate.Date.ToString("MMdd");

                this.txtFileName.Text = "VIDEO_" + mmdd;
            }
            else
            {
                // Convert with more than one movie leaves the name empty and the box disabled.
                // CheckIsEnableOutput accepts an empty name only in that case.
                this.txtFileName.Text = "";
                this.txtFileName.IsEnabled = false;
            }

        }

        /// <summary>
        /// The finalizer runs Dispose, so the held files are closed when the window is collected.
        /// </summary>
        ~ExportWindow()
        {
            this.Dispose();
        }

        /// <summary>
        /// Closes each stream the constructor opened for Convert. For the other types the list is
        /// null and nothing happens.
        /// </summary>
        public void Dispose()
        {
            if(this.LockedFileKeeperList != null)
            {
                foreach (FileStream fileStream in this.LockedFileKeeperList)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// The default folder is set first so that RestoreExportSetting can overwrite it with the
        /// stored one. PrepareComboBoxItems must run before any style is selected, because
        /// selecting fires cmbbExportStyle_SelectionChanged, which reads FormatItems and SizeItems.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 保存先ディレクトリーをユーザーフォルダのムービーフォルダにセットする
            // ムービーフォルダが存在しない場合、ユーザーフォルダにセットする
            this.txtDestFolder.PathText = Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)) ? Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            this.PrepareComboBoxItems();

            #region 書き出し形式
            // Adding items selects none of them; RestoreExportSetting makes the first selection.
            foreach (ComboBoxItem item in this.StyleItems)
            {
                this.cmbbExportStyle.Items.Add(item);
            }
            #endregion 書き出し形式

            RestoreExportSetting();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // ボタンにフォーカスが当たっている状態にしておきたい
            this.btnExport.Focus();
        }

        /// <summary>
        /// Selecting the style fires cmbbExportStyle_SelectionChanged, which fills the format and
        /// size combo boxes, and through the size selection the frame rates. That happens before
        /// the index-3 branch selects items in them.
        /// </summary>
        private void RestoreExportSetting()
        {
            //前回選択したものに
            // The stored index is shared by the export types; past this type's shorter list, the
            // first style is taken.
            if (App.StoredExportStyleIndex >= cmbbExportStyle.Items.Count) { App.StoredExportStyleIndex = 0; }
            ((ComboBoxItem)cmbbExportStyle.Items[App.StoredExportStyleIndex]).IsSelected = true;
            // Index 3 is the detailed style only in the Create list (PC, YT, SNS, detail). In the
            // shorter Convert and Connect lists, the check above has already reset a stored 3 to
            // 0. The stored format, size and frame-rate indexes are then applied to the freshly
            // filled combo boxes.
            if (App.StoredExportStyleIndex == 3)
            {
                ((ComboBoxItem)cmbbFormat.Items[App.StoredExportFormatIndex]).IsSelected = true;
                ((ComboBoxItem)cmbbSize.Items[App.StoredExportSizeIndex]).IsSelected = true;
                ((ComboBoxItem)cmbbFrameRate.Items[App.StoredExportFramerateIndex]).IsSelected = true;
            }
            // 保存先ディレクトリと出力ファイル名を前回出力時の設定に設定する
            if (!String.IsNullOrWhiteSpace(App.StoredExportDestFolder))
            {
                // Blank stored values keep the defaults set by Window_Loaded and the constructor.
                this.txtDestFolder.PathText = App.StoredExportDestFolder;
            }
            if (!String.IsNullOrWhiteSpace(App.StoredExportFileName))
            {
                this.txtFileName.Text = App.StoredExportFileName;
            }
        }

        /// <summary>
        /// Builds a left-aligned, vertically centered item whose Content is the exact text that the
        /// handlers later compare against the STYLE_, FORM_, SIZE_ and FPS_ fields.
        /// </summary>
        private ComboBoxItem CreateComboBoxItem(string text)
        {
            return new ComboBoxItem()
            {
                Content = text,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
        }

        /// <summary>
        /// Creates every item list once per window. The style list depends on the export type:
        /// Convert gets quick and detail, Connect gets quick only, Create gets PC, YT, SNS and
        /// detail. A stored App style index therefore means a different style for each type.
        /// </summary>
        private void PrepareComboBoxItems()
        {
            // 書き出し形式
            var itemQuick = CreateComboBoxItem(this.STYLE_QUICK);
            var itemPC = CreateComboBoxItem(this.STYLE_PC);
            var itemYT = CreateComboBoxItem(this.STYLE_YT);
            var itemSNS = CreateComboBoxItem(this.STYLE_SNS);
            var itemDetail = CreateComboBoxItem(this.STYLE_DETAIL);
            this.StyleItems = new List<ComboBoxItem>();
            if (this.ExportType == eExportType.eExportConvert)
            {
                this.StyleItems.Add(itemQuick);
                this.StyleItems.Add(itemDetail);
            }
            else if (this.ExportType == eExportType.eExportConnect)
            {
                this.StyleItems.Add(itemQuick);
            }
            else
            {
                this.StyleItems.Add(itemPC);
                this.StyleItems.Add(itemYT);
                this.StyleItems.Add(itemSNS);
                this.StyleItems.Add(itemDetail);
            }

            // 詳細設定_形式
            var itemF_264_AAC_MP4 = CreateComboBoxItem(this.FORM_264_AAC_MP4);
            var itemF_264_AAC_MOV = CreateComboBoxItem(this.FORM_264_AAC_MOV);
            var itemF_264_PCM_MOV = CreateComboBoxItem(this.FORM_264_PCM_MOV);
            this.FormatItems = new List<ComboBoxItem>();
            this.FormatItems.Add(itemF_264_AAC_MP4);
            this.FormatItems.Add(itemF_264_AAC_MOV);
            this.FormatItems.Add(itemF_264_PCM_MOV);

            // 詳細設定_サイズ
            var itemS_4K = CreateComboBoxItem(this.SIZE_3840x2160);
            var itemS_FHD  = CreateComboBoxItem(this.SIZE_1920x1080);
            var itemS_HD = CreateComboBoxItem(this.SIZE_1280x720);
            var itemS_qHD = CreateComboBoxItem(this.SIZE_960x540);
            var itemS_VGA = CreateComboBoxItem(this.SIZE_640x480);
            var itemS_nVGA = CreateComboBoxItem(this.SIZE_640x424);
            // Detailed sizes run downward from 1920 x 1080. 640 x 424 is appended only for Create,
            // giving five entries there and four for the other types.
            this.SizeItems = new List<ComboBoxItem>();
            this.SizeItems.Add(itemS_FHD);
            this.SizeItems.Add(itemS_HD);
            this.SizeItems.Add(itemS_qHD);
            this.SizeItems.Add(itemS_VGA);
            if (this.ExportType == eExportType.eExportCreate)
            {
                this.SizeItems.Add(itemS_nVGA);
            }

            // 詳細設定_FPS
            var itemFPS_24 = CreateComboBoxItem(this.FPS_24);
            var itemFPS_25 = CreateComboBoxItem(this.FPS_25);
            var itemFPS_30 = CreateComboBoxItem(this.FPS_30);
            var itemFPS_50 = CreateComboBoxItem(this.FPS_50);
            var itemFPS_60 = CreateComboBoxItem(this.FPS_60);
            this.FpsItems_A = new List<ComboBoxItem>();
            this.FpsItems_A.Add(itemFPS_24);
            this.FpsItems_A.Add(itemFPS_25);
            this.FpsItems_A.Add(itemFPS_30);
            this.FpsItems_A.Add(itemFPS_50);
            this.FpsItems_A.Add(itemFPS_60);
            // The 24, 25 and 30 items go into both lists, so only one list may be in cmbbFrameRate
            // at a time. cmbbSize_SelectionChanged clears that combo before adding either list.
            this.FpsItems_B = new List<ComboBoxItem>();
            this.FpsItems_B.Add(itemFPS_24);
            this.FpsItems_B.Add(itemFPS_25);
            this.FpsItems_B.Add(itemFPS_30);
        }

        #region 書き出し設定変更イベントハンドラ

        /// <summary>
        /// Rebuilds the settings area whenever the style changes. It picks the guidance text, then
        /// either shows fixed texts for the quick and preset styles or fills the detailed combo
        /// boxes.
        /// </summary>
        private void cmbbExportStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Comboboxが未初期化の場合は戻る
            if (this.cmbbFormat == null ||
                this.cmbbSize == null ||
                this.cmbbFrameRate == null)
            {
                // The handler can fire before the three dependent combo boxes are assigned;
                // returning here keeps them from being touched then.
                return;
            }

            // 書き出し形式・サイズ・フレームレートのCombobox要素をクリア
            if (this.cmbbFormat.Items.Count > 0) { this.cmbbFormat.Items.Clear(); }
            // Clearing fires the format, size and frame-rate handlers with no selection. Their
            // index guards, and the size handler's empty-list check, keep the stored App indexes
            // from being overwritten.
            if (this.cmbbSize.Items.Count > 0) { this.cmbbSize.Items.Clear(); }
            if (this.cmbbFrameRate.Items.Count > 0) { this.cmbbFrameRate.Items.Clear(); }

            // 参考表示変更
            string selectedText = (string)((ComboBoxItem)this.cmbbExportStyle.SelectedItem).Content;
            // For quick, Connect shows its own guidance and every other type shows the Convert
            // guidance. The detailed style has one text for Create and another for Convert.
            if (selectedText == this.STYLE_QUICK)
            {
                if (this.ExportType == eExportType.eExportConnect)
                {
                    this.txtGuidance.Text = this.GUIDE_QUICK_CONNECT;
                }
                else
                {
                    this.txtGuidance.Text = this.GUIDE_QUICK_CONVERT;
                }
            }
            else if (selectedText == this.STYLE_PC)
            {
                this.txtGuidance.Text = this.GUIDE_PC;
            }
            else if (selectedText == this.STYLE_YT)
            {
                this.txtGuidance.Text = this.GUIDE_YT;
            }
            else if (selectedText == this.STYLE_SNS)
            {
                this.txtGuidance.Text = this.GUIDE_SNS;
            }
            else if (selectedText == this.STYLE_DETAIL)
            {
                if(this.ExportType == eExportType.eExportCreate)
                {
                    this.txtGuidance.Text = this.GUIDE_DETAIL;
                }
                else if (this.ExportType == eExportType.eExportConvert)
                {
                    this.txtGuidance.Text = this.GUIDE_DETAIL_CONVERT;
                }
            }

            // 書き出し形式UI
            if (selectedText == this.STYLE_QUICK)
            {
                // テキスト設定
                this.txtFormat.Text = this.FORM_ORIGINAL;
                this.txtSize.Text = this.SIZE_ORIGINAL;
                this.txtFrameRate.Text = this.FPS_ORIGINAL;
                // UI設定
                this.txtFormat.Visibility = Visibility.Visible;
                this.txtSize.Visibility = Visibility.Visible;
                this.txtFrameRate.Visibility = Visibility.Visible;
                // Quick exports keep the source format, size and rate, so only the no-change texts
                // are shown and the combo boxes are hidden.
                this.cmbbFormat.Visibility = Visibility.Hidden;
                this.cmbbSize.Visibility = Visibility.Hidden;
                this.cmbbFrameRate.Visibility = Visibility.Hidden;
            }
            else if (selectedText != this.STYLE_DETAIL) // 詳細設定以外
            {
                // テキスト設定
                this.txtFormat.Text = this.FORM_264_AAC_MP4;
                // Preset styles always show FORM_264_AAC_MP4 as the format. For the size, PC and
                // YT ask Model with eEMSTypeM and SNS asks with eEMSTypeS.
                if (selectedText == this.STYLE_PC || selectedText == this.STYLE_YT)
                {
                    var movieSizeType = Model.GetSuitableMovieSize(eMovieSize.eEMSTypeM);
                    // The returned size is cast to int and used as a position in SizeTextList; a
                    // value of 1, for example, shows 1920 x 1080.
                    this.txtSize.Text = this.SizeTextList[(int)movieSizeType];
                }
                else if (selectedText == this.STYLE_SNS)
                {
                    var movieSizeType = Model.GetSuitableMovieSize(eMovieSize.eEMSTypeS);
                    this.txtSize.Text = this.SizeTextList[(int)movieSizeType];
                }
                if (selectedText == this.STYLE_PC)
                {
                    // PC passes IsAllowHighFps, which the constructor sets to true, while YT and
                    // SNS pass false. GetFrameRateText turns the returned number into the
                    // displayed text.
                    int frameRate = Model.GetSuitableFrameRate(this.IsAllowHighFps);
                    this.txtFrameRate.Text = this.GetFrameRateText( frameRate );
                }
                else if (selectedText == this.STYLE_YT || selectedText == this.STYLE_SNS)
                {
                    int frameRate = Model.GetSuitableFrameRate(false);
                    this.txtFrameRate.Text = this.GetFrameRateText(frameRate);
                }
                // UI設定
                this.txtFormat.Visibility = Visibility.Visible;
                this.txtSize.Visibility = Visibility.Visible;
                this.txtFrameRate.Visibility = Visibility.Visible;
                this.cmbbFormat.Visibility = Visibility.Hidden;
                this.cmbbSize.Visibility = Visibility.Hidden;
                this.cmbbFrameRate.Visibility = Visibility.Hidden;
            }
            else // 詳細設定
            {
                // コンボボックス要素を設定
                foreach (ComboBoxItem item in this.FormatItems)
                {
                    this.cmbbFormat.Items.Add(item);
                }
                ((ComboBoxItem)this.cmbbFormat.Items[App.StoredExportFormatIndex]).IsSelected = true;
                // Selecting the stored size below fires cmbbSize_SelectionChanged, which fills
                // cmbbFrameRate, so the frame-rate combo is not filled here.
                foreach (ComboBoxItem item in this.SizeItems)
                {
                    this.cmbbSize.Items.Add(item);
                }
                // 640 x 424 (index 4) is only in the Create list: elsewhere the last size stands for it.
                if (App.StoredExportSizeIndex >= this.cmbbSize.Items.Count) { App.StoredExportSizeIndex = this.cmbbSize.Items.Count - 1; }
                ((ComboBoxItem)this.cmbbSize.Items[App.StoredExportSizeIndex]).IsSelected = true;

                // UI設定
                this.txtFormat.Visibility = Visibility.Hidden;
                this.txtSize.Visibility = Visibility.Hidden;
                this.txtFrameRate.Visibility = Visibility.Hidden;
                this.cmbbFormat.Visibility = Visibility.Visible;
                this.cmbbSize.Visibility = Visibility.Visible;
                this.cmbbFrameRate.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Remembers the format index at once. The -1 produced by clearing the combo is ignored.
        /// </summary>
        private void cmbbFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cmbbFormat.SelectedIndex >= 0)
            {
                App.StoredExportFormatIndex = this.cmbbFormat.SelectedIndex;
            }
        }

        /// <summary>
        /// The size choice decides the frame-rate list only in the detailed style. With
        /// IsAllowHighFps set, 1920 x 1080 and 1280 x 720 get 24 to 60 fps; all other sizes get 24
        /// to 30 fps.
        /// </summary>
        private void cmbbSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 詳細設定の場合以外はここで終了
            if ((string)((ComboBoxItem)this.cmbbExportStyle.SelectedItem).Content != this.STYLE_DETAIL)
            {
                return;
            }

            // Returns while the size list is empty, as it is right after the style handler clears
            // it, or while the frame-rate combo is not yet assigned.
            if (this.cmbbSize.Items.Count == 0 || this.cmbbFrameRate == null)
            {
                return;
            }
            // Emptied before refilling, because the two fps lists share item instances and the new
            // size may need the other list.
            if (this.cmbbFrameRate.Items.Count > 0) { this.cmbbFrameRate.Items.Clear(); }

            if (this.cmbbSize.SelectedIndex >= 0)
            {
                App.StoredExportSizeIndex = this.cmbbSize.SelectedIndex;
            }

            string selectedText = (string)((ComboBoxItem)this.cmbbSize.SelectedItem).Content;
            if (this.IsAllowHighFps &&
                (selectedText == this.SIZE_1920x1080 ||
                 selectedText == this.SIZE_1280x720))
            {
                foreach (ComboBoxItem item in this.FpsItems_A)
                {
                    this.cmbbFrameRate.Items.Add(item);
                }
            }
            else
            {
                foreach (ComboBoxItem item in this.FpsItems_B)
                {
                    this.cmbbFrameRate.Items.Add(item);
                }
                // The short list has indexes 0 to 2, so a stored 50 or 60 fps index (3 or 4) falls
                // back to 2, which is 30 fps. For example, a stored 4 combined with 960 x 540
                // selects 30fps.
                if (App.StoredExportFramerateIndex >= 3) { App.StoredExportFramerateIndex = 2; }
            }
            ((ComboBoxItem)this.cmbbFrameRate.Items[App.StoredExportFramerateIndex]).IsSelected = true;
        }

        /// <summary>
        /// Remembers the frame-rate index at once. The -1 produced by clearing the combo is
        /// ignored.
        /// </summary>
        private void cmbbFrameRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cmbbFrameRate.SelectedIndex >= 0)
            {
                App.StoredExportFramerateIndex = this.cmbbFrameRate.SelectedIndex;
            }
        }
        #endregion 書き出し設定変更イベントハンドラ


        /// <summary>
        /// Export flow: log the button press and the style, probe the folder for write access, run
        /// the type and style checks, store the settings, fill the public parameters, then run
        /// ProgressWindow modally and close according to its result. A failed check returns with
        /// the window still open. The exceptions are the Create audio check and a declined copy
        /// without isDoneError, which close the window.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // GUIアプリログ更新（書き出し押下）
            App.IfasNMEALogWrapper.GLogCountUp(GLogKey.KeyMeTopPushExport);
            // GUIアプリログ更新(書き出し設定選択)
            int logValue = 0;
            // The style is identified by its display text, as elsewhere in the window; a text that
            // matches no style leaves logValue at 0.
            string selectedText = (string)((ComboBoxItem)this.cmbbExportStyle.SelectedItem).Content;
            if (selectedText == STYLE_QUICK)
            {
                logValue = NMEALogWrapper.CreateSettingQuick;
            }
            else if(selectedText == STYLE_PC)
            {
                logValue = NMEALogWrapper.CreateSettingPC;
            }
            else if (selectedText == STYLE_YT)
            {
                logValue = NMEALogWrapper.CreateSettingYoutube;
            }
            else if (selectedText == STYLE_SNS)
            {
                logValue = NMEALogWrapper.CreateSettingWebService;
            }
            else if (selectedText == STYLE_DETAIL)
            {
                logValue = NMEALogWrapper.CreateSettingDetail;
            }
            App.IfasNMEALogWrapper.GLogSetValueInt( GLogKey.KeyMeExportSettings, logValue );
            // 出力先に書き込み権限があるかチェック（sharedフォルダへの書き込み権限はありがち）
            bool isWritable = false;
            string dir = this.txtDestFolder.PathText;
            if (Directory.Exists(dir))
            {
                // GetTempFileName creates an empty file in the temp folder only to obtain a fresh
                // name. That file is deleted at once, and just its name is reused for the probe in
                // the destination.
                string tmpPath = Path.GetTempFileName();
                File.Delete(tmpPath);
                string dirName = Path.GetFileName(tmpPath);
                string testFName = Path.Combine(dir, dirName);
                bool isError = false;
                try
                {
                    // Writing and then deleting an empty file shows that the folder is writable.
                    // Any exception counts as not writable, and a folder that does not exist is
                    // not writable either.
                    File.WriteAllText(testFName, "");
                }
                catch(Exception) 
                {
                    isError = true;
                }
                if (!isError)
                {
                    File.Delete(testFName);
                    isWritable = true;
                }
            }
            // An unwritable or missing folder shows a warning and returns, leaving the window open
            // so another folder can be chosen.
            if (!isWritable)
            {
                var message = Model.GetString("IDS_WARNING_MESSAGE_FOLDER_SET_TO_READONLY") + Environment.NewLine + Model.GetString("IDS_WARNING_MESSAGE_CHOOSE_DIFFERENT_FOLDER");
                CNorbelioMiscUtil.ShowCustomTextMsgBox(message, "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 音声の書き込み権限チェック
            if (this.ExportType == eExportType.eExportCreate)
            {
                // For Create the parent window validates the audio; on failure this window closes
                // with a false result.
                if(!this.ParentMainWindow.CheckAudioValidation())
                {
                    this.CloseWindow(false);
                    return;
                }
            }

            // クイック設定かどうかを判定する boolへ変更
            bool isQuickStyle =  (STYLE_QUICK == selectedText) ? true : false; 

            #region エクスポートタイプ別入力バリデーション
            // Only Convert with the quick style runs this block, so QuickMode is set only on this
            // path and keeps its default false for Connect.
            if (this.ExportType == eExportType.eExportConvert)
            {
                if(isQuickStyle)
                {
                    bool isDoneError = false;
                    // Reports whether quick conversion is impossible. Through isDoneError it also
                    // returns a second flag, which decides below whether a declined copy closes
                    // the window.
                    bool isGOPConvertError = Model.IsGOPConvetError(out isDoneError);

                    // Missing source files are reported, then the list is cleared so the same
                    // files are not reported again.
                    if(Model.GetMissingFileInConfigList().Count > 0)
                    {
                        CNorbelioMiscUtil.ShowFileMissingErrorMessages(Model.GetMissingFileInConfigList());
                        Model.ClearMissingFileInConfigList();
                    }
                    if (isGOPConvertError)
                    {
                        // クイック変換できないのでコピーもするか聞く
                        var message1 = Model.GetString("IDS_WARNING_MESSAGE_NOT_APPLY_QUICK") + Environment.NewLine + Environment.NewLine;
                        var message2 = Model.GetString("IDS_WARNING_MESSAGE_NOT_APPLY_QUICK_ATTENTION_TITLE") + Environment.NewLine + Model.GetString("IDS_WARNING_MESSAGE_NOT_APPLY_QUICK_ATTENTION_1") + Environment.NewLine + Model.GetString("IDS_WARNING_MESSAGE_NOT_APPLY_QUICK_ATTENTION_2"); 
                        var message = message1 + message2;
                        // Yes marks unsupported files to be copied and No marks them to be
                        // skipped. On No with isDoneError false, the window closes as finished
                        // without exporting.
                        if(CNorbelioMiscUtil.ShowCustomTextMsgBox(message, "IDS_DIALOG_SELECT_PURPOSE_CONVERT", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                            == MessageBoxResult.Yes)
                        {
                            this.UnsupportedConvertOperation = eOperationType.eOperationCopy;
                        }
                        else
                        {
                            this.UnsupportedConvertOperation = eOperationType.eOperationSkip;
                            // GOPエラー時はコピーさえしないなら閉じる
                            if (!isDoneError)
                            {
                                CloseWindow(true);
                                return; 
                            }
                        }
                    }

                    this.QuickMode = isQuickStyle;
                }
            }
            #endregion

            #region 書き出し設定別入力バリデーション
            if (selectedText == this.STYLE_PC || selectedText == this.STYLE_DETAIL)
            {
                // PC and detail reject a TimelineDuration of 36,000,000,000 or more, and YT and
                // SNS reject 9,000,000,000 or more; the message keys name 60 and 15 minutes. A
                // duration equal to the limit is rejected too. Quick styles have no limit.
                if (this.TimelineDuration >= 36000000000 )
                {
                    CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_OUTPUT_STYLE_OVER_60MIN", "IDS_DIALOG_OUTPUT_TITLE", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else if(selectedText == this.STYLE_YT || selectedText == this.STYLE_SNS)
            {
                if (this.TimelineDuration >= 9000000000)
                {
                    CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_OUTPUT_STYLE_OVER_15MIN", "IDS_DIALOG_OUTPUT_TITLE", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            #endregion

            #region 開始処理
            // 書き出し設定を記憶
            this.StoreExportSetting();
            // 書き出しパラメータ確定
            this.DecideExportParams();
            // 出力ファイル名を確定
            this.DestFileName = this.txtFileName.Text;
            // 出力ファイル名の最後が .mov, .mp4と一致する場合はファイル名から拡張子を除去する
            if (this.txtFileName.Text.EndsWith(".mov", StringComparison.OrdinalIgnoreCase) ||
                this.txtFileName.Text.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
            {
                // Exactly one trailing .mov or .mp4, in any letter case, is cut off by removing
                // four characters: clip.MP4 becomes clip, and clip.mp4.mov becomes clip.mp4.
                this.DestFileName = this.DestFileName.Remove(this.DestFileName.Length - 4);
            }
            // 出力ファイル拡張子を確定
            if (isQuickStyle) // 形式がクイック
            {
                // Quick Connect reuses the extension of the first configured movie, while quick
                // Convert leaves the extension empty.
                if (this.ExportType == eExportType.eExportConnect)
                {
                    // configファイルの1つ目のムービーファイル拡張子を取得
                    this.DestFileExt = Model.GetFirstMovieExtension();
                }
                else
                {
                    this.DestFileExt = String.Empty;
                }
            }
            else // 形式が詳細設定かそれ以外
            {
                string text;
                // Preset styles read txtFormat, which always holds FORM_264_AAC_MP4 and so gives
                // .mp4. The detailed style reads the combo, where both MOV formats give .mov.
                if (selectedText != this.STYLE_DETAIL)
                {
                    text = this.txtFormat.Text;
                }
                else
                {
                    text = (string)((ComboBoxItem)this.cmbbFormat.SelectedItem).Content;
                }
                if (text == this.FORM_264_AAC_MP4)
                {
                    this.DestFileExt = ".mp4";
                }
                else
                {
                    this.DestFileExt = ".mov";
                }
            }
            // DestFolder, DestFileName and DestFileExt are all set before the ProgressWindow is
            // created with this window.
            this.DestFolder = this.txtDestFolder.PathText;

            // ProgressWindowを生成する
            ProgressWindow progWin = new ProgressWindow(this);
            // WindowのOwnerを決める
            progWin.Owner = this;
            // プログレスバー出力完了出力結果を取得する
            Nullable<bool> progResult = progWin.ShowDialog();

            // A true result closes this window as finished. Otherwise Create closes with false,
            // while Convert and Connect stay open for another export. The progress window is
            // disposed on both paths.
            if (progResult == true)
            {
                progWin.Dispose();
                this.CloseWindow(true);
                return;
            }

            progWin.Dispose();
            // 書き出し作成時はここで閉じる
            if (this.ExportType == eExportType.eExportCreate)
            {
                this.CloseWindow(false);
            }
            #endregion
        }

        /// <summary>
        /// Cancel saves the current choices before closing, so they are restored the next time the
        /// window opens.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.StoreExportSetting();
            this.CloseWindow(false);
        }

        /// <summary>
        /// For Create, setting DialogResult closes a window opened with ShowDialog and hands the
        /// value back to that call. The other types close with Close and report no result.
        /// </summary>
        private void CloseWindow( bool isExportFinished )
        {
            if( this.ExportType == eExportType.eExportCreate )
            {
               this.DialogResult = isExportFinished;
            }
            else
            {
                this.Close();
            }
        }

        #region 書き出し設定値記憶
        /// <summary>
        /// Copies the four combo indexes and the folder and name into App. A combo with no
        /// selection, such as one cleared for a preset or quick style, keeps the previously stored
        /// index.
        /// </summary>
        private void StoreExportSetting()
        {
            if (this.cmbbExportStyle.SelectedIndex >= 0)
            {
                App.StoredExportStyleIndex = this.cmbbExportStyle.SelectedIndex;
            }
            if (this.cmbbFormat.SelectedIndex >= 0)
            {
                App.StoredExportFormatIndex = this.cmbbFormat.SelectedIndex;
            }
            if (this.cmbbSize.SelectedIndex >= 0)
            {
                App.StoredExportSizeIndex = this.cmbbSize.SelectedIndex;
            }
            if (this.cmbbFrameRate.SelectedIndex >= 0)
            {
                App.StoredExportFramerateIndex = this.cmbbFrameRate.SelectedIndex;
            }
            App.StoredExportDestFolder = this.txtDestFolder.PathText;
            App.StoredExportFileName = this.txtFileName.Text;
        }
        #endregion 書き出し設定値記憶

        #region 書き出しパラメータ確定
        /// <summary>
        /// Turns the visible choices into numbers. Preset styles parse txtSize and txtFrameRate;
        /// the detailed style parses the three combo items and picks AAC or PCM audio from the
        /// format. A text that matches no case leaves the related property at its previous value,
        /// and quick styles reach only the fixed audio fields.
        /// </summary>
        private void DecideExportParams()
        {
            string selectedText = (string)((ComboBoxItem)this.cmbbExportStyle.SelectedItem).Content;

            if (selectedText == this.STYLE_PC ||
                selectedText == this.STYLE_YT ||
                selectedText == this.STYLE_SNS)
            {
                this.VideoStreamType = eExportCodecType.eH264;
                this.AudioStreamType = eExportCodecType.eAAC;

                string _sizeText = this.txtSize.Text;
                if (_sizeText == this.SIZE_3840x2160)
                {
                    this.VideoStreamWidth = 3840;
                    this.VideoStreamHeight = 2160;
                }
                else if (_sizeText == this.SIZE_1920x1080)
                {
                    this.VideoStreamWidth = 1920;
                    this.VideoStreamHeight = 1080;
                }
                else if (_sizeText == this.SIZE_1280x720)
                {
                    this.VideoStreamWidth = 1280;
                    this.VideoStreamHeight = 720;
                }
                else if (_sizeText == this.SIZE_960x540)
                {
                    this.VideoStreamWidth = 960;
                    this.VideoStreamHeight = 540;
                }
                else if (_sizeText == this.SIZE_640x480)
                {
                    this.VideoStreamWidth = 640;
                    this.VideoStreamHeight = 480;
                }
                else if (_sizeText == this.SIZE_640x424)
                {
                    this.VideoStreamWidth = 640;
                    this.VideoStreamHeight = 424;
                }

                string _frText = this.txtFrameRate.Text;
                if (_frText == this.FPS_24)
                {
                    this.FrameRate = 24;
                }
                else if (_frText == this.FPS_25)
                {
                    this.FrameRate = 25;
                }
                else if (_frText == this.FPS_30)
                {
                    this.FrameRate = 30;
                }
                else if (_frText == this.FPS_50)
                {
                    this.FrameRate = 50;
                }
                else if (_frText == this.FPS_60)
                {
                    this.FrameRate = 60;
                }
            }
            else if (selectedText == this.STYLE_DETAIL)
            {
                this.VideoStreamType = eExportCodecType.eH264;

                string _formText = (string)((ComboBoxItem)this.cmbbFormat.SelectedItem).Content;
                if (_formText == this.FORM_264_AAC_MP4 || _formText == this.FORM_264_AAC_MOV)
                {
                    this.AudioStreamType = eExportCodecType.eAAC;
                }
                else if (_formText == this.FORM_264_PCM_MOV)
                {
                    this.AudioStreamType = eExportCodecType.ePCM;
                }

                string _sizeText = (string)((ComboBoxItem)this.cmbbSize.SelectedItem).Content;
                if (_sizeText == this.SIZE_3840x2160)
                {
                    this.VideoStreamWidth = 3840;
                    this.VideoStreamHeight = 2160;
                }
                else if (_sizeText == this.SIZE_1920x1080)
                {
                    this.VideoStreamWidth = 1920;
                    this.VideoStreamHeight = 1080;
                }
                else if (_sizeText == this.SIZE_1280x720)
                {
                    this.VideoStreamWidth = 1280;
                    this.VideoStreamHeight = 720;
                }
                else if (_sizeText == this.SIZE_960x540)
                {
                    this.VideoStreamWidth = 960;
                    this.VideoStreamHeight = 540;
                }
                else if (_sizeText == this.SIZE_640x480)
                {
                    this.VideoStreamWidth = 640;
                    this.VideoStreamHeight = 480;
                }
                else if (_sizeText == this.SIZE_640x424)
                {
                    this.VideoStreamWidth = 640;
                    this.VideoStreamHeight = 424;
                }

                string _frText = (string)((ComboBoxItem)this.cmbbFrameRate.SelectedItem).Content;
                if (_frText == this.FPS_24)
                {
                    this.FrameRate = 24;
                }
                else if (_frText == this.FPS_25)
                {
                    this.FrameRate = 25;
                }
                else if (_frText == this.FPS_30)
                {
                    this.FrameRate = 30;
                }
                else if (_frText == this.FPS_50)
                {
                    this.FrameRate = 50;
                }
                else if (_frText == this.FPS_60)
                {
                    this.FrameRate = 60;
                }
            }

            if(selectedText == this.STYLE_PC || selectedText == this.STYLE_DETAIL)
            {
                // The bit rate is pixels per second divided by 4 for PC and detail, or by 7 for YT
                // and SNS, using integer division. Example: 1920 x 1080 at 30 fps is 62,208,000,
                // giving 15,552,000 for PC or 8,886,857 for YT. The largest product, 3840 x 2160 x
                // 60 = 497,664,000, fits in an int.
                this.BitRate = this.VideoStreamWidth * this.VideoStreamHeight * this.FrameRate / 4;
            }
            else if(selectedText == this.STYLE_YT || selectedText == this.STYLE_SNS)
            {
                this.BitRate = this.VideoStreamWidth * this.VideoStreamHeight * this.FrameRate / 7;
            }
            // The audio settings run for every style: stereo, 48000 Hz, 16 bits per sample,
            // fade-out on.
            this.AudioChannels = 2;
            this.AudioSampleRate = 48000;
            this.AudioBitsPerSample = 16;
            this.AudioFadeout = true;
        }
        #endregion 書き出しパラメータ確定

        #region 参照
        /// <summary>
        /// Opens the folder picker at the current path. Only an OK result changes the folder and
        /// rechecks whether export is allowed.
        /// </summary>
        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog()
            {
                 SelectedPath = this.txtDestFolder.PathText,
                 ShowNewFolderButton = true
            };
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.txtDestFolder.PathText = fbd.SelectedPath;
                this.CheckIsEnableOutput();
            }
        }
        #endregion 参照

        /// <summary>
        /// Strips invalid characters as the user types and re-evaluates the export button. It
        /// returns while btnExport is not yet assigned, because CheckIsEnableOutput changes that
        /// button.
        /// </summary>
        private void txtFileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.btnExport == null) { return; }

            // ファイル名に使用できない文字を除去する
            if (txtFileName.Text.IndexOfAny(this.InvalidFileNameChars) >= 0)
            {
                int targetIndex = this.txtFileName.CaretIndex;

                string destStr = this.txtFileName.Text;
                foreach (char c in this.InvalidFileNameChars)
                {
                    destStr = destStr.Replace(c.ToString(), string.Empty);
                }
                // Setting Text fires this handler again; that pass finds no invalid character and
                // only runs CheckIsEnableOutput.
                this.txtFileName.Text = destStr;

                // Moves the caret back one place, to where the removed character was typed: typing
                // '?' at the end of "ab" leaves "ab" with the caret at 2. At position 0 no move is
                // made.
                if (targetIndex > 0)
                {
                    this.txtFileName.Select(targetIndex - 1, 0);
                }
            }

            this.CheckIsEnableOutput();
        }
        /// <summary>
        /// Enables btnExport only if the folder path, one separator and the file name fit in 240
        /// characters together, and the name is not blank. A blank name is still accepted for
        /// Convert with more than one movie. The extension is not counted. Example: a 200-character
        /// folder allows a 39-character name, while 40 exceeds the limit and shows
        /// txtPathLenCaution.
        /// </summary>
        private void CheckIsEnableOutput()
        {
            //パス長チェック
            bool pathLenCheckResult = false;
            if (this.txtDestFolder.PathText.Length + 1 + this.txtFileName.Text.Length <= 240)
            {
                this.txtPathLenCaution.Visibility = Visibility.Hidden;
                pathLenCheckResult = true;
            }
            else
            {
                this.txtPathLenCaution.Visibility = Visibility.Visible;
                this.btnExport.IsEnabled = false;
            }

            if (pathLenCheckResult)
            {
                // A name made only of spaces counts as blank, the same as an empty one.
                if (String.IsNullOrEmpty(this.txtFileName.Text) || String.IsNullOrWhiteSpace(this.txtFileName.Text))
                {
                    // ファイル名が空の場合
                    // 複数動画が選択されている場合でプレビュー出力ではないときはOKにしておく
                    if ((this.ExportType == eExportType.eExportConvert) && (Model.GetMovieCountFromConfig() > 1))
                    {
                        this.btnExport.IsEnabled = true;
                    }
                    else
                    {
                        this.btnExport.IsEnabled = false;
                    }
                }
                else
                {
                    this.btnExport.IsEnabled = true;
                }
            }
        }
    }
}
