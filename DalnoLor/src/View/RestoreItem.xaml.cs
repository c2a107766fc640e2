/*
 * One row of the restore list. It loads its saved entry through a per-index view model and shows a
 * thumbnail, an output path and a lock check box. Lock changes are checked against the view
 * model's limit and then reported to the owning RestoreSettingWindow, which decides whether Delete
 * may be enabled. The parent's list box calls OnSelected and OnUnselected to swap the text colours
 * and the icon.
 */
namespace DalnoLor.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using DalnoLor.MiscUtility;
    using DalnoLor.ViewModel;

    /// <summary>
    /// RestoreItem.xaml の相互作用ロジック
    /// </summary>
    public partial class RestoreItem : UserControl
    {
        /// <summary>
        /// These brushes and images are static, so every row shares one instance of each.
        /// </summary>
        private static SolidColorBrush SelectedTextBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x20, 0x20, 0x20));
        private static SolidColorBrush UnselectedTextBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xCC, 0xCC, 0xCC));
        private static BitmapImage SelectedImage = new BitmapImage(new Uri(@"..\GraphicParts\RES31.png", UriKind.Relative));
        private static BitmapImage UnselectedImage = new BitmapImage(new Uri(@"..\GraphicParts\RES32.png", UriKind.Relative));

        private CNorbelioRestoreItemViewModel ViewModel;
        private RestoreSettingWindow ParentWindow;

        public RestoreItem(int index, RestoreSettingWindow parent)
        {
            InitializeComponent();

            ViewModel = new CNorbelioRestoreItemViewModel(index);
            this.DataContext = ViewModel;

            ParentWindow = parent;
        }

        /// <summary>
        /// Reads the check box rather than the view model, and an indeterminate (null) state counts
        /// as unlocked.
        /// </summary>
        public bool IsLock
        {
            get
            {
                bool? rc = chkLockData.IsChecked;
                return ((rc.HasValue) && (rc.Value == true));
            }
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            BitmapSource bs = ViewModel.LoadData();
            // Setting IsChecked here raises Checked or Unchecked, and those handlers return at
            // once because the model already agrees.
            chkLockData.IsChecked = ViewModel.IsLockData;

            // サムネイルによる背景のアップデート
            if (bs != null)
            {
                ImageBrush new_ib = new ImageBrush(bs);

                double tgt_w = 0;
                double tgt_h = 0;
                // The canvas's current size is passed to the helper as the bound, and the canvas
                // is then resized to the returned size.
                CNorbelioMiscUtil.CalcKeepAspectShrinkedImageSize(cvsThumbnail.Width, cvsThumbnail.Height, bs.Width, bs.Height, ref tgt_w, ref tgt_h);
                cvsThumbnail.Background = new_ib;
                cvsThumbnail.Width = tgt_w;
                cvsThumbnail.Height = tgt_h;
            }

            // 出力先パス名
            txtOutputPath.PathText = ViewModel.DispOutputPathText;

            // アイコン列の幅
            if (ViewModel.IconVisibility == System.Windows.Visibility.Hidden)
            {
                // Zero pixels collapses the icon column, while Auto lets it fit the icon.
                grdOutputBady.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
            }
            else
            {
                grdOutputBady.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
            }

            // 選択中のアイテムなら削除ボタンの状態を更新
            if (ViewModel.RestoreIndex == ParentWindow.selectedIndex())
            {
                ParentWindow.OnUpdateDeleteButtonState();
            }
        }

        private void chkbLock_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsLockData == true)
            {
                return;
            }

            if (ViewModel.CanLock() == false)
            {
                CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_RESTORATION_MAX_SETTINGS",
                                        "IDS_DIALOG_RESTORATION_TITLE",
                                        MessageBoxButton.OK, MessageBoxImage.Error);
                // Reverts the check box, and the Unchecked event this raises does nothing because
                // the model is still unlocked.
                chkLockData.IsChecked = ViewModel.IsLockData;
                return;
            }
            ViewModel.ChangeLockData(true);

            // The parent acts on this only if this row is the selected one.
            ParentWindow.OnChangedItemLockState(ViewModel.RestoreIndex);
        }

        private void chkbLock_UnChecked(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsLockData == false)
            {
                return;
            }

            ViewModel.ChangeLockData(false);

            ParentWindow.OnChangedItemLockState(ViewModel.RestoreIndex);
        }

        public void OnSelected()
        {
            txtCreateDate.Foreground = SelectedTextBrush;
            txtPlayTime.Foreground = SelectedTextBrush;
            txtOutputPath.Foreground = SelectedTextBrush;

            imgIcon.Source = SelectedImage;

            ViewModel.IsSelected = true;
        }
        public void OnUnselected()
        {
            txtCreateDate.Foreground = UnselectedTextBrush;
            txtPlayTime.Foreground = UnselectedTextBrush;
            txtOutputPath.Foreground = UnselectedTextBrush;

            imgIcon.Source = UnselectedImage;
            ViewModel.IsSelected = false;
        }

        public void Repair(int index)
        {
            // Only the view model's index changes, and the displayed data is not reloaded.
            ViewModel.RestoreIndex = index;
        }
    }
}
