/*
 * Code for the restore settings dialog. Its view model owns the RestoreItem collection shown in
 * the list, and this code keeps the Restore and Delete enabled flags in step with the selection
 * and the selected row's lock state. Restore and Cancel close the dialog with true or false as the
 * result, and Delete removes the selected entry through the view model.
 */
namespace DalnoLor.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using DalnoLor;
    using DalnoLor.ViewModel;

    using telviTo;       // NME用

    /// <summary>
    /// RestoreSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class RestoreSettingWindow : Window
    {
        // ViewModel
        private CNorbelioRestoreSettingWindowViewModel ViewModel;

        public RestoreSettingWindow()
        {
            InitializeComponent();

            ViewModel = new CNorbelioRestoreSettingWindowViewModel(this);
            this.DataContext = ViewModel;

            InitializeStrings();
            // The list binds to the view model's collection, not to the window's DataContext.
            listRestoreSettings.DataContext = ViewModel.restoreCollection;

            // NME：ダイアログ使用回数
            App.IfasNMEALogWrapper.GLogCountUp(NmeDialogCount.DIALOG_RESTORE, "", 1);    // 復元ダイアログ
        }

        private void InitializeStrings()
        {
            string txt = ViewModel.GetString("IDS_DIALOG_RESTORATION_GUIDANCE");
            // The guidance string is formatted with the maximum setting count as its only
            // argument.
            txtblockWarning.Text = string.Format(txt, ViewModel.MaxSettingNum);
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.DeleteInfo(selectedIndex());
        }

        private void buttonRestore_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Each list item's DataContext is the RestoreItem it shows, so the row can restyle itself.
        /// </summary>
        private void listBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            ((sender as ListBoxItem).DataContext as RestoreItem).OnSelected();
        }

        private void listBoxItem_Unselected(object sender, RoutedEventArgs e)
        {
            ((sender as ListBoxItem).DataContext as RestoreItem).OnUnselected();
        }

        // 選択されているIndexを返す
        public int selectedIndex()
        {
            return (listRestoreSettings.SelectedIndex);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (listRestoreSettings.HasItems == true)
            {
                RestoreItem firstItem = listRestoreSettings.Items[0] as RestoreItem;
                // Selecting here raises SelectionChanged, which sets both button flags from the
                // first row.
                listRestoreSettings.SelectedItem = firstItem;
            }
        }

        private void listRestoreSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;

            // 未選択なら全てのフラグをOff
            if (list.SelectedIndex == -1)
            {
                ViewModel.IsEnableRestore = false;
                ViewModel.IsEnableDelete = false;
                return;
            }

            // 選択されたアイテムに従ってボタンの有効化状態を切り替え
            ViewModel.IsEnableRestore = true;

            RestoreItem item = list.SelectedItem as RestoreItem;
            if (item != null)
            {
                // Locked rows cannot be deleted, but Restore stays enabled either way.
                ViewModel.IsEnableDelete = !(item.IsLock);
            }
        }

        /// <summary>
        /// A row calls this from its Loaded handler, after its lock check box has been set from the
        /// saved entry.
        /// </summary>
        public void OnUpdateDeleteButtonState()
        {
            // 選択されているアイテムから削除許可状態を切り替え
            int idx = listRestoreSettings.SelectedIndex;
            if (idx != -1)
            {
                // Looks the row up by list position in the view model's collection.
                RestoreItem item = ViewModel.restoreCollection[idx];
                if (item != null)
                {
                    ViewModel.IsEnableDelete = !(item.IsLock);
                }
            }
        }

        public void OnChangedItemLockState(int changeIndex)
        {
            // 選択されているアイテムから削除許可状態を切り替え
            int idx = listRestoreSettings.SelectedIndex;
            // Lock changes on unselected rows are ignored, because Delete reflects only the
            // selected row.
            if ((idx != -1) && (idx == changeIndex))
            {
                RestoreItem item = ViewModel.restoreCollection[idx];
                if (item != null)
                {
                    ViewModel.IsEnableDelete = !(item.IsLock);
                }
            }
        }

        private void listRestoreSettings_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallows every key pressed in the list, so the keyboard cannot change the selection.
            e.Handled = true;
        }
    }
}
