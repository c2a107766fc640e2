/*
 * Code-behind of the editor window, which keeps PanelList and panelHost's children in the order of
 * the model's storyboard. Every edit first changes the model through the view model, then mirrors
 * the change in both lists at the same index. Afterwards OnStoryboardChanged refreshes the title
 * and ending flags and the timeline. Window_Loaded hands the preview host's handles to the view
 * model, restores slideshow settings when asked, and builds panels from the config. The members
 * the view model calls let it disable the window, show add progress, and restore, sort or prune
 * the panels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using DalnoLor.MiscUtility;
using DalnoLor.ViewModel;
using moviecreatormodel;

namespace DalnoLor.View
{
    /// <summary>
    /// The movie editor: the storyboard, the timeline preview, style and timing, and the music.
    /// </summary>
    public partial class MainWindow : Window, IEventListenable
    {
        /// <summary>
        /// Read once in Window_Loaded to decide whether slideshow settings are restored.
        /// </summary>
        private readonly bool isLaunchedFromSlideshow;
        /// <summary>
        /// At most one progress window is open; OnStartedAddProcess closes any earlier one.
        /// </summary>
        private ProcessingStatusWindow processingWindow;

        public MainWindow(bool bLaunchedFromSlideshow)
        {
            InitializeComponent();
            isLaunchedFromSlideshow = bLaunchedFromSlideshow;
            PanelList = new List<StoryboardPanel>();
            // The view model gets this window so it can call the members below; DataContext and
            // the ItemsSource are set only after it exists.
            ViewModel = new CNorbelioMainWindowViewModel(this);
            DataContext = ViewModel;
            listBoxAudios.ItemsSource = ViewModel.audioCollection;
            cmbbStyle.SelectionChanged += cmbbStyle_SelectionChanged;
            // The time-lapse combo writes its index straight into the view model, with no extra
            // handling.
            cmbbTimelapseImageDuration.SelectionChanged += (sender, args) => ViewModel.IndexOfTimelapseImageDurationCombo = cmbbTimelapseImageDuration.SelectedIndex;
            // Subscribed last, so nothing the constructor sets reaches ViewModel_PropertyChanged.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public CNorbelioMainWindowViewModel ViewModel { get; private set; }

        /// <summary>
        /// The user's style change also takes the playback time of the style's kind (time-lapse or not)
        /// and lays the timeline out again once, by giving the playback-time combo its index anew. A style
        /// the model already has (a restore showing it) changes nothing more.
        /// </summary>
        private void cmbbStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Compared before IndexOfStyleCombo is set. If that set raises PropertyChanged,
            // ViewModel_PropertyChanged selects the model's style and this handler runs again, now
            // with equal indexes, so it does nothing more.
            bool byUser = cmbbStyle.SelectedIndex != (int)App.GetAbsoluteModel().GetTransitonStyle();
            ViewModel.IndexOfStyleCombo = cmbbStyle.SelectedIndex;
            if (byUser)
            {
                // Setting -1 with updates off and then the old index with updates on makes the
                // setter see a real change, so the timeline is laid out only once, e.g. 2 → -1 (no
                // layout) → 2 (one layout).
                int index = ViewModel.IndexOfNormalPlaybackCombo;
                bool oldAllowUpdate = ViewModel.AllowUpdateTimeline;
                ViewModel.AllowUpdateTimeline = false;
                ViewModel.IndexOfNormalPlaybackCombo = -1;
                ViewModel.AllowUpdateTimeline = oldAllowUpdate;
                ViewModel.IndexOfNormalPlaybackCombo = index;
            }
        }

        /// <summary>The storyboard's panels, in the storyboard's order.</summary>
        public List<StoryboardPanel> PanelList { get; private set; }

        /// <summary>
        /// The style and time-lapse combos show what the model restores (their indexes are the model's values).
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CQuaroNex model = App.GetAbsoluteModel();
            if (e.PropertyName == "IndexOfStyleCombo")
            {
                cmbbStyle.SelectedIndex = (int)model.GetTransitonStyle();
            }
            else if (e.PropertyName == "IndexOfTimelapseImageDurationCombo")
            {
                // The model's time-lapse durations in combo order, e.g. 2000000 selects index 1; a
                // value not in the list leaves the selection as it is.
                int[] durations = { 1000000, 2000000, 5000000 };
                int index = Array.IndexOf(durations, model.GetTimelapseImageDuration());
                if (index >= 0)
                {
                    cmbbTimelapseImageDuration.SelectedIndex = index;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window and forms-host handles exist only once the window is loaded, so the view
            // model is prepared here and not in the constructor.
            ViewModel.PrepareWindow(new WindowInteropHelper(this).Handle);
            // Sends the host's media and size events back to OnMediaEvent and
            // OnSizeChangedChildFormsHost.
            formsHost.ParentListenableWnd = this;
            ViewModel.PrepareScreen(formsHost.Handle, picBox.Handle);
            ViewModel.OnParentWindowLoaded();
            ViewModel.SetNewPreviewSize(picBox.Width, picBox.Height, true);
            // Rows that are already in the collection at load time get this window as their
            // parent.
            foreach (AudioItem item in ViewModel.audioCollection)
            {
                item.ParentWindow = this;
            }

            if (isLaunchedFromSlideshow)
            {
                ViewModel.LaunchMovieEditor();
                string bgmPath = string.Empty;
                // Fills bgmPath with the restored music file; an empty path means no music is
                // added.
                ViewModel.RestoreSlideShowSetting(ref bgmPath);
                if (!string.IsNullOrEmpty(bgmPath))
                {
                    AudioItem item = ViewModel.AddAudio(bgmPath);
                    if (item != null)
                    {
                        item.ParentWindow = this;
                    }
                }
            }

            bool bSourceCountIsOver = false;
            List<string> orgFilePathList = new List<string>();
            // Panels are built only when the config set up a timeline, but OnStoryboardChanged
            // runs either way.
            if (ViewModel.SetupTimelineFromConfig(false, ref bSourceCountIsOver, ref orgFilePathList))
            {
                AddPanelsOfStoryboard(orgFilePathList, ViewModel.CreateStoryBoardPanelForConfig);
            }
            OnStoryboardChanged();
        }

        /// <summary>
        /// A panel for each item of the model's storyboard; an item create gives no panel for is left out.
        /// </summary>
        private void AddPanelsOfStoryboard(List<string> orgFilePaths, Func<Guid, string, StoryboardPanel> create)
        {
            List<Guid> guids = new List<Guid>();
            ViewModel.GetStoryboardGuidList(guids);
            // Paths are matched to guids by position, e.g. with 3 guids and 2 paths the third
            // panel gets an empty path.
            for (int i = 0; i < guids.Count; i++)
            {
                StoryboardPanel panel = create(guids[i], (i < orgFilePaths.Count) ? orgFilePaths[i] : string.Empty);
                if (panel != null)
                {
                    // Each panel is appended, so the panels keep the guid order even when some
                    // guids give no panel.
                    AddPanel(panel, PanelList.Count);
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Playback is stopped before the model is saved.
            ViewModel.ForceStopAnyPlaying();
            ViewModel.StopPlayingBgm();
            ViewModel.SaveLastModel();
        }

        #region IEventListenable
        public void OnMediaEvent(int eventCode, uint errorCode)
        {
            ViewModel.OnMediaEvent(eventCode, errorCode);
        }

        public void OnSizeChangedChildFormsHost(int newWidth, int newHeight)
        {
            ViewModel.SetNewPreviewSize(newWidth, newHeight);
        }
        #endregion

        #region Members the view model calls
        public void DisableWindow()
        {
            IsEnabled = false;
        }

        public void EnableWindow()
        {
            IsEnabled = true;
        }

        /// <summary>Shows the progress of adding count items.</summary>
        public void OnStartedAddProcess(int count)
        {
            // Closes an earlier progress window first, so only one is ever open.
            OnFinishedAddProcess();
            processingWindow = new ProcessingStatusWindow();
            processingWindow.Owner = this;
            processingWindow.Denom = count;
            processingWindow.Numer = 0;
            // With a count of 0 the counter is hidden and only the window shows.
            processingWindow.CounterVisibility = (count > 0) ? Visibility.Visible : Visibility.Hidden;
            processingWindow.Show();
        }

        public void OnFinishedAddProcess()
        {
            if (processingWindow != null)
            {
                processingWindow.Close();
                processingWindow = null;
            }
        }

        public void SetPreviewVisibility(bool bVisible)
        {
            formsHost.Visibility = bVisible ? Visibility.Visible : Visibility.Hidden;
        }

        public void ResetPanelList()
        {
            PanelList.Clear();
            panelHost.Children.Clear();
        }

        /// <summary>
        /// Shows the restored storyboard; an item whose file is gone is left out.
        /// </summary>
        public void RestoreStoryboard(List<string> orgFilePaths)
        {
            // A restore replaces every panel, so the lists are cleared before they are rebuilt.
            ResetPanelList();
            AddPanelsOfStoryboard(orgFilePaths, ViewModel.CreateStoryBoardPanelForRestore);
            OnStoryboardChanged();
        }

        /// <summary>
        /// Takes the items whose files are gone off the storyboard, telling the user; true when there were any.
        /// </summary>
        public bool CheckMissingMediaFiles()
        {
            // Text clips have no file and are skipped. For a panel using a cache file the original
            // path is checked, not the cache.
            List<StoryboardPanel> missing = PanelList.Where(panel => panel.GetMediaType() != eMediaType.kTextClip
                && !File.Exists(panel.IsCacheFileUsing() ? panel.GetOrgFilePathOfCache() : panel.GetFilePath())).ToList();
            if (missing.Count == 0)
            {
                return false;
            }
            CNorbelioMiscUtil.ShowFileMissingErrorMessages(missing.Select(panel => panel.GetFilePath()).ToList());
            // RemovePanels deletes them from the model too and runs OnStoryboardChanged.
            RemovePanels(missing);
            return true;
        }

        public void DeSelectAllPanel()
        {
            foreach (StoryboardPanel panel in PanelList)
            {
                panel.IsSelected = false;
            }
        }

        public void SortStoryboardPanel(List<Guid> sortedGuidList)
        {
            // Every guid must have a panel or First throws; panels whose guid isn't listed are
            // dropped.
            List<StoryboardPanel> sorted = sortedGuidList.Select(guid => PanelList.First(panel => panel.GetGuid() == guid)).ToList();
            ResetPanelList();
            foreach (StoryboardPanel panel in sorted)
            {
                AddPanel(panel, PanelList.Count);
            }
            // Only the timeline is refreshed here; the title and ending flags are left as they
            // are.
            ViewModel.UpdateTimeline(updateEndPos: true, updateCurrentPos: false, seekToTimelineHead: true);
        }

        public bool CheckAudioValidation()
        {
            return ViewModel.CheckAudioValidation();
        }
        #endregion

        #region Storyboard
        private void AddPanel(StoryboardPanel panel, int index)
        {
            // Both collections take the same index, which keeps PanelList and the visible panels
            // in step.
            PanelList.Insert(index, panel);
            panelHost.Children.Insert(index, panel);
        }

        private void RemovePanels(List<StoryboardPanel> panels)
        {
            // The model drops the items first, then both lists drop the panels.
            ViewModel.DeleteStoryBoardObjects(panels.Select(panel => panel.GetGuid()).ToList());
            foreach (StoryboardPanel panel in panels)
            {
                PanelList.Remove(panel);
                panelHost.Children.Remove(panel);
            }
            OnStoryboardChanged();
        }

        /// <summary>
        /// After the storyboard changed: sorting, the title and ending buttons, and the timeline.
        /// </summary>
        private void OnStoryboardChanged()
        {
            ViewModel.FinishedConstructProcess();
            ViewModel.OnChangedStoryboardCount();
            // A title exists only when the first panel is a kTitleClip, and an ending only when
            // the last is a kTitleClipBgColor; an empty storyboard has neither.
            ViewModel.IsTitleExist = PanelList.Count > 0 && PanelList[0].GetTextClipKind() == eTextClipKind.kTitleClip;
            ViewModel.IsEndingExist = PanelList.Count > 0 && PanelList[PanelList.Count - 1].GetTextClipKind() == eTextClipKind.kTitleClipBgColor;
            ViewModel.UpdateTimeline(updateEndPos: true, updateCurrentPos: false, seekToTimelineHead: true);
        }

        private List<StoryboardPanel> SelectedPanels
        {
            // A new list on every read, so callers can add to or remove from PanelList while
            // looping over it.
            get { return PanelList.Where(panel => panel.IsSelected).ToList(); }
        }

        /// <summary>A click selects the panel alone, or with Ctrl adds it to the selection.</summary>
        public void OnPanelClicked(StoryboardPanel panel, bool bAddToSelection)
        {
            if (!bAddToSelection)
            {
                DeSelectAllPanel();
            }
            panel.IsSelected = true;
            // Seeks to the panel's position in the storyboard.
            ViewModel.SeekToStoryboardHead(PanelList.IndexOf(panel));
        }

        /// <summary>
        /// Adds photos and movies at the end; music files go to the music list.
        /// </summary>
        private void AddFiles(IList<string> paths)
        {
            OnStartedAddProcess(paths.Count);
            // Timeline updates are turned off while adding and restored afterwards, so
            // OnStoryboardChanged lays the timeline out once for the whole batch.
            bool oldAllowUpdate = ViewModel.AllowUpdateTimeline;
            ViewModel.AllowUpdateTimeline = false;
            for (int i = 0; i < paths.Count; i++)
            {
                // The extension is compared case-insensitively, so an upper-case extension still
                // matches.
                if (CNorbelioMainWindowViewModel.AcceptableAudioExtensions.Contains(Path.GetExtension(paths[i]), StringComparer.InvariantCultureIgnoreCase))
                {
                    AddAudioFile(paths[i]);
                }
                else
                {
                    // The result code isn't read; a null panel just means the file wasn't added.
                    eObjMngResultCode result = eObjMngResultCode.kOtherErr;
                    StoryboardPanel panel = ViewModel.AddOneFile(paths[i], ref result);
                    if (panel != null)
                    {
                        AddPanel(panel, PanelList.Count);
                    }
                }
                // The counter moves after each file, whatever its kind, e.g. the third of five
                // shows 3.
                if (processingWindow != null)
                {
                    processingWindow.Numer = i + 1;
                }
            }
            ViewModel.AllowUpdateTimeline = oldAllowUpdate;
            OnFinishedAddProcess();
            OnStoryboardChanged();
        }

        private void btnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = App.GetAbsoluteModel().GetString("IDS_DIALOG_ADD_MEDIA_FILTER");
            dialog.Multiselect = true;
            if (dialog.ShowDialog(this) == true)
            {
                AddFiles(dialog.FileNames);
            }
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // A drop that holds no files gives null and is ignored.
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths != null)
            {
                AddFiles(paths);
            }
        }

        /// <summary>
        /// A panel dropped on another takes its place.
        /// </summary>
        private void panelHost_Drop(object sender, DragEventArgs e)
        {
            // Only panel drags are handled here; a drop without a panel returns unhandled, so it
            // can still bubble on.
            StoryboardPanel dragged = e.Data.GetData(typeof(StoryboardPanel)) as StoryboardPanel;
            if (dragged == null)
            {
                return;
            }
            e.Handled = true;
            DependencyObject target = e.OriginalSource as DependencyObject;
            // Walks up the visual tree from the element under the pointer to the panel that holds
            // it.
            while (target != null && !(target is StoryboardPanel))
            {
                target = System.Windows.Media.VisualTreeHelper.GetParent(target);
            }
            int fromIndex = PanelList.IndexOf(dragged);
            // A drop outside any panel moves the panel to the end, e.g. with 5 panels to index 4.
            int toIndex = (target == null) ? PanelList.Count - 1 : PanelList.IndexOf((StoryboardPanel)target);
            if (fromIndex < 0 || fromIndex == toIndex)
            {
                return;
            }
            // After RemoveAt the later panels shift down, so inserting at toIndex leaves the
            // dragged panel at toIndex in the final list, matching the model's move.
            ViewModel.MoveStoryboardObject(fromIndex, toIndex, true);
            PanelList.RemoveAt(fromIndex);
            panelHost.Children.RemoveAt(fromIndex);
            AddPanel(dragged, toIndex);
            OnStoryboardChanged();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // SelectedPanels is a snapshot. Each copy goes right after its original, so later
            // originals have moved: with 0 and 2 selected, the copies land at 1 and then at 4.
            foreach (StoryboardPanel panel in SelectedPanels)
            {
                int destIndex = PanelList.IndexOf(panel) + 1;
                // Panels that use a cache file are copied by their own view-model method.
                StoryboardPanel copy = panel.IsCacheFileUsing()
                    ? ViewModel.CopyCachedStoryBoardObject(panel, destIndex)
                    : ViewModel.CopyStoryBoardObject(panel, destIndex);
                if (copy != null)
                {
                    AddPanel(copy, destIndex);
                }
            }
            OnStoryboardChanged();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            RemovePanels(SelectedPanels);
        }

        /// <summary>
        /// Opens the text window for a new clip of the kind and inserts it at index; an existing
        /// title or ending is edited instead.
        /// </summary>
        private void AddOrEditTextClip(eTextClipKind kind, int index, StoryboardPanel existing, CTextInfo defaultText)
        {
            // An existing clip is edited in place: nothing is inserted and OnStoryboardChanged
            // isn't run.
            if (existing != null)
            {
                existing.EditText();
                return;
            }
            TextSetWindow textWindow = new TextSetWindow(this);
            textWindow.PrepareMakeTextClip(kind, defaultText);
            if (textWindow.ShowDialog() == true)
            {
                CTextInfo textInfo = textWindow.GetNewTextInfo();
                // The font flag travels on the text info into the model, and is also set on the
                // new panel.
                textInfo.isFontSpecified = textWindow.GetIsFontSpecified();
                StoryboardPanel panel = ViewModel.InsertTextClip(index, textInfo, textWindow.GetNewBgColor(), kind);
                if (panel != null)
                {
                    panel.IsSpecifiedFontUsing = textInfo.isFontSpecified;
                    AddPanel(panel, index);
                    OnStoryboardChanged();
                }
            }
        }

        private void btnTitle_Click(object sender, RoutedEventArgs e)
        {
            // The title always goes to index 0; an existing one is edited instead.
            AddOrEditTextClip(eTextClipKind.kTitleClip, 0, ViewModel.IsTitleExist ? PanelList[0] : null, App.StoredTextInfoForTitleEnding);
        }

        private void btnEnding_Click(object sender, RoutedEventArgs e)
        {
            // The ending is appended after the last panel; an existing one is edited instead.
            AddOrEditTextClip(eTextClipKind.kTitleClipBgColor, PanelList.Count, ViewModel.IsEndingExist ? PanelList[PanelList.Count - 1] : null, App.StoredTextInfoForTitleEnding);
        }

        private void btnMessage_Click(object sender, RoutedEventArgs e)
        {
            List<StoryboardPanel> selected = SelectedPanels;
            // Goes after the last selected panel, e.g. with 1 and 3 selected at index 4; with
            // nothing selected, at the end.
            int index = (selected.Count > 0) ? PanelList.IndexOf(selected[selected.Count - 1]) + 1 : PanelList.Count;
            AddOrEditTextClip(eTextClipKind.kMessageClip, index, null, App.StoredTextInfoForMessage);
        }
        #endregion

        #region Preview and settings
        private void sliderPosition_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Read on mouse-up only, so dragging the slider seeks once and not at every step.
            ViewModel.OnChangeSliderValue(sliderPosition.Value);
        }

        /// <summary>
        /// The user picked normal playback or fitting to the music; the buttons then show what the
        /// view model took (fitting fails without images or with unsuitable music).
        /// </summary>
        private void rbPlayTime_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons are set from the view model afterwards, so a refused change to fitting
            // shows the previous choice. SetCurrentValue leaves any bindings in place.
            ViewModel.OnChangeBgmPlay(sender == rbAdjustBgmPlay);
            rbAdjustBgmPlay.SetCurrentValue(ToggleButton.IsCheckedProperty, ViewModel.IsCheckedAdjustBgmPlay);
            rbNormalPlay.SetCurrentValue(ToggleButton.IsCheckedProperty, !ViewModel.IsCheckedAdjustBgmPlay);
        }

        private void chkbKenBurns_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OnChangeKenBurnsState(chkbKenBurns.IsChecked == true);
        }

        private void chkbVolume_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OnChangeVolumeOnOffState(chkbVolume.IsChecked == true);
        }
        #endregion

        #region Music
        private void AddAudioFile(string path)
        {
            AudioItem item = ViewModel.AddAudio(path);
            if (item != null)
            {
                item.ParentWindow = this;
                // Binds the row's MaxWidth to the list's width, so a long file name can't widen
                // the list.
                Binding width = new Binding();
                width.Source = listBoxAudios;
                width.Path = new PropertyPath(FrameworkElement.ActualWidthProperty);
                item.SetBinding(FrameworkElement.MaxWidthProperty, width);
            }
        }

        private void btnAddAudio_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = App.GetAbsoluteModel().GetString("IDS_DIALOG_ADD_AUDIO_FILTER");
            dialog.Title = App.GetAbsoluteModel().GetString("IDS_DIALOG_ADD_AUDIO_TITLE");
            if (dialog.ShowDialog(this) == true)
            {
                AddAudioFile(dialog.FileName);
                // Lays the timeline out again to take in the new music.
                OnStoryboardChanged();
            }
        }
        #endregion
    }
}
