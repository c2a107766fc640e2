
/*
 * Backs the restore settings dialog. The constructor fills restoreCollection with one RestoreItem
 * per restore record the model counts, giving each its position and the window. DeleteInfo removes
 * a record in the model first and, only on success, drops the row and renumbers the rest, so each
 * item's index again equals its position. This class never sets the two button-enable flags.
 */
using DalnoLor.View;

namespace DalnoLor.ViewModel
{
	/// <summary>
	///  再起動情報設定ダイアログのビューモデルクラス 
	/// </summary>
	class CNorbelioRestoreSettingWindowViewModel : CNorbelioViewModelBase
	{
		private RestoreSettingWindow MyView;

		public RestoreItemCollection restoreCollection;

		/// <summary>
		/// 「削除」ボタンの有効、無効を判定
		/// </summary>
		private bool _IsEnableDelete;
		public bool IsEnableDelete
		{
			get { return this._IsEnableDelete; }
			set
			{
				this._IsEnableDelete = value;

				this.RaisePropertyChanged(() => this.IsEnableDelete);
			}
		}

		/// <summary>
		/// 「リストア」ボタンの有効、無効を判定
		/// </summary>
		private bool _IsEnableRestore;
		public bool IsEnableRestore
		{
			get { return this._IsEnableRestore; }
			set
			{
				this._IsEnableRestore = value;

				this.RaisePropertyChanged(() => this.IsEnableRestore);
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="restoreWindow">再起動情報ウィンドウ</param>
		public CNorbelioRestoreSettingWindowViewModel(RestoreSettingWindow restoreWindow)
		{
			this.MyView = restoreWindow;

			this.restoreCollection = new RestoreItemCollection();

			// 再起動情報設定リストを作る
			long restoreInfoCount = this.Model.GetRestoreInfoCount();
			// The count is cast to int; for 3 records the items get indices 0, 1 and 2.
			for (int i = 0; i < (int)restoreInfoCount; i++)
			{
				RestoreItem item = new RestoreItem(i, this.MyView);

				// コレクションに追加
				this.restoreCollection.Add(item);
			}
		}

		/// <summary>
		/// 指定されたインデックスの再起動情報の削除
		/// </summary>
		/// <param name="index">再起動情報index</param>
		/// <returns>処理結果true:成功 false:失敗</returns>
		public bool DeleteInfo(int index)
		{
			bool ret = Model.DeleteRestoreInfo(index);
			if (ret)
			{
				// コレクションから取り除く
				this.restoreCollection.RemoveAt(index);

				// インデックス再設定
				int setIndex = 0;
				// Example: deleting index 1 of 3 leaves two rows, which are passed 0 and 1, so
				// indices stay contiguous for the next delete.
				foreach (RestoreItem vm in restoreCollection)
				{
					vm.Repair(setIndex);
					setIndex++;
				}
			}

			return ret;
		}

		/// <summary>
		/// 最大再表示数を設定
		/// </summary>
		public int MaxSettingNum => 10;
	}
}
