/*
 * Wraps one storyboard item in a user control whose state lives in a private view model that also
 * serves as its DataContext. The constructor fills that view model in a fixed order. MainWindow
 * and the main view model then read and change the panel only through the small getter and setter
 * methods. Mouse handlers report clicks to the owning MainWindow and start a move drag. The trim
 * and text-edit buttons open modal dialogs and, on OK, ask the main view model to rebuild the
 * timeline before refreshing the panel's own duration display.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalnoLor.MiscUtility;
using DalnoLor.ViewModel;
using moviecreatormodel;

namespace DalnoLor.View
{
    /// <summary>
    /// One item of the storyboard: its thumbnail, name and length; trim for a movie, text edit for
    /// a text clip or an image.
    /// </summary>
    public partial class StoryboardPanel : UserControl
    {
        /// <summary>
        /// Holds all of the panel's state; the public accessor methods below only pass values
        /// through to it.
        /// </summary>
        private readonly CNorbelioStoryboardPanelViewModel ViewModel;
        /// <summary>
        /// Window-relative position of the last left press, used by UserControl_MouseMove as the
        /// origin for the drag threshold test.
        /// </summary>
        private Point dragStart;

        public StoryboardPanel(Guid guid, eMediaType mediaType, List<ImageSource> thumbnails, string filePath, eTextClipKind textClipKind,
            string dispText, bool isSpecifiedFontUsing, string orgFilePathOfCache)
        {
            InitializeComponent();
            ViewModel = new CNorbelioStoryboardPanelViewModel();
            ViewModel.PanelGuid = guid;
            ViewModel.MediaType = mediaType;
            ViewModel.TextClipKind = textClipKind;
            ViewModel.OrgFilePathOfCache = orgFilePathOfCache;
            // A non-empty original path marks the panel as cache-backed: FileFullPath then names
            // the cache file and OrgFilePathOfCache the file the user added.
            ViewModel.IsCacheFileUsing = !string.IsNullOrEmpty(orgFilePathOfCache);
            ViewModel.FileFullPath = filePath;
            ViewModel.DispEditedText = dispText;
            ViewModel.InitializeVisiblity();
            SetThumbnails(thumbnails);
            ViewModel.SetDispDuration();
            ViewModel.CheckIsTrimmed();
            IsSpecifiedFontUsing = isSpecifiedFontUsing;
            // DataContext is assigned last, after every view model field and the thumbnails are in
            // place, so bindings first evaluate against a complete view model.
            DataContext = ViewModel;
        }

        public bool IsSpecifiedFontUsing { get; set; }

        public bool IsSelected
        {
            get { return ViewModel.IsSelected; }
            set { ViewModel.IsSelected = value; }
        }

        public Guid GetGuid() { return ViewModel.PanelGuid; }
        public eMediaType GetMediaType() { return ViewModel.MediaType; }
        public List<ImageSource> GetThumbnails() { return ViewModel.GetThumbnails(); }
        public string GetFilePath() { return ViewModel.FileFullPath; }
        public eTextClipKind GetTextClipKind() { return ViewModel.TextClipKind; }
        public string GetDispText() { return ViewModel.DispEditedText; }
        public string GetOrgFilePathOfCache() { return ViewModel.OrgFilePathOfCache; }
        public bool IsCacheFileUsing() { return ViewModel.IsCacheFileUsing; }
        public eTextDispRange GetImageTextRange() { return ViewModel.ImageTextRange; }
        public void SetImageTextRange(eTextDispRange range) { ViewModel.ImageTextRange = range; }
        public long GetImageTextDuration() { return ViewModel.ImageTextDuration; }
        public void SetImageTextDuration(long duration) { ViewModel.ImageTextDuration = duration; }
        public void SetPlayingState(bool isPlaying) { ViewModel.IsPlayingPanel = isPlaying; }

        public void SetThumbnails(List<ImageSource> thumbnails)
        {
            ViewModel.SetThumbnails(thumbnails);
            // Only the first thumbnail is shown in the image control; an empty list clears it.
            imgThumbnail.Source = (thumbnails.Count > 0) ? thumbnails[0] : null;
        }

        private MainWindow ParentMainWindow
        {
            // Looked up on each use and null when the panel is not hosted in a MainWindow.
            get { return Window.GetWindow(this) as MainWindow; }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.IsMouseoverNow = true;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.IsMouseoverNow = false;
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(null);
            // Selection is left to MainWindow, which is told whether Ctrl was held during the
            // press.
            ParentMainWindow?.OnPanelClicked(this, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
        }

        /// <summary>
        /// Dragging the panel moves it in the storyboard (MainWindow takes the drop).
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Distance from the press point in window coordinates, so moving the whole window does
            // not count as a drag.
            Vector moved = e.GetPosition(null) - dragStart;
            // A drag starts only while the left button is down, the pointer has passed the system
            // drag threshold on either axis, and the move did not begin on a Button, so presses on
            // the trim and edit buttons stay clicks.
            if (e.LeftButton == MouseButtonState.Pressed
                && (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
                && !(e.OriginalSource is Button))
            {
                // The panel itself is the payload, stored under its own type as the format;
                // DoDragDrop does not return until the drop or cancel ends.
                DragDrop.DoDragDrop(this, new DataObject(typeof(StoryboardPanel), this), DragDropEffects.Move);
            }
        }

        private void btnTrim_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = ParentMainWindow;
            TrimWindow trimWindow = new TrimWindow();
            trimWindow.Owner = main;
            trimWindow.PrepareTrim(GetGuid(), GetFilePath(), GetThumbnails());
            // On OK the new in and out points go to the model through the main view model, which
            // rebuilds the timeline; the displayed duration and trimmed flag are refreshed
            // afterwards so they reflect the new trim.
            if (trimWindow.ShowDialog() == true)
            {
                main.ViewModel.SetNewTrimInOut(GetGuid(), trimWindow.TrimmedInPos, trimWindow.TrimmedOutPos);
                ViewModel.SetDispDuration();
                ViewModel.CheckIsTrimmed();
            }
        }

        /// <summary>
        /// Edits the text of the item; a text clip takes its new background colour.
        /// </summary>
        private void btnEditText_Click(object sender, RoutedEventArgs e)
        {
            EditText();
        }

        public void EditText()
        {
            MainWindow main = ParentMainWindow;
            TextSetWindow textWindow = new TextSetWindow(main);
            // Only text clips pass their own kind; movies and images are edited as kOtherClip.
            eTextClipKind kind = (GetMediaType() == eMediaType.kTextClip) ? GetTextClipKind() : eTextClipKind.kOtherClip;
            textWindow.PrepareModifyText(this, GetFilePath(), kind);
            if (textWindow.ShowDialog() == true)
            {
                ViewModel.DispEditedText = textWindow.GetNewTextInfo().strText;
                if (GetMediaType() == eMediaType.kTextClip)
                {
                    // A text clip's thumbnail is replaced by a 90 by 51 solid swatch of the new
                    // background colour, the same size the main view model builds when the clip is
                    // created.
                    SetThumbnails(new List<ImageSource> { CNorbelioMiscUtil.MakeSolidColorBitmap(textWindow.GetNewBgColor(), 90, 51) });
                }
                // The timeline end is recomputed but the playhead is left in place, and only then
                // is this panel's displayed duration refreshed.
                main.ViewModel.UpdateTimeline(updateEndPos: true, updateCurrentPos: false);
                ViewModel.SetDispDuration();
            }
        }
    }
}
