/*
 * Acts as the main window's view model: it exposes commands and bindable state for playback,
 * sorting, export, history restore and background music, and forwards each edit to the underlying
 * model before calling UpdateTimeline to rebuild the preview. Storyboard panels are built here
 * from model data (thumbnail pixels, cache paths, text-clip colours) and handed to MainWindow,
 * whose PanelList is read back for sort eligibility, per-image durations and save preparation.
 * UpdateTimeline is the central refresh step; AllowUpdateTimeline suppresses it during bulk
 * restores, and Suspend and Resume bracket changes that must not happen while playing. Saving,
 * loading and export first call PrepareSave or PrepareExport so cached files are swapped back to
 * their originals.
 */
using Microsoft.Win32;
using moviecreatormodel;
using DalnoLor.MiscUtility;
using DalnoLor.View;
using telviTo;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalnoLor.ViewModel
{
    public class CNorbelioMainWindowViewModel : CNorbelioPlayControlableViewModelBase
    {
        /// <summary>
        /// Compared case-insensitively in AddOneFile, so an upper-case extension such as .MP4 is
        /// accepted too.
        /// </summary>
        public static readonly List<string> AcceptableMovieExtensions = new List<string> { ".mov", ".mp4", ".avi" };

        /// <summary>
        /// Of these, .hif and .nef get an extra validation step in AddOneFile; the others are taken
        /// as images without one.
        /// </summary>
        public static readonly List<string> AcceptableImageExtensions = new List<string> { ".jpg", ".jpeg", ".tif", ".tiff", ".nef", ".nrw", ".hif" };

        /// <summary>
        /// AddAudio returns null for any other extension before it even checks that the file
        /// exists.
        /// </summary>
        public static readonly List<string> AcceptableAudioExtensions = new List<string> { ".wav", ".m4a" };
	
	/// <summary>
	/// Owning window; many methods read its PanelList and wrap dialogs in its DisableWindow and
	/// EnableWindow calls.
	/// </summary>
	private DalnoLor.View.MainWindow MyView;

        /// <summary>
        /// A null locale name makes GetLocaleInfoEx answer for the user's default locale.
        /// </summary>
        private const string LOCALE_NAME_USER_DEFAULT = null;
        /// <summary>
        /// Compared with the character count returned by the second GetLocaleInfoEx call in
        /// GetInternationalCode.
        /// </summary>
        private const int ISO3166_NAME_SIZE = 3;

        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE that GetInstallLanguage reads the install language from.
        /// </summary>
        const string INSTALL_LANGUAGE_SUBKEY = @"SOFTWARE\Bellerio\MovieEditor";
        const string INSTALL_LANGUAGE_VALUE = "language";
        /// <summary>
        /// Used when the key or value is missing; it is also the code GetDownLoadSiteUrl looks up
        /// in RedirectUrlTable in that case.
        /// </summary>
        const string DEFUALT_INSTALL_LANGUAGE = "EN";
        /// <summary>
        /// Returned by GetInternationalCode when the first locale query fails.
        /// </summary>
        const string DEFUALT_REGIONAL_SETTING_CODE = "Unknown";
        /// <summary>
        /// Appended after the resolved redirect URL and followed by the country code.
        /// </summary>
        const string URLPARAMETER = "?Country=";

        /// <summary>
        /// Each row pairs an install language code in column 0 with a short redirect address in
        /// column 1; GetDownLoadSiteUrl scans the rows in order and takes the first exact match.
        /// </summary>
        private static string[,] RedirectUrlTable = new string[,]
        {
            { "JP", "https://redirect.example/redirect?code=jp01" },
            { "EN", "https://redirect.example/redirect?code=en01" },
            { "FR", "https://redirect.example/redirect?code=fr01" },
            { "DE", "https://redirect.example/redirect?code=de01" },
            { "ES", "https://redirect.example/redirect?code=es01" },
            { "NL", "https://redirect.example/redirect?code=nl01" },
            { "IT", "https://redirect.example/redirect?code=it01" },
            { "CN", "https://redirect.example/redirect?code=cn01" },
            { "TW", "https://redirect.example/redirect?code=tw01" },
            { "KR", "https://redirect.example/redirect?code=kr01" },
            { "TR", "https://redirect.example/redirect?code=tr01" },
            { "RU", "https://redirect.example/redirect?code=ru01" },
        };


        /// <summary>
        /// Only the single locale-information constant this class needs is declared.
        /// </summary>
        private enum LCTYPE : int
        {
            LOCALE_SISO3166CTRYNAME = 0x00005A
        }

        /// <summary>
        /// Declared with Unicode marshalling, so the StringBuilder receives UTF-16 text and sizes
        /// are counted in characters, not bytes.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetLocaleInfoEx(
            string location, LCTYPE geoType, StringBuilder geoData, int geoDataCountd
        );

        /// <summary>
        /// Command fields stay null until their property getter first runs and builds the command
        /// with its two handlers.
        /// </summary>
        private DelegateCommand _exportCommand;
        /// <summary>
        /// True while MainWindow holds at least one panel; written only through
        /// OnChangedStoryboardCount.
        /// </summary>
        private bool _IsExistStoryboard;

        private DelegateCommand _exitCommand;

        private DelegateCommand _muteOrRevertVideosVolumeCommand;

        /// <summary>
        /// Video sound starts on; the IsVideoVolumeOn setter pushes each real change to the model.
        /// </summary>
        private bool _IsVideoVolumeOn = true;
        /// <summary>
        /// Both flags start true so that OnParentWindowLoaded's assignment of false is a real
        /// change and the setters fill in the menu texts, which the constructor does not set.
        /// </summary>
        private bool _IsTitleExist = true;
        private bool _IsEndingExist = true;

        private DelegateCommand _updateSortAscendingCommand;

        /// <summary>
        /// Becomes true in FinishedConstructProcess only when at least two movie or image panels
        /// exist.
        /// </summary>
        private bool _IsEnableSort = false;

        private DelegateCommand _updateSortDescendingCommand;

        private DelegateCommand _playOrPauseCommand;
        private DelegateCommand _stopCommand;

        private DelegateCommand _restoreCommand;
        
        /// <summary>
        /// Written by UpdateTimeline from whether the rebuilt timeline has a positive end position.
        /// </summary>
        private bool _IsPlayStartable;

        private bool _IsCheckedAdjustBgmPlay;
        private bool _IsChckedKenBurns;

        public Visibility _CurrentFPSVisible = Visibility.Hidden;

        private bool _IsEnableAdjustBgmPlay;

        /// <summary>
        /// Sum in 100-nanosecond ticks of the lengths of switched-on BGM items;
        /// UpdateAudioTotalTime computes it and UpdateTimeline hands it to the model before reading
        /// the BGM-fit values.
        /// </summary>
        private long AudioTotalDuration = 0;

        /// <summary>
        /// Localized labels built once in the constructor: two fixed texts for out-of-range
        /// durations and two format strings that take a duration or a loop count.
        /// </summary>
        string AdjustBgmDurationUnder2Sec;
        string AdjustBgmDurationOver15Sec;
        string AdjustBgmDurationFormatBaseString;
        string AdjustBgmRepeatFormatBaseString;
        /// <summary>
        /// Last computed duration and repeat labels; OnChangeTransitionStyle picks one of them for
        /// AdjustBgmDetailString.
        /// </summary>
        string AdjustBgmDurationString;
        string AdjustBgmRepeatString;

        /// <summary>
        /// Starting at -1 makes the first real duration, even 0, count as a change, so the duration
        /// label is always built on first use.
        /// </summary>
        long _AdjustBgmImageDuration = -1;
        /// <summary>
        /// Starts at 0, so a first reported loop count of 0 is not a change and the repeat label is
        /// built only once a non-zero count arrives.
        /// </summary>
        uint _AdjustBgmLoopCount;

        string _AdjustBgmDetailString;
        Visibility _AdjustBgmDetailVisibility;

        int _IndexOfStyleCombo;
        string _StrStyleGuidance;

        Visibility _ImageDurationVisibility;

        /// <summary>
        /// Index 1 corresponds to kNormal outside time-lapse, the same setting the constructor
        /// assigns to CurrentTimeSetting.
        /// </summary>
        int _IndexOfNormalPlaybackCombo = 1;

        /// <summary>
        /// While false, UpdateTimeline only refocuses the window and returns; bulk restore code
        /// turns it off and later puts back the previous value.
        /// </summary>
        bool _AllowUpdateTimeline = true;

        public CNorbelioMainWindowViewModel(DalnoLor.View.MainWindow mainWindow)
            : base(eViewModelKind.kMainViewModel)
        {
            this.MyView=mainWindow;
            // The handler is attached before PrepareSampleMusicFiles adds the samples, so each
            // sample add runs listBoxAudios_CollectionChanged with the initial-add flag set.
            this.audioCollection = new AudioItemCollection();
            this.audioCollection.CollectionChanged += this.listBoxAudios_CollectionChanged;

            // IndexOfStyleCombo is still 0 when OnChangeTransitionStyle runs, so CurrentStyle
            // starts as kTransitionStandard.
            this.CurrentTimeSetting = eTimeSetting.kNormal;
            this.IsUserChangedNormalPlaybackCombo = false;
            this.OnChangeTransitionStyle();

            // Each label joins a shared prefix to the out-of-range text, or holds a format whose
            // {0} later takes the duration or the loop count.
            this.AdjustBgmDurationUnder2Sec = GetString("IDS_AREA_DURATIONAREA_IMAGESET_LST") + GetString("IDS_AREA_DURATIONAREA_UNDER2SEC");
            this.AdjustBgmDurationOver15Sec = GetString("IDS_AREA_DURATIONAREA_IMAGESET_LST") + GetString("IDS_AREA_DURATIONAREA_OVER15SEC");
            this.AdjustBgmDurationFormatBaseString = GetString("IDS_AREA_DURATIONAREA_BGM_LBL");
            this.AdjustBgmRepeatFormatBaseString = GetString("IDS_AREA_DURATIONAREA_REPEAT_COUNT_LABEL") + GetString("IDS_AREA_DURATIONAREA_BGM_LBL_TIMELAPS");

            this.PlayOrPauseMenuText = GetString("IDS_MENU_PLAY_PLAY");
            this.MuteOrRevertVideosVolumeMenuText = GetString("IDS_MENU_CLIP_VOLUME_ZERO");
            this.TiTleButtonText = GetString("IDS_AREA_BUTTON_ADD_TITLE");
            this.EndingButtonText = GetString("IDS_AREA_BUTTON_ADD_ENDING");

            // Formats and the no-BGM text used by InitAudioTotalTime and UpdateAudioTotalTime.
            this.LIST_BGMTOTALTIME_FORMAT = GetString("IDS_AREA_BGM_SUM");
            this.PREVIEW_BGMCOUNT_FORMAT = GetString("IDS_AREA_PREVIEW_BGMINFO_LBL");
            this.STR_BGM_NONE = GetString("IDS_AREA_PREVIEW_BGMINFO_LBL_NONE");

            // Order matters: the history folder is prepared first, the sample list is given to the
            // model before the sample items are built, and the initial record is written last so
            // its BGM list already includes the samples.
            this.InitHistory();
            this.InitSampleBgmList();
            this.PrepareSampleMusicFiles();

            // The record also stores EndPosValue, which at this point is whatever the base class
            // holds before any timeline exists.
            this.TryToCreateInitialRecord();

            // Process-wide setting: HTTPS connections made later through the .NET networking stack
            // in this process negotiate only TLS 1.1 or 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11
                | System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Called once MainWindow has loaded; puts title and ending state, sorting, BGM adding,
        /// playback mode, BGM totals and the frame-rate readout into their empty-storyboard state.
        /// </summary>
        public void OnParentWindowLoaded()
        {
            this.IsTitleExist = false;
            this.IsEndingExist = false;
            this.IsEnableSort = false;

            this.IsEnableAudioAdd = true;
            this.IsCheckedNormalPlay = true;
            // IsCheckedNormalPlay is an auto-property without notification, so its change is
            // raised by hand.
            this.RaisePropertyChanged(() => this.IsCheckedNormalPlay);

            this.AudioTotalDuration = 0;
            // Writes the zero-total list label and the no-BGM preview label before any BGM total
            // has been computed.
            this.InitAudioTotalTime();

            this.StrPreviewCurrentFrameRate = "0.00";
            this.RaisePropertyChanged(() => this.StrPreviewCurrentFrameRate);

            // Whether the frame-rate readout is shown comes from the registry handler;
            // playingTimerTick updates the text only while it is visible.
            this.CurrentFPSVisible = App.RegistryHandler.IsVisibleFPS() ? Visibility.Visible : Visibility.Hidden;
        }



        public DelegateCommand ExportCommand
        {
            get
            {
                if (this._exportCommand == null)
                {
                    this._exportCommand = new DelegateCommand();
                    this._exportCommand.ExecuteHandler = this.Export_Executed;
                    this._exportCommand.CanExecuteHandler = this.Export_CanExecute;
                }
                return this._exportCommand;
            }
        }

        /// <summary>
        /// Stops playback, makes sure the model holds the switched-on BGM even while preview sound
        /// is muted, swaps cached entries to originals and shows the export dialog with the main
        /// window disabled. On OK the history is saved and the main window closes; on cancel the
        /// muted audio state, the timeline and focus are restored.
        /// </summary>
        public void Export_Executed(object parameter)
        {
            this.ForceStopAnyPlaying();

            // 音声OFF状態の時はコンストラクトし直し
            if( !this.IsPreviewVolumeOn )
                this.ReconstructAudio();


            // Cached storyboard entries are replaced by their originals before the export dialog
            // reads the model.
            this.PrepareExport();

            // The dialog receives the total length and whether any still image is in the model.
            ExportWindow cDialog=new ExportWindow(eExportType.eExportCreate,this.EndPosValue,this.MyView,Model.ExistsImageMedia()); 
            cDialog.Owner = this.MyView;
            cDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;


            // The main window stays disabled for as long as the dialog is open and is re-enabled
            // on both branches below.
            this.MyView.DisableWindow();

            bool? result = cDialog.ShowDialog();
            if (result == true)
            {
                // PrepareSave and SaveModel write the history record before the window closes.
                this.PrepareSave();
                this.SaveModel();
                this.MyView.EnableWindow();
                this.MyView.Close();
            }
            else
            {
                this.MyView.EnableWindow();

                //音声OFF状態のエクスポートダイアログキャンセル時にストーリーボードのコンストラクトしなおって終了
                if (!this.IsPreviewVolumeOn)
                    this.Model.ReconstructAudioObjects(null);

                // The end position is kept, while the playhead is read back from the model.
                this.UpdateTimeline(updateEndPos: false, updateCurrentPos: true);
                this.MyView.Focus();

            }
        }

        private bool Export_CanExecute(object parameter)
        {
			// Export, like play, stays disabled until the storyboard holds a panel.
			return IsExistStoryboard;
        }

        public void OnChangedStoryboardCount()
        {
            // The only place IsExistStoryboard is written; it must run after panels are added or
            // removed for the command states to follow.
            this.IsExistStoryboard = (MyView.PanelList.Count > 0);
        }

        public bool IsExistStoryboard
        {
            get { return this._IsExistStoryboard; }
            private set
            {
                // The Export and PlayOrPause commands are refreshed only on a real change, but
                // both sort commands are refreshed every time, because their state depends on
                // IsEnableSort, which changes independently of this flag.
                if (value != this._IsExistStoryboard)
                {
                    this._IsExistStoryboard = value;
                    this.ExportCommand.RaiseCanExecuteChanged();
                    this.PlayOrPauseCommand.RaiseCanExecuteChanged();
                }
                this.UpdateSortAscendingCommand.RaiseCanExecuteChanged();
                this.UpdateSortDescendingCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand ExitCommand
        {
            get
            {
                if (this._exitCommand == null)
                {
                    this._exitCommand = new DelegateCommand();
                    this._exitCommand.ExecuteHandler = this.Exit_Executed;
                    this._exitCommand.CanExecuteHandler = this.Exit_CanExecute;
                }
                return this._exitCommand;
            }
        }

        public void Exit_Executed(object parameter)
        {
            this.MyView.Close();
        }

        private bool Exit_CanExecute(object parameter)
        {
            return true;
        }

        public DelegateCommand MuteOrRevertVideosVolumeCommand
        {
            get
            {
                if (this._muteOrRevertVideosVolumeCommand == null)
                {
                    this._muteOrRevertVideosVolumeCommand = new DelegateCommand();
                    this._muteOrRevertVideosVolumeCommand.ExecuteHandler = this.MuteOrRevertVideosVolume_Executed;
                    this._muteOrRevertVideosVolumeCommand.CanExecuteHandler = this.MuteOrRevertVideosVolume_CanExecute;
                }
                return this._muteOrRevertVideosVolumeCommand;
            }
        }

        /// <summary>
        /// The toggle goes through IsVideoVolumeOn, whose setter applies it to the model and
        /// updates the menu text.
        /// </summary>
        public void MuteOrRevertVideosVolume_Executed(object parameter)
        {
            this.IsVideoVolumeOn = !this.IsVideoVolumeOn;
        }

        private bool MuteOrRevertVideosVolume_CanExecute(object parameter)
        {
            return true;
        }

        public string MuteOrRevertVideosVolumeMenuText { get; private set; }

        private bool IsVideoVolumeOn
        {
            get
            {
                return this._IsVideoVolumeOn;
            }
            set
            {
                if (value != this._IsVideoVolumeOn)
                {
                    this._IsVideoVolumeOn = value;
                    // Playback is stopped around the model change and, through Resume, restarted
                    // at the same position if it had been running.
                    this.Suspend();
                    this.Model.SetVideosVolume(this._IsVideoVolumeOn);
                    this.UpdateTimeline(updateEndPos: false, updateCurrentPos: false);
                    this.Resume();

                    // The menu names the next available action: mute while sound is on, revert
                    // while it is off.
                    this.MuteOrRevertVideosVolumeMenuText
                        = value ? GetString("IDS_MENU_CLIP_VOLUME_ZERO") : GetString("IDS_MENU_CLIP_REVERT_VOLUME");                    
                    this.RaisePropertyChanged(() => MuteOrRevertVideosVolumeMenuText);
                }
            }
        }

        public DelegateCommand UpdateSortAscendingCommand
        {
            get
            {
                if (this._updateSortAscendingCommand == null)
                {
                    this._updateSortAscendingCommand = new DelegateCommand();
                    this._updateSortAscendingCommand.ExecuteHandler = this.UpdateSortAscending_Executed;
                    this._updateSortAscendingCommand.CanExecuteHandler = this.UpdateSortAscending_CanExecute;
                }
                return this._updateSortAscendingCommand;
            }
        }

        /// <summary>
        /// Written only by FinishedConstructProcess; its setter notifies the view but does not
        /// itself refresh the sort commands.
        /// </summary>
        public bool IsEnableSort
        {
            get
            {
                return this._IsEnableSort;
            }
            private set
            {
                if (value != this._IsEnableSort)
                {
                    this._IsEnableSort = value;
                    this.RaisePropertyChanged(() => this.IsEnableSort);
                }
            }
        }
        public void UpdateSortAscending_Executed(object parameter)
        {
            // True sorts ascending; the direction is passed through ExecuteSort to the model.
            this.ExecuteSort(true);
        }

        private bool UpdateSortAscending_CanExecute(object parameter)
        {
            return this.IsEnableSort;
        }

        public DelegateCommand UpdateSortDescendingCommand
        {
            get
            {
                if (this._updateSortDescendingCommand == null)
                {
                    this._updateSortDescendingCommand = new DelegateCommand();
                    this._updateSortDescendingCommand.ExecuteHandler = this.UpdateSortDescending_Executed;
                    this._updateSortDescendingCommand.CanExecuteHandler = this.UpdateSortDescending_CanExecute;
                }
                return this._updateSortDescendingCommand;
            }
        }

        public void UpdateSortDescending_Executed(object parameter)
        {
            this.ExecuteSort(false);
        }

        private bool UpdateSortDescending_CanExecute(object parameter)
        {
            return this.IsEnableSort;
        }

        public DelegateCommand PlayOrPauseCommand
        {
            get
            {
                if (this._playOrPauseCommand == null)
                {
                    this._playOrPauseCommand = new DelegateCommand();
                    this._playOrPauseCommand.ExecuteHandler = this.PlayOrPause_Executed;
                    this._playOrPauseCommand.CanExecuteHandler = this.PlayOrPause_CanExecute;
                }
                return this._playOrPauseCommand;
            }
        }

        /// <summary>
        /// Which action runs depends on IsShowMenuToPlay, which only OnMediaEvent changes.
        /// </summary>
        public void PlayOrPause_Executed(object parameter)
        {
            if (this.IsShowMenuToPlay)
            {
                //ログ：再生ボタン
                App.IfasNMEALogWrapper.GLogCountUp(GLogKey.CNT_PLAY4LOG_PLAY_BUTTON_ME, "", 1);

                this.Play();
            }
            else
            {
                //ログ：一時停止ボタン
                App.IfasNMEALogWrapper.GLogCountUp(GLogKey.CNT_PAUSE_BUTTON_ME, "", 1);

                this.Pause();
            }
        }

        private bool PlayOrPause_CanExecute(object parameter)
        {
            // Play and pause are unavailable with an empty storyboard.
            return IsExistStoryboard;
        }



        public DelegateCommand StopCommand
        {
            get
            {
                if (this._stopCommand == null)
                {
                    this._stopCommand = new DelegateCommand();
                    this._stopCommand.ExecuteHandler = this.Stop_Executed;
                    this._stopCommand.CanExecuteHandler = this.Stop_CanExecute;
                }
                return this._stopCommand;
            }
        }

        public void Stop_Executed(object parameter)
        {
            //ログ：停止ボタン
            App.IfasNMEALogWrapper.GLogCountUp(GLogKey.CNT_STOP_BUTTON_ME, "", 1);

            // Setting the position to 0 also refreshes StopCommand through the CurrentPosValue
            // setter, which disables Stop again.
            this.Stop();
            this.CurrentPosValue = 0;
        }

        private bool Stop_CanExecute(object parameter)
        {
			// Stop is enabled only while the playhead is past the start.
			return CurrentPosValue > 0;
        }



        public DelegateCommand RestoreCommand
        {
            get
            {
                if (this._restoreCommand == null)
                {
                    this._restoreCommand = new DelegateCommand();
                    this._restoreCommand.ExecuteHandler = this.Restore_Executed;
                    this._restoreCommand.CanExecuteHandler = this.Restore_CanExecute;
                }
                return this._restoreCommand;
            }
        }

        /// <summary>
        /// Shows the restore dialog, optionally saves the current state first, loads the chosen
        /// history record, then rebuilds panels, BGM items and settings with timeline updates held
        /// off, ending with a single full update.
        /// </summary>
        public void Restore_Executed(object parameter)
        {
            this.ForceStopAnyPlaying();

            RestoreSettingWindow cDialog = new RestoreSettingWindow();
            cDialog.Owner = MyView;
            this.MyView.DisableWindow();

            bool? result = cDialog.ShowDialog();
            if (result == true)
            {
                // -1 means no record was chosen; the window is re-enabled and nothing else
                // changes.
                int nSelected = cDialog.selectedIndex();
                if (nSelected == -1)
                {
                    this.MyView.EnableWindow();
                    return;
                }

                bool bSavePreviousData = false;
                // The offer to save the current state is made only when a storyboard exists.
                if (this.IsExistStoryboard)
                {
                    if (DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowMsgBox("IDS_WARNING_MESSAGE_SAVE_PREVIOUS_CONDITION", "IDS_DIALOG_RESTORATION_TITLE",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        bSavePreviousData = true;
                }

                // Opens the add process with a count of 0; OnFinishedAddProcess closes it even
                // when LoadModel fails.
                this.MyView.OnStartedAddProcess(0);

                List<string> listErrFiles = new List<string>();
                List<CAudioItemData> listLoadBGM = new List<CAudioItemData>();

                // LoadModel fills listErrFiles with missing media files and listLoadBGM with the
                // record's BGM entries, saving the current state first when asked.
                if (this.LoadModel(nSelected, listErrFiles, listLoadBGM, bSavePreviousData))
                {
                    // 復元するにあたって以下の処理を高速化して少しでも時間短縮しようと飲めにものえんえんとUpdate払いを防いでいるコーディング
                    MyView.SetPreviewVisibility(false);

                    // Panels from the previous storyboard are dropped before the restored ones are
                    // built.
                    this.MyView.ResetPanelList();

                    // Timeline updates are held off during the bulk restore and the previous
                    // setting is put back before one final full update.
                    bool bOldUpdateTimeline=AllowUpdateTimeline;
                    // With updates off, every setter below that would call UpdateTimeline returns
                    // early instead.
                    AllowUpdateTimeline = false;

                    foreach ( var item in listErrFiles ) {
                        string strMessage = String.Format(GetString("IDS_ERROR_MESSAGE_MISSING_FILE"), item);
                        DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowCustomTextMsgBox(strMessage, "IDS_APPLICATION_NAME",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    // The BGM list is rebuilt from the record; entries whose file no longer exists
                    // are reported and skipped.
                    audioCollection.Clear();
                    foreach ( var item in listLoadBGM ) {
                        if( !System.IO.File.Exists(item.path) ) {
                            string fileName = System.IO.Path.GetFileName(item.path);
                            string strMessage = String.Format(GetString("IDS_ERROR_MESSAGE_MISSING_BGMFILE"), fileName);
                            DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowCustomTextMsgBox(strMessage, "IDS_AREA_BGM_TITLE",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else {
                            bool bCorrectFile = true;
                            DalnoLor.View.AudioItem audioItem = new DalnoLor.View.AudioItem( item.path, ref bCorrectFile, item.bSample);
                            audioItem.chkbAudioSwitch.IsChecked = item.bOn;

                            // Set before each Add so the collection handler skips its own audio
                            // rebuild and timeline update; ReconstructAudio below does this once
                            // for all items.
                            this.IsInitialAddAudio = true;
                            this.audioCollection.Add(audioItem);
                        }
                    }

                    this.ReconstructAudio();

                    // MainWindow rebuilds the panels, given the original file paths the model
                    // recorded for cache-backed entries.
                    MyView.RestoreStoryboard(Model.GetRestoredOrgFilePathList());

                    // Runs while updates are still off, so the style, timing and volume setters it
                    // drives do not rebuild the timeline one by one.
                    this.RestoreFromModel();
               
                    this.AllowUpdateTimeline = bOldUpdateTimeline;
                    // One full rebuild publishes both the end position and the playhead for the
                    // restored storyboard.
                    UpdateTimeline(updateEndPos: true, updateCurrentPos: true);

                    MyView.SetPreviewVisibility(true);
                }
                MyView.OnFinishedAddProcess();
            }
            // Reached on every path except the early return for no selection, which re-enables the
            // window itself.
            this.MyView.EnableWindow();
            MyView.Focus();
        }

        private bool Restore_CanExecute(object parameter)
        {
			return true;
        }



        /// <summary>
        /// Raises notification on every write, even when the value has not changed.
        /// </summary>
        public bool IsPlayStartable
        {
            get { return this._IsPlayStartable; }
            set
            {
                this._IsPlayStartable = value;
                this.RaisePropertyChanged(() => this.IsPlayStartable);
            }
        }

        public string TiTleButtonText
        {
            get;
            private set;
        }

        public string TiTleMenuText
        {
            get;
            private set;
        }

        /// <summary>
        /// The title button and menu switch between add and update wording depending on whether a
        /// title exists.
        /// </summary>
        public bool IsTitleExist
        {
            get { return this._IsTitleExist; }
            set
            {
                if (value != this._IsTitleExist)
                {
                    this._IsTitleExist = value;
                    if (this._IsTitleExist)
                    {
                        this.TiTleButtonText = GetString("IDS_AREA_BUTTON_UPD_TITLE");

                        this.TiTleMenuText = GetString("IDS_MENU_CLIP_UPD_TITLE");
                    }
                    else
                    {
                        this.TiTleButtonText = GetString("IDS_AREA_BUTTON_ADD_TITLE");

                        this.TiTleMenuText = GetString("IDS_MENU_CLIP_ADD_TITLE");
                    }
                    this.RaisePropertyChanged(() => this.TiTleButtonText);
                    this.RaisePropertyChanged(() => this.TiTleMenuText);
                }
            }
        }

        public string EndingButtonText
        {
            get;
            private set;
        }

        public string EndingMenuText
        {
            get;
            private set;
        }

        /// <summary>
        /// Same pattern as IsTitleExist, for the ending clip's button and menu texts.
        /// </summary>
        public bool IsEndingExist
        {
            get { return this._IsEndingExist; }
            set
            {
                if (value != this._IsEndingExist)
                {
                    this._IsEndingExist = value;
                    if (this._IsEndingExist)
                    {
                        this.EndingButtonText = GetString("IDS_AREA_BUTTON_UPD_ENDING");

                        this.EndingMenuText = GetString("IDS_MENU_CLIP_UPD_ENDING");
                    }
                    else
                    {
                        this.EndingButtonText = GetString("IDS_AREA_BUTTON_ADD_ENDING");

                        this.EndingMenuText = GetString("IDS_MENU_CLIP_ADD_ENDING");
                    }
                    this.RaisePropertyChanged(() => this.EndingButtonText);
                    this.RaisePropertyChanged(() => this.EndingMenuText);
                }
            }
        }

        /// <summary>
        /// Plain auto-property without notification; code that writes it raises the change itself.
        /// </summary>
        public bool IsCheckedNormalPlay { get; set; }

        /// <summary>
        /// Turning on takes effect only if TryToAdjustBgmPlay accepts the current fit values;
        /// otherwise the check box stays off. Turning off puts the normal time setting back into
        /// the model and rebuilds the timeline.
        /// </summary>
        public bool IsCheckedAdjustBgmPlay
        {
            get { return this._IsCheckedAdjustBgmPlay; }
            set
            {
                if (value != this._IsCheckedAdjustBgmPlay)
                {
                    if (value)
                    {
                        bool ret = TryToAdjustBgmPlay();
                        if (ret)
                        {
                            this._IsCheckedAdjustBgmPlay = true;
                            this.RaisePropertyChanged(() => this.IsCheckedAdjustBgmPlay);

                            this.IsCheckedNormalPlay = false;
                            this.RaisePropertyChanged(() => this.IsCheckedNormalPlay);

                            this.UpdateTimeline();
                        }
                    }
                    else
                    {
                        this._IsCheckedAdjustBgmPlay = false;
                        this.RaisePropertyChanged(() => this.IsCheckedAdjustBgmPlay);

                        this.IsCheckedNormalPlay = true;
                        this.RaisePropertyChanged(() => this.IsCheckedNormalPlay);

                        this.Model.TimeSettingChange(this.CurrentTimeSetting, CollectImageTextDurationInfo());
                        this.UpdateTimeline();
                    }
                }
            }
        }

        /// <summary>
        /// Entry point from the view; an off request is passed straight to the setter.
        /// </summary>
        public void OnChangeBgmPlay(bool bBgmPlay)
        {
            if (bBgmPlay)
            {
                var ret = this.TryToAdjustBgmPlay();
                if (ret)
                {
                    // BGM再生に設定成功
                    this.IsCheckedAdjustBgmPlay = bBgmPlay;

                }
            }
            else
                this.IsCheckedAdjustBgmPlay = bBgmPlay;
        }


        /// <summary>
        /// Each real change is pushed to the model; in time-lapse style the timeline is not rebuilt
        /// here.
        /// </summary>
        public bool IsChckedKenBurns
        {
            get { return this._IsChckedKenBurns; }
            private set
            {
                if (value != this._IsChckedKenBurns)
                {
                    this._IsChckedKenBurns = value;
                    RaisePropertyChanged(() => this.IsChckedKenBurns);
                    this.Model.KenBurnsChange(this._IsChckedKenBurns);
                    if(eTransitionStyle.kTimeLapse != this.CurrentStyle)
                         this.UpdateTimeline(updateEndPos: false);
                }
            }
        }
        public void OnChangeKenBurnsState(bool bKenBurns)
        {
            this.IsChckedKenBurns = bKenBurns;
        }

        /// <summary>
        /// Tracks whether any BGM item is switched on, as computed by CheckAudioAvailable.
        /// </summary>
        public bool IsEnableAdjustBgmPlay
        {
            get { return this._IsEnableAdjustBgmPlay; }
            private set
            {
                if (value != this._IsEnableAdjustBgmPlay)
                {
                    this._IsEnableAdjustBgmPlay = value;
                    this.RaisePropertyChanged(() => this.IsEnableAdjustBgmPlay);

                    // BGMをオフにしている場合は通常時間と同様に設定
                    if (!value)
                    {
                        this.IsCheckedAdjustBgmPlay = false;
                    }
                }
            }

        }



        public override long EndPosValue
        {
            get
            {
                return base.EndPosValue;
            }
            protected set
            {
                // null 回避
                if (this.MyView != null && this.MyView.IsLoaded && base.EndPosValue != value)
                {
                    base.EndPosValue = value;
                }
                else
                {
                    // ウィンドウがまだロードされていない状態から終了時刻の更新が入る場合
                    // ウィンドウのLoaded状態または子供であるスライダーコントロールのロードが完了していないと
                    // UpdateTimeLineを行っても値が反映されない。
                    // そのためプロパティの値を直接操作し、終了時間の情報だけは保持し続ける
                    if (value == 1)
                    {
                        base.EndPosValue = value;
                    }
                }
            }
        }


        public string StrPreviewCurrentFrameRate { get; private set; }
        public Visibility CurrentFPSVisible
        {
            get { return _CurrentFPSVisible; }
            set
            {
                if (value != this._CurrentFPSVisible)
                {
                    this._CurrentFPSVisible = value;
                    this.RaisePropertyChanged(() => this.CurrentFPSVisible);
                }
            }
        }


        /// <summary>
        /// Per-image duration in ticks that the model reports for fitting the still images to the
        /// BGM length.
        /// </summary>
        private long AdjustBgmImageDuration
        {
            get
            {
                return this._AdjustBgmImageDuration;
            }
            set
            {
                if (value != this._AdjustBgmImageDuration)
                {
                    this._AdjustBgmImageDuration = value;

                    // Ticks are converted to seconds (10,000,000 ticks per second); e.g.
                    // 35,000,000 gives 3.50 and the label shows "3.50".
                    double dDuration = this._AdjustBgmImageDuration / 10000000.0;
                    // For example 15,000,000 ticks is 1.5 seconds and gets the under-2-seconds
                    // label, while exactly 150,000,000 ticks, 15.0 seconds, already gets the
                    // over-15 label.
                    if (dDuration < 2.0)
                    {
                        AdjustBgmDurationString = AdjustBgmDurationUnder2Sec;
                    }
                    else if (dDuration >= 15.0)
                    {
                        AdjustBgmDurationString = AdjustBgmDurationOver15Sec;
                    }
                    else
                    {
                        string strValue = String.Format("{0:f2}", dDuration);
                        AdjustBgmDurationString = String.Format(AdjustBgmDurationFormatBaseString, strValue);
                    }

                    // Only the label that belongs to the current style is pushed to
                    // AdjustBgmDetailString; the repeat-count label is used in time-lapse and the
                    // duration label otherwise, and OnChangeTransitionStyle swaps between them.
                    if( this.CurrentStyle != eTransitionStyle.kTimeLapse)
                        this.AdjustBgmDetailString = AdjustBgmDurationString;
                }
            }
        }

        /// <summary>
        /// Loop count the model reports for fitting time-lapse playback to the BGM.
        /// </summary>
        private uint AdjustBgmLoopCount
        {
            get
            {
                return this._AdjustBgmLoopCount;
            }
            set
            {
                if (value != this._AdjustBgmLoopCount)
                {
                    this._AdjustBgmLoopCount = value;

                    // Counts up to 30 fill the format, so 5 shows as the repeat label with 5; 31
                    // and above get a fixed over-limit text.
                    if (this._AdjustBgmLoopCount < 31)
                    {
                        AdjustBgmRepeatString = String.Format(AdjustBgmRepeatFormatBaseString, this._AdjustBgmLoopCount);

                    }
                    else
                    {
                        AdjustBgmRepeatString = GetString("IDS_AREA_DURATIONAREA_REPEAT_COUNT_LABEL")
                            + GetString("IDS_AREA_DURATIONAREA_OVER31COUNT");
                    }
                    if (this.CurrentStyle == eTransitionStyle.kTimeLapse)
                        this.AdjustBgmDetailString = AdjustBgmRepeatString;
                }
            }
        }

        /// <summary>
        /// Notifies only on a real change, so re-selecting the same label costs nothing.
        /// </summary>
        public string AdjustBgmDetailString
        {
            get { return this._AdjustBgmDetailString; }
            private set
            {
                if (value != this._AdjustBgmDetailString)
                {
                    this._AdjustBgmDetailString = value;
                    this.RaisePropertyChanged(() => this.AdjustBgmDetailString);
                }
            }
        }

        /// <summary>
        /// Notifies on every write, including unchanged values.
        /// </summary>
        public Visibility AdjustBgmDetailVisibility
        {
            get { return this._AdjustBgmDetailVisibility; }
            private set
            {
                this._AdjustBgmDetailVisibility = value;
                this.RaisePropertyChanged(() => this.AdjustBgmDetailVisibility);
            }
        }

        /// <summary>
        /// Besides answering the question, it hides the BGM detail label when the storyboard has no
        /// still image.
        /// </summary>
        public bool CheckImageMediaExist()
        {
            bool bExistsImage = Model.ExistsImageMedia();
            this.AdjustBgmDetailVisibility = bExistsImage ? Visibility.Visible : Visibility.Hidden;

            return bExistsImage;
        }

        /// <summary>
        /// Checks the last fit values from the model against the range allowed for the current
        /// style. On success it switches the model to the matching BGM-fitted time setting; on any
        /// failure it shows an error, reapplies CurrentTimeSetting in the model and clears the
        /// check box. The values come from the last UpdateTimeline or RestoreFromModel that read
        /// them.
        /// </summary>
        private bool TryToAdjustBgmPlay()
        {
            bool result = false;
            if (CheckImageMediaExist() == false)
            {
                DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_DURATIONAREA_1", "IDS_AREA_DURATIONAREA_TITLE",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                if (this.CurrentStyle == eTransitionStyle.kTimeLapse)
                {
                    // A loop count of 0 or above 30 is rejected; this matches the 31-and-over
                    // label chosen in AdjustBgmLoopCount.
                    if (this.AdjustBgmLoopCount == 0 || this.AdjustBgmLoopCount > 30)
                        DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_DURATIONAREA_3", "IDS_AREA_DURATIONAREA_TITLE",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                    else
                    {
                        result = true;
                        // The per-image info list is passed along with the mode, or null when no
                        // still image exists.
                        Model.TimeSettingChange(eTimeSetting.kRepeatAdjustBgm, CollectImageTextDurationInfo());
                    }

                }
                else
                {
                    // Durations are in 100-nanosecond ticks: 20,000,000 is 2 seconds and
                    // 150,000,000 is 15 seconds, matching the under-2 and 15-or-more labels set in
                    // AdjustBgmImageDuration.
                    if (this.AdjustBgmImageDuration < 20 * 1000 * 1000
                     || this.AdjustBgmImageDuration >= 15 * 1000 * 1000 * 10)
                        DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_DURATIONAREA_2", "IDS_AREA_DURATIONAREA_TITLE",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                    else
                    {
                        result = true;
                        Model.TimeSettingChange(eTimeSetting.kDurationAdjustBgm, CollectImageTextDurationInfo());
                    }
                }
            }

            // BGM再生オフにする場合
            if (!result)
            {
                Model.TimeSettingChange(this.CurrentTimeSetting, CollectImageTextDurationInfo());
                this.IsCheckedAdjustBgmPlay = false;
            }

            return result;
        }


        public void PrepareWindow(IntPtr hMainWindow)
        {
            this.Model.SetMainWindowHandle(hMainWindow);
        }

        public void PrepareScreen(IntPtr hEventHandlerFormsHost, IntPtr hPictureBox)
        {
            Model.SetHandlesToTimeline(hEventHandlerFormsHost, hPictureBox);
        }

        public void LaunchMovieEditor()
        {
            Model.SetLaunchMovieEditor(true);
        }
        
        /// <summary>
        /// The message shows only the file name, not the full path.
        /// </summary>
        private unsafe void ShowFileNotFoundError(string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            string strMessage = String.Format(GetString("IDS_ERROR_MESSAGE_MISSING_FILE"), fileName);
            DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowCustomTextMsgBox(strMessage, "IDS_APPLICATION_NAME",
                MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// The file name is shown on its own line above the unsupported-file text.
        /// </summary>
        private unsafe void ShowInvalidFileError(string invalidFilePath)
        {
            string message = Path.GetFileName(invalidFilePath) + System.Environment.NewLine
                + GetString("IDS_ERROR_MESSAGE_UNSUPPORTED_FILE");
            DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowCustomTextMsgBox(message, "IDS_APPLICATION_NAME",
                MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private unsafe void ShowRedirectUrlGetError()
        {
            string message = Model.GetString("IDS_ERROR_MESSAGE_REDIRECTURL_GET_1") + System.Environment.NewLine
                + Model.GetString("IDS_ERROR_MESSAGE_REDIRECTURL_GET_2");
            DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowCustomTextMsgBox(message, "IDS_APPLICATION_NAME",
                MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        // 2020/09/01-BUG1312:匿名BUG: HEVCコーデックがインストールされていない場合、未インストールのエラーメッセ ージの表示とダウンロード先サイトの起動処理を実施
        private unsafe MessageBoxResult ShowHevcCodecNotInstalledError(string filePath)
        {
            // The message has four parts: the file name, then three localized lines separated into
            // groups by blank lines.
            string message = Path.GetFileName(filePath) + System.Environment.NewLine
                       + Model.GetString("IDS_ERROR_MESSAGE_HEVC_CODEC_NOTSUPORT_1");
            message = message + System.Environment.NewLine + System.Environment.NewLine
                + Model.GetString("IDS_ERROR_MESSAGE_HEVC_CODEC_NOTSUPORT_2");
            message = message + System.Environment.NewLine
                + Model.GetString("IDS_ERROR_MESSAGE_HEVC_CODEC_NOTSUPORT_3");
            message = message + System.Environment.NewLine + System.Environment.NewLine
                + Model.GetString("IDS_ERROR_MESSAGE_HEVC_CODEC_NOTSUPORT_4");

            string caption = Model.GetString("IDS_APPLICATION_NAME");

            var dlg = new CNorbelioCustomMessageBox();

            // The OK button is relabelled as a download action, so OK means the user asked to
            // download.
            dlg.ButtonText.OK = Model.GetString( "IDS_DIALOG_HEVC_CODEC_DOWNLOAD");
            dlg.ButtonText.Cancel = Model.GetString( "IDS_DIALOG_CANCEL");

            // The button result is returned to HevcCodecNotInstall, which opens the download page
            // only on OK.
            return dlg.Show(message, caption,
                MessageBoxButton.OKCancel, MessageBoxImage.Error);
        }

        // 2021/02/08 - BUG1341 - START
        //
        /// <summary>
        /// ダウンロードサイトのURLを取得する
        /// </summary>
        /// <returns></returns>
        private unsafe string GetDownLoadSiteUrl()
        {
            // 機能仕様書：「リダイレクトURL取得機能説明」参照
            // インストール時、またはアップデート時に取得した言語
            string installLanguage = GetInstallLanguage();

            // リダイレクトURLパラメータ(国コード)
            string internationalCode = GetInternationalCode();


            // 表-1.リダイレクトURL、表-2.リダイレクトURL引数を使用して、URLを作成する。
            string strTinyUrl = null;
            // The loop runs over the rows of the 12x2 table; an install language not in the table
            // leaves strTinyUrl null.
            for (int index = 0; index < RedirectUrlTable.GetLength(0); index++ )
            {
                // installLanguage is never null here: GetInstallLanguage falls back to "EN" when
                // the key or the value is absent, so Equals is always called on a real string. The
                // comparison is ordinal and case-sensitive, so "en" would not match "EN".
                if ( installLanguage.Equals(RedirectUrlTable[index, 0] ) )
                {
                    // For example, an install language of FR stops at the third row and takes its
                    // address.
                    strTinyUrl = RedirectUrlTable[index, 1];
                    break;
                }
            }

            // リダイレクトURLを取得
            string strRedirectUrl = Model.GetRedirectURL(strTinyUrl);
            // Only an empty string counts as failure; a null from GetRedirectURL (for example when
            // no table row matched and strTinyUrl stayed null) would fall through and be
            // concatenated into the URL.
            if ( strRedirectUrl == "" )
            {
                //エラーメッセージ表示
                ShowRedirectUrlGetError();

                // A null return tells HevcCodecNotInstall not to open anything.
                return null;
            }

            // リダイレクトURLの末尾に、「?Country=国コード」を連結して完成
            return strRedirectUrl + URLPARAMETER + internationalCode;
        }

        /// <summary>
        /// インストール時の言語を取得する
        /// "SOFTWARE¥Bellerio¥MovieEditor" キーの言語(REG_SZ型)を取得する。
        /// </summary>
        /// <returns>インストール時の言語</returns>
        private static string GetInstallLanguage()
        {
            string result = null;

            // OpenSubKey with only a name opens the key read-only.
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(INSTALL_LANGUAGE_SUBKEY);
            if (rk == null)
            {
                result = DEFUALT_INSTALL_LANGUAGE;
            } 
            else 
            {
                result = (string)rk.GetValue(INSTALL_LANGUAGE_VALUE);
                if (result == null)
                {
                    result = DEFUALT_INSTALL_LANGUAGE;
                }
                // The key is closed only on the path where it was opened.
                rk.Close();
            }

            return result;
        }

        /// <summary>
        /// OSの地域設定の国コードを取得する
        /// </summary>
        /// <returns>国コード</returns>
        private static string GetInternationalCode()
        {
            // Kept only if the first locale query fails.
            string result = DEFUALT_REGIONAL_SETTING_CODE;

            // The first call passes a null buffer and size 0 so that GetLocaleInfoEx returns the
            // required buffer length in characters, terminator included; a return of 0 means the
            // call failed and the "Unknown" default is kept.
            int ret = GetLocaleInfoEx(LOCALE_NAME_USER_DEFAULT, LCTYPE.LOCALE_SISO3166CTRYNAME, null, 0);
            if (ret != 0)
            {
                // データ取得用バッファサイズ分のStringBuilderバッファ確保
                System.Text.StringBuilder buf = new StringBuilder(ret);

                // データ取得
                int ret2 = GetLocaleInfoEx(LOCALE_NAME_USER_DEFAULT, LCTYPE.LOCALE_SISO3166CTRYNAME, buf, ret);
                result = buf.ToString();
                // The returned length counts the terminating null, so a two-letter code such as
                // "JP" returns 3; anything longer than ISO3166_NAME_SIZE is cut to its first two
                // characters.
                if (ret2 > ISO3166_NAME_SIZE)
                {
                    result = result.Substring(0, 2);
                }
            }

            return result;
        }
        // 2021/02/08 - BUG1341 - END

        private void HevcCodecNotInstall(string filePath)
        {
            // Offers the codec download and, if accepted and a URL was built, opens it through the
            // shell's default handler.
            MessageBoxResult res = ShowHevcCodecNotInstalledError(filePath);

            // 2021/02/08 - BUG1341 - START
            //
            if (res == MessageBoxResult.OK)
            {
                string strUrl = GetDownLoadSiteUrl();
                if (strUrl != null)
                {
                    Process.Start(strUrl);
                }
            }
            //
            // 2021/02/08 - BUG1341 - END
        }

        /// <summary>
        /// Classifies the file by extension, validates movies and HEVC-capable stills, registers it
        /// with the model under a new GUID and builds its panel. Any refusal returns null;
        /// outResCode stays kOtherErr unless the model append was reached, in which case it carries
        /// the model's result.
        /// </summary>
        public unsafe StoryboardPanel AddOneFile(string filePath, ref eObjMngResultCode outResCode)
        {
            outResCode = eObjMngResultCode.kOtherErr;
            if (!System.IO.File.Exists(filePath))
            {
                ShowFileNotFoundError(filePath);
                return null;
            }
            string tempAddExtension = Path.GetExtension(filePath);
            eMediaType mediaType = eMediaType.kNoType;
            // When the movie validation call itself fails, mediaType stays kNoType and the method
            // returns null without a message.
            if (CNorbelioMainWindowViewModel.AcceptableMovieExtensions.Contains(tempAddExtension, StringComparer.InvariantCultureIgnoreCase))
            {
                bool bResult = true;
                eToneMode toneMode = eToneMode.kUnknown;
                // Results come back through pointers, which is why the method is unsafe.
                if (CNorbelioMiscUtil.ValidateMovieOrImagePath(true, filePath, &bResult, &toneMode))
                {
                    if (bResult == false)
                    {
                        // 2020/09/01-BUG1312:匿名BUG:HEVCコーデックがインストールされていない場合、未インストールのエラーメッセージの表示とダウンロード先サイトの起動処理を実施
                        HevcCodecNotInstall(filePath);
                    }
                    else
                        mediaType = eMediaType.kMovieType;
                }
            }
            else if (CNorbelioMainWindowViewModel.AcceptableImageExtensions.Contains(tempAddExtension, StringComparer.InvariantCultureIgnoreCase))
            {
                // 像域確認の対象は画像はＨＩＦとＮＥＦのみOKにし、Jp2,jpg,png等のは対象外のままとしたい（像域確認対象：ＨＩＦ、ＮＥＦ、ＪＰＧ，ＴＩＦＦ）
                bool isTargetAdjust = tempAddExtension.Equals(".hif", StringComparison.OrdinalIgnoreCase);
                bool isTargetAdjust2 = tempAddExtension.Equals(".nef", StringComparison.OrdinalIgnoreCase);
                
                if (isTargetAdjust || isTargetAdjust2)
                {
                    bool bValidate = true;
                    eToneMode toneMode = eToneMode.kUnknown;
                    // If validation of a .hif or .nef file fails outright, the file is dropped
                    // silently with mediaType still kNoType.
                    if (CNorbelioMiscUtil.ValidateMovieOrImagePath(false, filePath, &bValidate, &toneMode))
                    {
                        // HDR always needs the codec check, and SDR needs it only for .hif, not
                        // for .nef.
                        if (toneMode == eToneMode.kHDR || (toneMode == eToneMode.kSDR && isTargetAdjust))
                        {
                            if (bValidate == false)
                            {
                                // 2020/09/01-BUG1312:匿名BUG:HEVCコーデックがインストールされていない場合、未インストールのエラーメッセージの表示とダウンロード先サイトの起動処理を実施
                                HevcCodecNotInstall(filePath);
                                return null;
                            }
                        }
                        // HDR and both PQ modes trigger the dynamic-range notice.
                        if (toneMode == eToneMode.kHDR || toneMode == eToneMode.kPQ500 || toneMode == eToneMode.kPQ300)
                        {
                            // The dynamic-range notice is a static flag, so it is shown at most
                            // once per process, across all instances.
                            if (isShowConfirm_ImageIsDynamicRangeEditable)
                            {
                                DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowMsgBox("IDS_WARNING_PREVIEW_LOADIMAGE_DYNAMICRANGE_EDITABLE",
                                  "IDS_DIALOG_CONFIRM", MessageBoxButton.OK, MessageBoxImage.Information);
                                isShowConfirm_ImageIsDynamicRangeEditable = false;
                            }
                        }
                        mediaType = eMediaType.kImageType;
                    }
                }
                else
                {
                    // Other image extensions are accepted without validation.
                    mediaType = eMediaType.kImageType;
                }

            }


            if (mediaType != eMediaType.kNoType)
            {
                Guid newGuid = Guid.NewGuid();
                bool bTempFileCreated = false;
                // Any result other than kSucceed is handed back to the caller and no panel is
                // built.
                outResCode = Model.AppendStoryBoardObject(filePath, mediaType, newGuid, &bTempFileCreated);
                if(outResCode != eObjMngResultCode.kSucceed)
                {
                    return null;
                }
                StoryboardPanel newStoryBoardPanel = null;
                // When the model made a temporary cache file, the panel points at the cache and
                // keeps the original path as orgFilePathOfCache.
                if (bTempFileCreated)
                {
                    // The cache path is derived from the new GUID.
                    string tempSaveFilePath = Model.MakeCacheFilePath(newGuid);
                    newStoryBoardPanel = CreateStoryBoardPanelInternal(newGuid, mediaType, tempSaveFilePath, filePath);
                }
                else
                {
                    // An empty original path marks a panel that uses the added file directly.
                    newStoryBoardPanel = CreateStoryBoardPanelInternal(newGuid, mediaType, filePath, string.Empty);
                }
                return newStoryBoardPanel;
            }
            return null;
        }

        /// <summary>
        /// Builds a panel for an object the model already holds, using the type and path stored
        /// under its GUID.
        /// </summary>
        public StoryboardPanel CreateStoryBoardPanelForConfig(Guid guid, string orgFilePathOfCache)
        {
            eMediaType mediaType = Model.GetMediaTypeByGuid(guid);
            string filePath = Model.GetMediaPathByGuid(guid);
            return CreateStoryBoardPanelInternal(guid, mediaType, filePath, orgFilePathOfCache);
        }

        /// <summary>
        /// Like CreateStoryBoardPanelForConfig, but movies are validated again; if the validation
        /// call fails the object is deleted from the model and null is returned, so the restored
        /// storyboard drops it.
        /// </summary>
        public unsafe StoryboardPanel CreateStoryBoardPanelForRestore(Guid guid, string orgFilePathOfCache)
        {
            eMediaType mediaType = Model.GetMediaTypeByGuid(guid);
            string filePath = Model.GetMediaPathByGuid(guid);
            if (mediaType == eMediaType.kMovieType)
            {
                bool bResult = true;
                eToneMode toneMode = eToneMode.kUnknown;
                if (!CNorbelioMiscUtil.ValidateMovieOrImagePath(true, filePath, &bResult, &toneMode))
                {
                    Model.DeleteStoryBoardObject(guid);
                    return null;
                }
            }

            return CreateStoryBoardPanelInternal(guid, mediaType, filePath, orgFilePathOfCache);
        }

        /// <summary>
        /// Pulls thumbnail pixels from the model according to media type and wraps them in a new
        /// panel: seven frames for a movie, one for an image, a 90 by 51 colour swatch for a text
        /// clip. If no panel can be built it reports an error and removes the object from the
        /// model.
        /// </summary>
        private unsafe StoryboardPanel CreateStoryBoardPanelInternal(Guid guid, eMediaType mediaType, string filePath, string orgFilePathOfCache)
        {
            int width = 0;
            int height = 0;
            int stride = 0;
            int tryToCreateThumbnailErrorCode = 0;
            StoryboardPanel newStoryBoardPanel = null;
            List<ImageSource> thumbnailList = new List<ImageSource>();
            if (mediaType == eMediaType.kMovieType)
            {
                CThumbnailsData thumbnailsData = new CThumbnailsData();
                // Exactly seven frame buffers are expected per movie; the loop below reads all
                // seven, so the model must fill every slot whenever it reports positive width,
                // height and stride.
                thumbnailsData.buffers = new byte*[7];
                // The error code from this call is what the failure path below inspects.
                tryToCreateThumbnailErrorCode = Model.GetThumbnailsDataPtr(guid, &width, &height, &stride, ref thumbnailsData);
                if (width > 0 && height > 0 && stride > 0)
                {
                    for (int i = 0; i < 7; i++)
                    {
                        BitmapImage cachedImage = CNorbelioMiscUtil.MakeThumnailImage(thumbnailsData.buffers[i], width, height, stride);
                        thumbnailList.Add(cachedImage);
                    }
                    string strInitialText = Model.GetInitialStringByGuid(guid);
                    // Movie panels are always built with an empty original path, whatever
                    // orgFilePathOfCache was passed.
                    newStoryBoardPanel = new StoryboardPanel(guid, mediaType, thumbnailList, filePath, eTextClipKind.kNone, strInitialText, false, "");
                }
            }
            else if(mediaType == eMediaType.kImageType)
            {
                byte* bufferPointer = Model.GetThumbnailDataPtr(guid, filePath, &width, &height, &stride, &tryToCreateThumbnailErrorCode);
                // A null buffer or a zero width sends an image down the error path.
                if (bufferPointer != null && width > 0)
                {
                    BitmapImage cachedImage = CNorbelioMiscUtil.MakeThumnailImage(bufferPointer, width, height, stride);
                    thumbnailList.Add(cachedImage);
                    string strInitialText = Model.GetInitialStringByGuid(guid);
                    newStoryBoardPanel = new StoryboardPanel(guid, mediaType, thumbnailList, filePath, eTextClipKind.kNone, strInitialText, false, orgFilePathOfCache);
                }
            }
            else if(mediaType == eMediaType.kTextClip)
            {
                System.Drawing.Color bgColor = System.Drawing.Color.Black;
                string initialTextString = "";
                eTextClipKind kind = eTextClipKind.kNone;
                // When GetClipColorInfo returns false no panel is built and the error path runs;
                // Black and kNone are only the starting values handed in by reference.
                if (Model.GetClipColorInfo(guid, ref initialTextString, ref bgColor, ref kind))
                {
                    BitmapSource sourceImage = CNorbelioMiscUtil.MakeSolidColorBitmap(bgColor, 90, 51);
                    thumbnailList.Add(sourceImage);
                    // Text clips have no file path.
                    newStoryBoardPanel = new StoryboardPanel(guid, eMediaType.kTextClip, thumbnailList, null, kind, initialTextString, false, "");
                }
            }

            // Workaround Focus
            this.MyView.Focus();

            if (newStoryBoardPanel != null)
            {
                // The font flag is taken from the model, overriding the false given to the
                // constructor.
                bool isSpecifiedFont = Model.IsFontSpecified(guid);
                newStoryBoardPanel.IsSpecifiedFontUsing = isSpecifiedFont;
                return newStoryBoardPanel;
            }

            // -3 from the thumbnail call is the one error code given its own message (file name
            // too long); every other failure, including a zero code with no panel, shows the
            // generic unsupported-file message.
            if (tryToCreateThumbnailErrorCode == -3)
            {
                string message = filePath + System.Environment.NewLine + GetString("IDS_ERROR_MESSAGE_TOO_LONG_FILE_NAME");
                DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowCustomTextMsgBox(message, "IDS_APPLICATION_NAME",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                ShowInvalidFileError(filePath);
            }
            // Any media whose panel could not be built is removed from the model again, so the
            // model never keeps an object the storyboard does not show.
            Model.DeleteStoryBoardObject(guid);

            return null;
        }

        /// <summary>
        /// The model inserts first and a panel is built only on success, so the two stay in step;
        /// the timeline is not rebuilt here.
        /// </summary>
        public StoryboardPanel InsertTextClip(int insertIndex, CTextInfo textInfo, System.Drawing.Color bgColor, eTextClipKind kind)
        {
            Guid newGuid = Guid.NewGuid();
            if (!Model.InsertColorBoxObjectWithText(newGuid, insertIndex, bgColor, textInfo, kind))
                return null;

            // The panel shows the inserted text and a swatch of the chosen background colour.
            return CreateTextClipStoryBoardPanel(newGuid, bgColor, kind, textInfo.strText);
        }

        private StoryboardPanel CreateTextClipStoryBoardPanel(Guid guid, System.Drawing.Color bgColor, eTextClipKind kind, string initialText)
        {
            List<ImageSource> thumbnailList = new List<ImageSource>();
            BitmapSource sourceImage = CNorbelioMiscUtil.MakeSolidColorBitmap(bgColor, 90, 51);
            thumbnailList.Add(sourceImage);
            StoryboardPanel newPanel = new StoryboardPanel(guid, eMediaType.kTextClip, thumbnailList, null, kind, initialText, false, "");

            return newPanel;
        }

        /// <summary>
        /// Copies by index inside the model, then builds a panel from the source panel's type,
        /// thumbnails, path, text kind, text and font flag. The source must still be in the model
        /// for its index lookup.
        /// </summary>
        public StoryboardPanel CopyStoryBoardObject(StoryboardPanel srcPanel, int destIndex)
        {
            if (srcPanel == null || destIndex < 0)
                return null;

            StoryboardPanel newPanel = null;

            Guid newGuid = Guid.NewGuid();

            int srcIndex = Model.GetStoryBoardIndexByGuid(srcPanel.GetGuid());
            if (Model.CopyStoryboardObject(srcIndex, destIndex, newGuid) == eObjMngResultCode.kSucceed)
            {
                newPanel = new StoryboardPanel(newGuid, srcPanel.GetMediaType(), srcPanel.GetThumbnails(), srcPanel.GetFilePath(), srcPanel.GetTextClipKind(), srcPanel.GetDispText(), srcPanel.IsSpecifiedFontUsing, "");
                // After a copy the timeline is rebuilt and the playhead returns to the head.
                this.UpdateTimeline(updateEndPos: true, updateCurrentPos: false, seekToTimelineHead: true);
            }

            return newPanel;
        }

        /// <summary>
        /// Variant for cache-backed panels: the new panel's file path is the cache path made for
        /// the new GUID, and the source's original path is carried over.
        /// </summary>
        public StoryboardPanel CopyCachedStoryBoardObject(StoryboardPanel srcPanel, int destIndex)
        {
            if (srcPanel == null || destIndex < 0)
                return null;

            StoryboardPanel newPanel = null;

            Guid newGuid = Guid.NewGuid();

            int srcIndex = Model.GetStoryBoardIndexByGuid(srcPanel.GetGuid());
            if (Model.CopyCachedStoryboardObject(srcIndex, destIndex, newGuid, srcPanel.GetOrgFilePathOfCache()) == eObjMngResultCode.kSucceed)
            {
                newPanel = new StoryboardPanel(newGuid, srcPanel.GetMediaType(), srcPanel.GetThumbnails(), Model.MakeCacheFilePath(newGuid), srcPanel.GetTextClipKind(), srcPanel.GetDispText(), srcPanel.IsSpecifiedFontUsing, srcPanel.GetOrgFilePathOfCache());
                this.UpdateTimeline(updateEndPos: true, updateCurrentPos: false, seekToTimelineHead: true);
            }

            return newPanel;
        }

        /// <summary>
        /// Builds the model's timeline from the configuration for preview; missing files are
        /// reported once and the model's list is then cleared so they are not reported again.
        /// </summary>
        public unsafe bool SetupTimelineFromConfig(bool isAdditional, ref bool bSourceCountIsOver, ref List<string> orgFilePathList)
        {
            bool sourceCountIsOver = false;
            bool returnValue = this.Model.SetupTimelineFromConfigForPreview(isAdditional, &sourceCountIsOver, orgFilePathList);

            if (Model.GetMissingFileInConfigList().Count > 0)
            {
                CNorbelioMiscUtil.ShowFileMissingErrorMessages(Model.GetMissingFileInConfigList());

                Model.ClearMissingFileInConfigList();
            }

            // The flag comes back through a local because the model call takes a pointer.
            bSourceCountIsOver = sourceCountIsOver;
            return returnValue;
        }

        /// <summary>
        /// Writes only on a real change and raises no notification.
        /// </summary>
        public bool AllowUpdateTimeline
        {
            get
            {
                return _AllowUpdateTimeline;
            } 
            set
            {
                if (value != this._AllowUpdateTimeline)
                    this._AllowUpdateTimeline = value;
            }
        }

        /// <summary>
        /// WPF: endpos, currentpos, Storyboard2(packagelist) 
        ///  setseek(currentpost)
        /// </summary>
        public unsafe void UpdateTimeline(bool updateEndPos = true, bool updateCurrentPos = true, bool seekToTimelineHead = false)
        {
            // Steps run in order: return if disabled or media is missing, pause, prune unplayable
            // BGM, refresh the image flag, optionally send the BGM total and read back the fit
            // values, rebuild the model timeline, then publish end and current positions. The BGM
            // total must reach the model before the fit values are read, and those values are
            // checked by TryToAdjustBgmPlay before the rebuild.
            if (!AllowUpdateTimeline)
            {
                this.MyView.Focus();
                return;
            }

            // Returns without refocusing when MainWindow reports missing media files.
            if (this.MyView.CheckMissingMediaFiles())
                return;

            // 再生中はSetSeekできないので
            if (this.IsPlaying)
            {
                this.Pause();
            }
            // Unplayable BGM items are removed before they can take part in the rebuild.
            this.CheckAudioValidation();
            this.CheckImageMediaExist();

            long tempEndPos;
            if (updateEndPos)
            {
                // BGMの長さを設定する
                Model.SetBgmTotalDuration(AudioTotalDuration);

                long imageDuration = 0;
                uint loopCount = 0;

                // Both values come back through pointers and feed the labels and the range check
                // in TryToAdjustBgmPlay.
                Model.GetDurationAndLoopCountForAdjustBgm(&imageDuration, &loopCount);
                this.AdjustBgmImageDuration = imageDuration;
                this.AdjustBgmLoopCount = loopCount;
            }

            tempEndPos = 0;

            // If the fit values are now out of range, TryToAdjustBgmPlay clears the check box,
            // whose setter reapplies the normal setting and runs its own full UpdateTimeline, so
            // this call just returns.
            if (this.IsCheckedAdjustBgmPlay)
            {
                bool result = this.TryToAdjustBgmPlay();
                if (result)
                {
                    tempEndPos = Model.UpdateTimelineObject();
                }
                else
                {
                    return;
                }
            }
            else
            {
                // NOTE : CWindowsMediaCoreのとおりの処理を記載
                tempEndPos = Model.UpdateTimelineObject();
            }

            // ファイル取込後に再生できなくなるため、ここで判定する、取込後のEndPosは取得できなくなるため。
            this.IsPlayStartable = (tempEndPos > 0);

            if (updateEndPos)
            {
                // The end position goes through the override, which only stores it once the window
                // has loaded.
                EndPosValue = tempEndPos;
            }

            if (updateCurrentPos)
            {
                CurrentPosValue = GetSeek();
            }

            // Applied after updateCurrentPos, so a head seek overrides the read-back position.
            if (seekToTimelineHead)
            {
                CurrentPosValue = 0;
            }

            this.MyView.Focus();
        }

        /// <summary>
        /// Sorting needs at least two movie or image panels; text clips do not count. For example,
        /// one movie and two text clips give a count of 1, so sorting stays off.
        /// </summary>
        public void FinishedConstructProcess()
        {
            int count = 0;
            foreach (var panel in this.MyView.PanelList)
            {
                if (panel.GetMediaType() == eMediaType.kImageType || panel.GetMediaType() == eMediaType.kMovieType)
                    count++;
            }
            this.IsEnableSort = (count > 1) ? true : false;
        }


        // userによるスライダーの変更以外ではこれを呼び出さない。
        public void OnChangeSliderValue(double sliderValue)
        {
            // The slider's double is truncated to whole ticks before the seek.
            this.CurrentPosValue = (long)sliderValue;
            SetSeek(this.CurrentPosValue);
        }

        public bool DeleteStoryBoardObject(Guid targetGuid)
        {
            // Removes the object from the model only; no panel or timeline change happens here.
            return this.Model.DeleteStoryBoardObject(targetGuid);
        }

        public bool DeleteStoryBoardObjects(List<Guid> targetGuidList)
        {
            return this.Model.DeleteStoryBoardObjects(targetGuidList);
        }

        public void SetNewTrimInOut(Guid guid, long newInPos, long newOutPos)
        {
            this.Model.SetMovieTrimInOut(guid, newInPos, newOutPos);
            // The playhead returns to the head after a trim change.
            this.UpdateTimeline(updateEndPos: true, updateCurrentPos: false, seekToTimelineHead: true);
        }

        public void GetStoryboardGuidList(List<Guid> newList)
        {
            // The caller's list is cleared and refilled in place, in the model's storyboard order.
            newList.Clear();
            List<Guid> list = this.Model.GetStoryBoardGuidList();
            newList.AddRange(list);
        }

        public int GetStoryBoardIndexByGuid(Guid guid)
        {
            return this.Model.GetStoryBoardIndexByGuid(guid);
        }

        /// <summary>
        /// With bUpdateTimeline false the move is left unrebuilt, so several moves can share one
        /// later rebuild.
        /// </summary>
        public void MoveStoryboardObject(int fromIndex, int toIndex, bool bUpdateTimeline)
        {
            this.Model.MoveStoryboardObject(fromIndex, toIndex);
            if (bUpdateTimeline)
            {
                this.UpdateTimeline(updateEndPos: true, updateCurrentPos: false, seekToTimelineHead: true);
            }
        }

        #region  スタイル選択

        /// <summary>
        /// The getter is private, so code outside the class can only set the index. On change, the
        /// style and labels are derived first, then the model is told, then the view is notified.
        /// </summary>
        public int IndexOfStyleCombo
        {
            private get
            {
                return this._IndexOfStyleCombo;
            }
            set
            {
                if (value != this._IndexOfStyleCombo)
                {
                    this._IndexOfStyleCombo = value;
                    this.OnChangeTransitionStyle();
                    this.Model.TransitionChange(CurrentStyle);
    
                    this.RaisePropertyChanged(() => this.IndexOfStyleCombo);
                }
            }
        }

        private eTransitionStyle CurrentStyle { get; set; }
        

        /// <summary>
        /// Maps combo indexes 0 to 4 to a transition style and guidance text; any other index
        /// leaves CurrentStyle unchanged. The image-duration selector is hidden first and shown
        /// again only for time-lapse.
        /// </summary>
        private void OnChangeTransitionStyle()
        {
            this.ImageDurationVisibility = Visibility.Hidden;

            switch (this.IndexOfStyleCombo)
            {
                case 0:
                    this.CurrentStyle = eTransitionStyle.kTransitionStandard;
                    this.StrStyleGuidance = GetString("IDS_AREA_STYLESET_STYLE_STANDARD_GUIDANCE");
                    break;
                case 1:
                    this.CurrentStyle = eTransitionStyle.kFadeinFadeout;
                    this.StrStyleGuidance = GetString("IDS_AREA_STYLESET_STYLE_FADE_GUIDANCE");
                    break;
                case 2:
                    this.CurrentStyle = eTransitionStyle.kWipe;
                    this.StrStyleGuidance = GetString("IDS_AREA_STYLESET_STYLE_WIPE_GUIDANCE");
                    break;
                case 3:
                    this.CurrentStyle = eTransitionStyle.kRandom;
                    this.StrStyleGuidance = GetString("IDS_AREA_STYLESET_STYLE_RANDOM_GUIDANCE");
                    break;
                case 4:
                    this.CurrentStyle = eTransitionStyle.kTimeLapse;
                    this.StrStyleGuidance = GetString("IDS_AREA_STYLESET_STYLE_TIMELAPS_GUIDANCE");
                    this.ImageDurationVisibility = Visibility.Visible;
                    break;
            }

            if (this.CurrentStyle != eTransitionStyle.kTimeLapse)
                this.AdjustBgmDetailString = AdjustBgmDurationString;
            else
                this.AdjustBgmDetailString = AdjustBgmRepeatString;
        }

        public string StrStyleGuidance
        {
            get
            {
                return this._StrStyleGuidance;
            }
            private set
            {
                this._StrStyleGuidance = value;
                this.RaisePropertyChanged(() => this.StrStyleGuidance);
            }
        }

        #endregion

        #region  「静止画のひとコマ秒数」

        public Visibility ImageDurationVisibility
        {
            get { return this._ImageDurationVisibility; }
            private set
            {
                this._ImageDurationVisibility = value;
                this.RaisePropertyChanged(() => this.ImageDurationVisibility);
            }
        }

        /// <summary>
        /// The default index 2 corresponds to 5,000,000 ticks in OnChangeTimelapseImageDuraiton.
        /// </summary>
        private int _IndexOfTimelapseImageDurationCombo = 2;

        public int IndexOfTimelapseImageDurationCombo
        {
            private get
            {
                return this._IndexOfTimelapseImageDurationCombo;
            }
            // The model is told on every change, but the timeline is rebuilt only in time-lapse
            // style.
            set
            {
                if (value != this._IndexOfTimelapseImageDurationCombo)
                {
                    this._IndexOfTimelapseImageDurationCombo = value;

                    this.OnChangeTimelapseImageDuraiton();
                    this.Model.TimelapseImageDurationChange(CurrentTimelapseImageDuration);

                    if(eTransitionStyle.kTimeLapse == this.CurrentStyle)
                        this.UpdateTimeline();

                }
            }
        }

        private int CurrentTimelapseImageDuration { get; set; }

        private void OnChangeTimelapseImageDuraiton()
        {
            // For example, index 1 gives 2,000,000 ticks, 0.2 seconds per image; any other index
            // keeps the previous value.
            switch (this.IndexOfTimelapseImageDurationCombo)
            {
                case 0:
                    this.CurrentTimelapseImageDuration = 1000000; // 100 nanosec
                    break;
                case 1:
                    this.CurrentTimelapseImageDuration = 2000000;
                    break;
                case 2:
                    this.CurrentTimelapseImageDuration = 5000000;
                    break;
            }
        }

        #endregion

        #region 「通常時の再生順序の決め方」

        /// <summary>
        /// True only after a change between two real selections.
        /// </summary>
        public bool IsUserChangedNormalPlaybackCombo { get; private set; }

        public int IndexOfNormalPlaybackCombo
        {
            get
            {
                return this._IndexOfNormalPlaybackCombo;
            }
            set
            {
                if (value != this._IndexOfNormalPlaybackCombo)
                {
                    // The change counts as the user's only when neither the old nor the new index
                    // is -1, so moving to or from the unselected state is not treated as a user
                    // choice.
                    this.IsUserChangedNormalPlaybackCombo = (((value == -1) || (this._IndexOfNormalPlaybackCombo == -1))
                                                        ? false
                                                        : true);

                    // On a change the time setting is derived, pushed with the per-image info, and
                    // announced; the timeline is rebuilt only when a still image exists.
                    this._IndexOfNormalPlaybackCombo = value;

                    this.OnChangeTimeSetting();
                    this.Model.TimeSettingChange(this.CurrentTimeSetting, CollectImageTextDurationInfo());
                    RaisePropertyChanged(() => this.IndexOfNormalPlaybackCombo);

                    if (CheckImageMediaExist())
                        this.UpdateTimeline();
                }
            }
        }
        
        private eTimeSetting CurrentTimeSetting { get; set; }

        /// <summary>
        /// The same index means a different setting per style, so CurrentStyle must already be
        /// current: for example, index 2 gives kRepeat3 in time-lapse and kSlow otherwise.
        /// </summary>
        private void OnChangeTimeSetting()
        {
            switch (this.IndexOfNormalPlaybackCombo)
            {
                case 0:
                    if (this.CurrentStyle == eTransitionStyle.kTimeLapse)
                        this.CurrentTimeSetting = eTimeSetting.kRepeat1;
                    else
                        this.CurrentTimeSetting = eTimeSetting.kFast;

                    break;
                case 1:
                    if (this.CurrentStyle == eTransitionStyle.kTimeLapse)
                        this.CurrentTimeSetting = eTimeSetting.kRepeat2;
                    else
                        this.CurrentTimeSetting = eTimeSetting.kNormal;
                    break;
                case 2:
                    if (this.CurrentStyle == eTransitionStyle.kTimeLapse)
                        this.CurrentTimeSetting = eTimeSetting.kRepeat3;                   
                    else
                        this.CurrentTimeSetting = eTimeSetting.kSlow;                   
                    break;
                case 3:
                    if (this.CurrentStyle == eTransitionStyle.kTimeLapse)
                        this.CurrentTimeSetting = eTimeSetting.kRepeat5;
                    // Index 3 is only valid for time-lapse; in other styles CurrentTimeSetting
                    // keeps its previous value.
                    break;
            }
        }

        /// <summary>
        /// Builds one entry per still-image panel, in panel order, with its GUID, text range and
        /// duration.
        /// </summary>
        private List<CImageTextDurationInfo> CollectImageTextDurationInfo()
        {
            List<CImageTextDurationInfo> imageInfoList = new List<CImageTextDurationInfo>();
            foreach (var panel in MyView.PanelList)
            {
                if (panel.GetMediaType() == eMediaType.kImageType)
                {
                    // CImageTextDurationInfo is a struct, which is why all three fields are
                    // assigned before the value is added to the list.
                    CImageTextDurationInfo info;
                    info.keyGuid = panel.GetGuid();
                    info.range = panel.GetImageTextRange();
                    info.duration = panel.GetImageTextDuration();
                    imageInfoList.Add(info);
                }
            }
            
            // An empty list is never returned to the model.
            if (imageInfoList.Count>0)
                return imageInfoList;

            // Returns null rather than an empty list when the storyboard has no still images.
            return null;
         }
        #endregion

        #region プレビュー画面

        public void ApplyDpiRatioForScreen(double dpiRatio)
        {
            this.Model.ApplyDpiRatioForScreen(dpiRatio);
        }


        /// <summary>
        /// isInitialize skips the rebuild when the size is set during setup.
        /// </summary>
        public void SetNewPreviewSize(int newWidth, int newHeight, bool isInitialize = false)
        {
            this.Model.SetNewTimelineScreenSize(newWidth, newHeight);
            if (!isInitialize)
            {
                this.UpdateTimeline(updateEndPos: true, updateCurrentPos: false);
            }
        }

        #endregion

        #region タイムライン

        public String PlayOrPauseMenuText { get; private set; }


        private bool _IsShowMenuToPlay = true; 
        /// <summary>
        /// Drives both which action PlayOrPause_Executed takes and the menu text.
        /// </summary>
        private bool IsShowMenuToPlay
        {
            get
            {
                return this._IsShowMenuToPlay;
            }
            set 
            {
                if (value != this._IsShowMenuToPlay)
                {
                    this._IsShowMenuToPlay = value;
                    if (this._IsShowMenuToPlay)
                    {
                        this.PlayOrPauseMenuText = GetString("IDS_MENU_PLAY_PLAY");
                    }
                    else
                    {
                        this.PlayOrPauseMenuText = GetString("IDS_MENU_PLAY_PAUSE");
                    }
                    this.RaisePropertyChanged(() => PlayOrPauseMenuText);
                }
            }
        }


        public override void OnMediaEvent(int eventCode, uint errorCode)
        {
            // The base class handles the event first.
            base.OnMediaEvent(eventCode, errorCode);

            switch (eventCode)
            {
                case ((int)MediaEventType.MEDIA_EVENT_PLAY_FINISHED):
                case ((int)MediaEventType.MEDIA_EVENT_STOPPED):
                    {
                        // Referenceでは再生終了時にチラチラと表示されたが、他のイベントでも同様の状態となるため検出から削除
                        for (int i = 0; i < this.MyView.PanelList.Count; i++)
                        {
                            // On finish or stop every panel loses its playing mark.
                            this.MyView.PanelList[i].SetPlayingState(false);
                        }
                        this.IsShowMenuToPlay = true;
                    }
                    break;

                case ((int)MediaEventType.MEDIA_EVENT_PAUSED):
                    {
                        this.IsShowMenuToPlay = false;
                        this.IsNeedAutoReplay = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Exactly one panel is marked playing; -1 matches no index and clears them all.
        /// </summary>
        private void SetPlayingFrame(int playingIndex)
        {
            for (int i = 0; i < this.MyView.PanelList.Count; i++)
            {
                StoryboardPanel panel = this.MyView.PanelList[i];
                if (i == playingIndex)
                {
                    panel.SetPlayingState(true);
                }
                else
                {
                    panel.SetPlayingState(false);
                }
            }
        }

        /// <summary>
        /// On each tick it reads the seek position, snaps it to the end when at or near the end,
        /// marks the playing panel (none in time-lapse) and refreshes the frame-rate text while
        /// shown. For example, with an end of 100,000,000 and a margin of M, any seek above
        /// 100,000,000 minus M pauses playback and pins the position to the end.
        /// </summary>
        protected override void playingTimerTick(object sender, System.EventArgs e)
        {
            long seek = GetSeek();
            if (seek == EndPosValue)
            {
                SetSeek(EndPosValue);
                CurrentPosValue = EndPosValue;
            }
            else if (seek + ForceSeekEndMarginPlaying > EndPosValue)
            {
                // 再生終端付近で GetSeek()が大きく戻ることがあったので、丸める
                Pause();
                SetSeek(EndPosValue);
                CurrentPosValue = EndPosValue;
            }
            else
            {
                CurrentPosValue = seek;
            }

            if (this.CurrentStyle == eTransitionStyle.kTimeLapse)
                SetPlayingFrame(-1);
            else
            {
                // The model maps the playhead to the storyboard index being played.
                int index = Model.GetPlayingStoryboardIndex(CurrentPosValue);
                SetPlayingFrame(index);
            }

            if (CurrentFPSVisible == Visibility.Visible)
            {
                StrPreviewCurrentFrameRate = Model.GetFPS(eTargetObject.kTimeline).ToString("F");
                RaisePropertyChanged(() => StrPreviewCurrentFrameRate);
            }

        }

        public void SeekToTimeLineHead()
        {
            SetSeek(0);
            // The position is read back from the model rather than assumed to be 0, and all panels
            // are deselected.
            CurrentPosValue = GetSeek();
            this.MyView.DeSelectAllPanel();
        }

        /// <summary>
        /// Pauses if playing, asks the model to seek to the start of the target item, and resumes.
        /// On failure the position is left as it was but playback still resumes.
        /// </summary>
        public void SeekToStoryboardHead(int targetIndex)
        {
            bool isPlayingState = IsPlaying;

            // Pauseはしては良いが、Stopは呼べない。
            if (isPlayingState)
            {
                Pause();
            }
            bool isSuccess = Model.SeekToStoryboardHeadPosition(targetIndex);
            if (isSuccess)
            {
                if (isPlayingState)
                {
                    SetPlayingFrame(targetIndex);
                }
                CurrentPosValue = GetSeek();
            }
            if (isPlayingState)
            {
                Play();
            }
        }

        public void ForcePause()
        {
            Pause();
        }

        public void ForceStopAnyPlaying()
        {
            // Full stop used before dialogs and sorts: stops playback, returns to the head and
            // stops any BGM item previews.
            Stop();
            this.SeekToTimeLineHead();
            StopPlayingBgm();
        }

        public override long CurrentPosValue
        {
            get
            {
                return base.CurrentPosValue;
            }
            protected set
            {
                // The base value is written first, then StopCommand is refreshed so Stop follows
                // the playhead.
                base.CurrentPosValue = value;

                this.StopCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Unplayable BGM is pruned and BGM previews stopped before playback starts. For example,
        /// with the seek at the end it is rewound to 0 and Start plays from the head.
        /// </summary>
        public override void Play()
        {
            this.CheckAudioValidation();
            StopPlayingBgm();


            // Playback restarts from the head when the seek is at 0 or at or past the end;
            // otherwise base.Play resumes from the current position.
            bool isEndState = (GetSeek() == 0 || GetSeek() >= EndPosValue || CurrentPosValue >= EndPosValue);
            if (isEndState)
            {
                // SetSeek is skipped when the seek is already 0.
                if (GetSeek() > 0)
                {
                    SetSeek(0);
                }
                this.Start();
            }
            else
            {
                base.Play();
            }
        }

        /// <summary>
        /// Set by Suspend and cleared by Resume or by a pause event.
        /// </summary>
        private bool IsNeedAutoReplay;
        /// <summary>
        /// Position saved by Suspend and sought back to by Resume.
        /// </summary>
        private long SupendedPos;

        // REVIEW:再生中のBGMの扱い: 暫定的に自動再生することにした
        public void Suspend()
        {
            // A pending auto-replay flag survives nested Suspend calls, so an inner Suspend while
            // already stopped does not cancel replay from an outer one.
            if (!this.IsNeedAutoReplay)
                this.IsNeedAutoReplay = IsPlaying;
            // Captured before Stop so that Resume can return to it.
            SupendedPos = CurrentPosValue;

            Stop();
        }

        /// <summary>
        /// Must follow Suspend: seeks to the saved position and replays only if playback was
        /// running when suspended.
        /// </summary>
        public void Resume()
        {
            SetSeek(SupendedPos);
            if (this.IsNeedAutoReplay)
                this.Play();
            this.IsNeedAutoReplay = false;
        }

        // ダイアログから戻ったときにここを呼ぶ
        public void UpdateTimelineObject()
        {
            // With no panels there is nothing to rebuild, and Suspend and Resume are skipped.
            if (this.MyView.PanelList.Count == 0)
                return;

            // While playback is suspended, the panel thumbnails are rebuilt, the model's timeline
            // image cache is cleared and the timeline is rebuilt.
            this.Suspend();
            this.UpdateStoryboardPanels();
            this.Model.ClearCacheImage(eTargetObject.kTimeline);
            this.UpdateTimeline(updateEndPos: true, updateCurrentPos: false);
            this.Resume();
        }

        // 解像度によるズレ Storyboardのサムネイルを更新する
        public void UpdateStoryboardPanels()
        {
            // The model's thumbnail data is cleaned first; each panel then takes the thumbnails of
            // a throwaway panel built from current model data.
            Model.CleanUpThumbnailData();
            for (var i = 0; i < this.MyView.PanelList.Count; i++)
            {
                var panel = this.MyView.PanelList[i];
                var guid = panel.GetGuid();
                eMediaType mediaType = this.Model.GetMediaTypeByGuid(guid);
                string filePath = this.Model.GetMediaPathByGuid(guid);
                StoryboardPanel newStoryBoardPanel =
                    CreateStoryBoardPanelInternal(guid, mediaType, filePath, "");

                if (newStoryBoardPanel != null)
                {
                    panel.SetThumbnails(newStoryBoardPanel.GetThumbnails());
                }

            }
        }


        //画面呼び出し側
        public void RestoreSlideShowSetting(ref String slideShowBgmPath)
        {
            // Timeline rebuilds are held off while the two combos are restored, and the previous
            // setting is put back without a rebuild.
            bool bOldUpdateTimeline = AllowUpdateTimeline;
            this.AllowUpdateTimeline = false;

            this.RestoreTransitionStyle();
            this.RestoreNormalPlaybackTime();
       
            slideShowBgmPath = Model.GetSlideShowBgmPath();

            this.AllowUpdateTimeline = bOldUpdateTimeline;
        }

        private void RestoreTransitionStyle()
        {
            eTransitionStyle transitionStyle = Model.GetTransitonStyle();
            // The enum value is used directly as the combo index.
            this.IndexOfStyleCombo = (int)transitionStyle;
        }

        private void RestoreNormalPlaybackTime()
        {
            eTimeSetting timeSetting = Model.GetTimeSetting();
            this.IndexOfNormalPlaybackCombo = (int)timeSetting;
        }

        private void RestoreSlideShowBgm()
        {
            Model.GetSlideShowBgmPath();
        }
     
        #endregion

        #region 音量調整
        

        /// <summary>
        /// プレビュー音声ON/OFF処理
        /// </summary>
        private bool _IsPreviewVolumeOn = true;

        /// <summary>
        /// A change is applied to the model through OnChangePreviewVolumeState before the view is
        /// notified.
        /// </summary>
        public bool IsPreviewVolumeOn
        {
            get { return this._IsPreviewVolumeOn; }
            private set
            {
                if (value != this._IsPreviewVolumeOn)
                {
                    this._IsPreviewVolumeOn = value;

                    OnChangePreviewVolumeState();
                    this.RaisePropertyChanged(() => this.IsPreviewVolumeOn);
                }
            }
        }

        /// <summary>
        /// While playback is suspended, muting rebuilds the model's audio without BGM and turns the
        /// overall volume off, and unmuting rebuilds it with the switched-on BGM items; the
        /// timeline is then rebuilt without moving either position.
        /// </summary>
        private void OnChangePreviewVolumeState()
        {
            Suspend();
            if (IsPreviewVolumeOn)
            {
                this.ReconstructAudio();
            }
            else
            {
                //音声OFFの場合は背景音無しで再構築する
                Model.ReconstructAudioObjects(null);
            }

            Model.SetWholeVolume(IsPreviewVolumeOn);
            this.UpdateTimeline(updateEndPos: false, updateCurrentPos: false);

            Resume();
        }

        public void OnChangeVolumeOnOffState(bool bVolumeOn)
        {
            this.IsPreviewVolumeOn = bVolumeOn;
        }

        #endregion

        #region 背景音楽

        /// <summary>
        /// Items shown in the BGM list; its CollectionChanged handler keeps the totals, the add
        /// limit and the model's audio in step.
        /// </summary>
        public AudioItemCollection audioCollection;

        private bool _IsEnableAudioAdd;

        private List<string> SampleMusicFilePathList;

        /// <summary>
        /// One-shot flag: set true before an Add that should not rebuild audio, and reset by the
        /// handler after every change.
        /// </summary>
        private bool IsInitialAddAudio;

        public bool IsEnableAudioAdd
        {
            get { return this._IsEnableAudioAdd; }
            private set
            {
                this._IsEnableAudioAdd = value;
                this.RaisePropertyChanged(() => this.IsEnableAudioAdd);
            }
        }

        /// <summary>
        /// Sample tracks are looked up under fixed file names joined directly to the sample path,
        /// so that path must end with a separator. The list is also given to the model.
        /// </summary>
        private void InitSampleBgmList()
        {
            this.SampleMusicFilePathList = new List<String>();

            String exePath = CNorbelioMiscUtil.GetSampleBGMPath();

            String sampleFilePath = exePath + "Sample Music 1.m4a";
            this.SampleMusicFilePathList.Add(sampleFilePath);
            sampleFilePath = exePath + "Sample Music 2.m4a";
            this.SampleMusicFilePathList.Add(sampleFilePath);
            sampleFilePath = exePath + "Sample Music 3.m4a";
            this.SampleMusicFilePathList.Add(sampleFilePath);

            Model.SetSampleMusicFilePathList(this.SampleMusicFilePathList);
        }

        private void PrepareSampleMusicFiles()
        {
            foreach (string sampleFilePath in this.SampleMusicFilePathList)
            {
                // A missing sample is skipped without a message.
                if (!File.Exists(sampleFilePath))
                {
                    continue;
                }

                bool bResult = true;
                DalnoLor.View.AudioItem item = new DalnoLor.View.AudioItem(sampleFilePath, ref bResult, true);
                item.ParentWindow = this.MyView;

                // サンプルの設置されている場所の横幅をサンプル指定したのをもとに丸める
                Binding btest = new Binding();
                // MaxWidth is bound to the list box's ActualWidth so a sample item never grows
                // wider than the list.
                btest.Source = this.MyView.listBoxAudios;
                btest.Path = new PropertyPath(FrameworkElement.ActualWidthProperty);
                item.SetBinding(FrameworkElement.MaxWidthProperty, btest);

                this.IsInitialAddAudio = true;
                this.audioCollection.Add(item);
            }
        }

        /// <summary>
        /// Checks extension, existence, model support and model registration in that order,
        /// returning null at the first failure; a new item goes to the top of the list.
        /// </summary>
        public DalnoLor.View.AudioItem AddAudio(string filePath)
        {
            // オーディオファイルの妥当性
            string addExtension = Path.GetExtension(filePath);
            if (!CNorbelioMainWindowViewModel.AcceptableAudioExtensions.Contains(addExtension, StringComparer.InvariantCultureIgnoreCase))
                return null;

            if (!System.IO.File.Exists(filePath))
            {
                ShowFileNotFoundError(filePath);
                return null;
            }

            if (!Model.IsSupportedAudio(filePath))
            {
                ShowInvalidFileError(filePath);
                return null;
            }

            if (!Model.AppendAudioObject(filePath))
            {
                return null;
            }

            bool bResult = true;
            DalnoLor.View.AudioItem item = new DalnoLor.View.AudioItem(filePath, ref bResult, false);
            if (!bResult)
                return null;

            this.IsInitialAddAudio = true;
            // Inserting at 0 with the flag set raises CollectionChanged, whose handler updates
            // totals but skips the audio rebuild.
            this.audioCollection.Insert(0, item);

            return item;
        }

        void listBoxAudios_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Totals are recomputed only when the numbers of old and new items differ. For
            // example, an Add reports 0 old and 1 new and updates them, while a Clear reports
            // neither and does not.
            int oldNum = e.OldItems == null ? 0 : e.OldItems.Count;
            int newNum = e.NewItems == null ? 0 : e.NewItems.Count;
            if (oldNum != newNum)
                this.UpdateAudioTotalTime();

            if (!IsInitialAddAudio)
            {
                // OnLoadedで０の場合にここで再構築してモデルの音声終了時間を０にすると次の音声追加時に
                // もう一度０で再構築されるので、音声取り込みが起こったときのみ
                this.ReconstructAudio();
                this.UpdateTimeline();
            }

            IsInitialAddAudio = false;

            // At most ten background music items can be added; adding is disabled once the list
            // holds ten.
            this.IsEnableAudioAdd = (this.audioCollection.Count < 10) ? true : false;

            // Rechecks whether any item is switched on, which also controls whether BGM timing
            // stays enabled.
            this.CheckAudioAvailable();

        }

        /// <summary>
        /// Called when an item's switch changes; the total is updated before UpdateTimeline so the
        /// model receives the new BGM length.
        /// </summary>
        public void OnChangeAudioOnOffState()
        {
            // BGM再生チェックをし直す
            this.CheckAudioAvailable();
            this.ReconstructAudio();
            this.UpdateAudioTotalTime();
            this.UpdateTimeline();
        }

        /// <summary>
        /// True when any item is switched on.
        /// </summary>
        private void CheckAudioAvailable()
        {
            bool available = false;
            foreach (DalnoLor.View.AudioItem item in this.audioCollection) 
            {
                if (item.IsAudioSwitchOn)
                    available = true;
            }
            this.IsEnableAdjustBgmPlay = available;
        }

        private void ReconstructAudio()
        {
            // Only switched-on items are passed; with none on, an empty list is passed, unlike the
            // null used for muted preview.
            List<string> pathList = new List<string>();
            foreach (DalnoLor.View.AudioItem item in this.audioCollection)
            {
                if (item.IsAudioSwitchOn)
                    pathList.Add(item.FileFullPath);

            }

            this.Model.ReconstructAudioObjects(pathList);
        }

        public String StrListBgmTotalTime { get; private set; }

        public String StrPreviewBgmTotalTime { get; private set; }

        private string LIST_BGMTOTALTIME_FORMAT; //BGMリストの秒数
        private string PREVIEW_BGMCOUNT_FORMAT; //プレビューのBGMカウント
        private string STR_BGM_NONE;
        /// <summary>
        /// Hours, minutes and seconds, each padded to two digits.
        /// </summary>
        private const string HOUR_MINUTE_SECOND_FORMAT = "{0:00}:{1:00}:{2:00}";

        public void InitAudioTotalTime()
        {
            this.StrListBgmTotalTime = string.Format(LIST_BGMTOTALTIME_FORMAT, string.Format(HOUR_MINUTE_SECOND_FORMAT, 0, 0, 0));
            this.StrPreviewBgmTotalTime = STR_BGM_NONE;
            this.RaisePropertyChanged(() => this.StrListBgmTotalTime);
            this.RaisePropertyChanged(() => this.StrPreviewBgmTotalTime);
        }

        /// <summary>
        /// Sums the lengths of switched-on items, counts them, and updates both labels and the tick
        /// total.
        /// </summary>
        private void UpdateAudioTotalTime()
        {
            double duration = 0;
            int audioIsOnCount = 0; // ON状態になっている背景音楽の数

            foreach (DalnoLor.View.AudioItem item in this.audioCollection)
            {
                if (item.IsAudioSwitchOn)
                {
                    duration += item.LengthValue;
                    ++audioIsOnCount;
                }
            }

            // Seconds are split into hours, minutes and seconds; for example 3725.4 s gives
            // 01:02:05.
            int hour = (int)(duration / 3600);
            int minute = (int)(duration - hour * 3600) / 60;
            int second = (int)(duration % 60);

            var totalTime = String.Format(HOUR_MINUTE_SECOND_FORMAT, hour, minute, second);

            if (audioIsOnCount == 0)
                this.StrPreviewBgmTotalTime = STR_BGM_NONE;
            else
                this.StrPreviewBgmTotalTime = String.Format(PREVIEW_BGMCOUNT_FORMAT, audioIsOnCount);

            this.StrListBgmTotalTime = String.Format(LIST_BGMTOTALTIME_FORMAT, totalTime);

            this.RaisePropertyChanged(() => this.StrListBgmTotalTime);
            this.RaisePropertyChanged(() => this.StrPreviewBgmTotalTime);

            // The total is kept in 100-nanosecond ticks for the model; e.g. 3725.4 s becomes
            // 37,254,000,000.
            this.AudioTotalDuration = (long)(duration * 10000000);
        }

        /// <summary>
        /// 追加されている音声が再生可能かどうかのチェック
        /// </summary>
        /// <returns>不正形式の音声はリストに表示しないようにする</returns>
        public bool CheckAudioValidation()
        {
            // Only switched-on items are tested; the result is false if any item was removed.
            bool clean = true;
            // Walks backward, since RemoveFromListWithMsg takes the item out of the collection.
            for (var i = this.audioCollection.Count - 1; i >= 0; --i)
            {
                DalnoLor.View.AudioItem item = this.audioCollection[i];
                if (item.IsAudioSwitchOn && !item.IsPlayable())
                {
                    item.RemoveFromListWithMsg();
                    clean = false;
                }
            }
            return clean;
        }

        public void StopPlayingBgm()
        {
            // Every item is stopped, whether switched on or not.
            foreach (DalnoLor.View.AudioItem item in this.audioCollection)
            {
                item.StopPlaying();
            }
        }

        #endregion

        #region 履歴

        /// <summary>
        /// Returns the model's source count; when asked, it first runs validation on every existing
        /// movie and image path in the configuration.
        /// </summary>
        public unsafe int GetFileCountInConfig(bool bCorrectMovieCheck)
        {
            int iFileCount = this.Model.GetSourceCountFromConfig();
            
            if (bCorrectMovieCheck == true && iFileCount > 0)
            {
                List<string> listMovieFilePath = this.Model.GetFilePathsInConfigForMovie();
                foreach ( string tempPath in listMovieFilePath )
                {
                    if (File.Exists(tempPath))
                    {
                        bool bResult = true;
                        eToneMode toneMode = eToneMode.kUnknown;
                        CNorbelioMiscUtil.ValidateMovieOrImagePath(true, tempPath, &bResult, &toneMode);
                    }
                }

                List<string> listImageFilePath = this.Model.GetFilePathsInConfigForImage();
                foreach (string tempPath in listImageFilePath)
                {
                    if (File.Exists(tempPath))
                    {
                        bool bResult = true;
                        eToneMode toneMode = eToneMode.kUnknown;
                        CNorbelioMiscUtil.ValidateMovieOrImagePath(false, tempPath, &bResult, &toneMode);
                    }
                }
            }
            
            return iFileCount;
        }

        private bool InitHistory()
        {
            string regLocalAppDateSubPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
            string regLocalAppDateKey = @"Local AppData";

            // This throws if the Shell Folders key or its "Local AppData" value is missing.
            RegistryKey shellFoldersKey = Registry.CurrentUser.OpenSubKey(regLocalAppDateSubPath);
            // The per-user local application data folder comes from the Shell Folders registry
            // value, and a history folder named after the product is placed under it.
            string LocalAppDateSubPath = shellFoldersKey.GetValue(regLocalAppDateKey).ToString();
            shellFoldersKey.Close();
           
            string productName = System.Windows.Forms.Application.ProductName;
            string historyPath = Path.Combine(LocalAppDateSubPath, "Bellerio", productName, "history");

            // File.Exists is false for a directory, so CreateDirectory runs on every start; it
            // does nothing when the folder already exists.
            if (!File.Exists(historyPath))
            {
                Directory.CreateDirectory(historyPath);
            }

            // The model receives the history folder and its result is returned.
            bool isSucceeded = this.Model.InitHistory(historyPath);

            return isSucceeded;
        }

        private String GetVersionString()
        {
            // The assembly version is stored with each history record and compared by IsModified.
            string versionNo = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return versionNo;
        }

        private List<CAudioItemData> CreeateBGMList()
       {
           // Snapshot of every BGM item, switched on or not, in list order with its path, switch
           // state and sample flag.
           List<CAudioItemData> bgmList = new List<CAudioItemData>();

            foreach (DalnoLor.View.AudioItem item in this.audioCollection)
            {
                CAudioItemData data = new CAudioItemData();
                data.path = item.FileFullPath;
                data.bOn = item.IsAudioSwitchOn;
                data.bSample = item.IsUndeletableSample;

                bgmList.Add(data);
            }

            return bgmList;
        }

        /// <summary>
        /// アプリ初回起動時のみ呼び出して、履歴最新にする
        /// </summary>
        private void TryToCreateInitialRecord()
        {
            // The record holds the version, the BGM snapshot and the current end position.
            String versionNo = this.GetVersionString();
            List<CAudioItemData> bgmList = this.CreeateBGMList();

            Model.TryToCreateInitialRecord(versionNo, bgmList, EndPosValue);
        }

        /// <summary>
        /// 直前と編集状態が異なるか比べる
        /// </summary>
        /// <returns>True:　変更している False: 同じ</returns>
        public bool IsModified()
        {
            // Without a model nothing counts as modified.
            if (this.Model == null)
                return false;

            String versionNo = this.GetVersionString();
            List<CAudioItemData> bgmList = this.CreeateBGMList();

            return Model.IsModified(versionNo, bgmList, EndPosValue);
        }

        /// <summary>
        /// 最も新しい編集状態を保持する
        /// </summary>
        /// <returns>True : 成功 False : エラー</returns>
        public bool SaveLastModel()
        {
            // Swaps cached entries to originals, asks the model to save its latest state and
            // writes the first panel's thumbnail to the path the model returns.
            bool isSucceeded = true;

            if (this.Model != null)
            {
                this.PrepareSave();
                this.IsModified();
                string savedPath1st = string.Empty;
                isSucceeded = Model.SaveLastModel(ref savedPath1st);
                if (isSucceeded && !string.IsNullOrEmpty(savedPath1st))
                {
                    this.SaveRecordThumbnail(savedPath1st);
                }
            }

            if (!isSucceeded)
            {
                DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME",
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return isSucceeded;
        }

        /// <summary>
        /// 最新の編集履歴をコンフィグファイルに保持する
        /// </summary>
        /// <returns>True : 成功 False : エラー</returns>
        public bool SaveModel()
        {
            // Unlike SaveLastModel, the version, BGM snapshot and end position are passed to the
            // model explicitly.
            var isSucceeded = true;

            String savedPath1st = string.Empty;
            String versionNo = this.GetVersionString();
            List<CAudioItemData> bgmList = this.CreeateBGMList();

            if (this.Model != null)
            {
                this.PrepareSave();
                isSucceeded = Model.SaveModel(versionNo, bgmList, EndPosValue, ref savedPath1st);
            }

            if (isSucceeded && !string.IsNullOrEmpty(savedPath1st))
            {
                this.SaveRecordThumbnail(savedPath1st);
            } 
            else if (!isSucceeded) 
            {
                DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME",
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return isSucceeded;
        }

        /// <summary>
        /// Reapplies the record's style, timing, time-lapse duration, Ken Burns state, BGM fit
        /// values and video volume. Restore_Executed calls it while AllowUpdateTimeline is false,
        /// so setters that would rebuild the timeline return early.
        /// </summary>
        public unsafe bool RestoreFromModel()
        {
            eTransitionStyle transition = Model.GetTransitonStyle();
            eTimeSetting curSetting = Model.GetTimeSetting();

            // トランジションの復帰
            this.IndexOfStyleCombo = (int)transition;

            // 通常再生時間/BGM再生時間の復帰
            this.IsCheckedNormalPlay = true;
            // The style is restored first because OnChangeTimeSetting, reached through
            // IndexOfNormalPlaybackCombo below, reads CurrentStyle.
            bool isCheckedAdjustBgmPlay = false;
            // Defaults to the current index, which the BGM-timed cases keep.
            int orgIndexOfNormalPlaybackCombo = this._IndexOfNormalPlaybackCombo;

            switch (curSetting)
            {
                case eTimeSetting.kFast:
                case eTimeSetting.kNormal:
                case eTimeSetting.kSlow:
                    // The three non-time-lapse settings are cast straight to the combo index,
                    // which relies on the enum values of kFast, kNormal and
                    // kSlow being 0, 1 and 2.
                    orgIndexOfNormalPlaybackCombo = (int)curSetting; break;
                // For example, a stored kRepeat3 selects index 2, which OnChangeTimeSetting maps
                // back to kRepeat3 under time-lapse.
                case eTimeSetting.kRepeat1:
                    orgIndexOfNormalPlaybackCombo = 0; break;
                case eTimeSetting.kRepeat2:
                    orgIndexOfNormalPlaybackCombo = 1; break;
                case eTimeSetting.kRepeat3:
                    orgIndexOfNormalPlaybackCombo = 2; break;
                case eTimeSetting.kRepeat5:
                    orgIndexOfNormalPlaybackCombo = 3; break;
                case eTimeSetting.kDurationAdjustBgm:
                case eTimeSetting.kRepeatAdjustBgm:
                    // For the BGM-timed settings the combo keeps its current index and only the
                    // BGM check box is restored.
                    isCheckedAdjustBgmPlay = true; break;
            }

            // 静止画のひとコマあたりの秒数の復帰
            this.CurrentTimelapseImageDuration = Model.GetTimelapseImageDuration();
            // Only 1,000,000, 2,000,000 and 5,000,000 ticks (0.1, 0.2 and 0.5 seconds) map to a
            // combo index; any other stored value leaves the previous index in place.
            if (this.CurrentTimelapseImageDuration == 1000000)
            {
                this._IndexOfTimelapseImageDurationCombo = 0;
            }
            else if (this.CurrentTimelapseImageDuration == 2000000)
            {
                this._IndexOfTimelapseImageDurationCombo = 1;
            }
            else if (this.CurrentTimelapseImageDuration == 5000000)
            {
                this._IndexOfTimelapseImageDurationCombo = 2;
            }

            // ケンバーンズ効果の復帰
            this._IsChckedKenBurns = Model.IsEnableKenburns();
            // The field is written directly so the model, which already holds the value, is not
            // told again; the notification is raised by hand.
            RaisePropertyChanged(() => this.IsChckedKenBurns);

            // BGM再生時間設定用情報の復帰
            this.UpdateAudioTotalTime();
            // The BGM total is recomputed from the restored list and sent to the model before the
            // fit values are read, in the same order UpdateTimeline uses.
            Model.SetBgmTotalDuration(AudioTotalDuration);
            long imageDuration;
            uint loopCount;
            Model.GetDurationAndLoopCountForAdjustBgm(&imageDuration, &loopCount);
            this.AdjustBgmImageDuration = imageDuration;
            this.AdjustBgmLoopCount = loopCount;

            if (isCheckedAdjustBgmPlay)
            {
                // The backing field is set without the setter so restoring the index neither
                // changes the model's time setting nor forces a timeline update before BGM timing
                // is applied.
                this._IndexOfNormalPlaybackCombo = orgIndexOfNormalPlaybackCombo;
                this.RaisePropertyChanged(() => this.IndexOfNormalPlaybackCombo);

                // Goes through the setter, which checks the fit values and switches the model to
                // BGM-fitted timing.
                this.IsCheckedAdjustBgmPlay = isCheckedAdjustBgmPlay;
            }
            else
            {
                this._IsCheckedAdjustBgmPlay = false;
                RaisePropertyChanged(() => this.IsCheckedAdjustBgmPlay);
                RaisePropertyChanged(() => this.IsCheckedNormalPlay);

                // Going through the setter here makes the model take the restored time setting.
                this.IndexOfNormalPlaybackCombo = orgIndexOfNormalPlaybackCombo;
            }

            if (transition == eTransitionStyle.kTimeLapse)
            {
                // The selector index was written through its backing field, so the view is told
                // here, only in time-lapse style.
                this.RaisePropertyChanged(() => IndexOfTimelapseImageDurationCombo);
            }
            

            // ビデオの音声情報の復帰
            this.IsVideoVolumeOn = Model.IsVideoVolumeOn();


            // Always returns true.
            return true;
        }

        /// <summary>
        /// When bSaveLatest is set, cached entries are swapped first and the current version and
        /// BGM snapshot are passed so the model can save them before loading record index;
        /// otherwise both are passed as null.
        /// </summary>
        public bool LoadModel(int index, List<String> listErrFiles, List<CAudioItemData> listLoadBGM, bool bSaveLatest)
        {
            bool isSucceeded = true;
            List<CAudioItemData> bgmList = null;
            string versionNo = null;
            string savedPath1st = string.Empty;
            
            if (bSaveLatest)
            {
                this.PrepareSave();
                versionNo = this.GetVersionString();
                bgmList = this.CreeateBGMList();
            }

            isSucceeded = Model.LoadAndSaveModel(index, listLoadBGM, listErrFiles,
                versionNo, bgmList, EndPosValue, ref savedPath1st);

            if (isSucceeded && !string.IsNullOrEmpty(savedPath1st))
            {
                this.SaveRecordThumbnail(savedPath1st);
            } 
            else if (!isSucceeded) 
            {
                DalnoLor.MiscUtility.CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME",
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
            }


            return isSucceeded;
        }

        private void PrepareSave()
        {
            // Collects each panel's original path in panel order, empty for panels without a
            // cache, and asks the model to swap cached entries back only when at least one panel
            // uses a cache.
            bool bCacheUsing = false;
            List<string> orgFilePathList = new List<string>();
            foreach (var panel in this.MyView.PanelList)
            {
                string orgFilePath = panel.GetOrgFilePathOfCache();
                orgFilePathList.Add(orgFilePath);

                if (panel.IsCacheFileUsing())
                    bCacheUsing = true;
            }

            if (bCacheUsing)
            {
                Model.ReplaceCachedStoryboardToOriginal(orgFilePathList, false);
            }
        }

        private void SaveRecordThumbnail(String savePath)
        {
            // With no panels the old thumbnail file is left untouched.
            if (this.MyView.PanelList.Count == 0)
                return;

            // 忘れず古いものを削除する
            File.Delete(savePath);
            // The old file is deleted first, so a text clip in first place leaves no thumbnail at
            // all; File.Delete does not throw when the file is already absent.
            StoryboardPanel firstPanel = this.MyView.PanelList[0];
            eMediaType mediaType = firstPanel.GetMediaType();
            if (mediaType == eMediaType.kMovieType || mediaType == eMediaType.kImageType)
            {
                if (firstPanel.GetThumbnails().Count > 0)
                {
                    using (FileStream fs = new FileStream(savePath, FileMode.Create))
                    {
                        // The cast assumes the first thumbnail of a movie or image panel is a
                        // BitmapImage; only text clips use a plain BitmapSource.
                        BitmapImage bitmap = (BitmapImage)firstPanel.GetThumbnails()[0];
                        // The thumbnail is written as an uncompressed BMP.
                        BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        encoder.Save(fs);
                        fs.Close();
                    }
                }
            }
        }

        private void ExecuteSort(bool bAscending)
        {
            // Playback is stopped and reset, the model sorts and returns the new GUID order, and
            // MainWindow reorders its panels to match; the timeline is not rebuilt here.
            this.ForceStopAnyPlaying();

            List<Guid> sortedGuidList = this.Model.SortStoryBoardObject(bAscending);
        
            this.MyView.SortStoryboardPanel(sortedGuidList);
        }

        private void PrepareExport()
        {
            // Each panel's original path is collected in panel order, empty for panels without a
            // cache.
            List<string> mediaPathList = new List<string>();
            foreach (var panel in this.MyView.PanelList)
            {
                string orgFilePath = panel.GetOrgFilePathOfCache();
                mediaPathList.Add(orgFilePath);
            }

            // Export always swaps cached entries back to their originals with true as the second
            // argument, while PrepareSave passes false and does so only when some panel uses a
            // cache file.
            Model.ReplaceCachedStoryboardToOriginal(mediaPathList, true);
        }

        #endregion 履歴




#region モデルとの同期

        /// <summary>
        /// Static, so it is shared by all instances; AddOneFile clears it after showing the
        /// dynamic-range notice.
        /// </summary>
        private static bool isShowConfirm_ImageIsDynamicRangeEditable = true;
#endregion
    }
}
