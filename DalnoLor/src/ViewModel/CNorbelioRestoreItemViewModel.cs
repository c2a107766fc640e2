/*
 * Backs one row of the restore list. Its index selects which restore record the model supplies,
 * and LoadData copies that record's date, duration, output path and lock state into bindable
 * properties and returns its thumbnail. The index also decides whether the separator for the row
 * shows. CanLock and ChangeLockData pass lock requests to the model for the same index. The text
 * properties stay null until LoadData runs.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;

using DalnoLor.MiscUtility;

namespace DalnoLor.ViewModel
{
	/// <summary>
	/// _m_restoreItem.xaml 中の UC_RestoreItem のビューモデルクラス 
	/// </summary>
	class CNorbelioRestoreItemViewModel : CNorbelioViewModelBase
	{
		/// <summary>
		/// 再起動情報index deleteした時に再描画に使用
		/// </summary>
		private int _RestoreIndex;
		/// <summary>
		/// Each set of the index, including renumbering after a delete, recomputes the separator:
		/// row 0 hides it and every other row shows it.
		/// </summary>
		public int RestoreIndex
		{
			get { return _RestoreIndex; }
			set
			{
				_RestoreIndex = value;

				if(_RestoreIndex == 0)
				{
					// 0番目の区切り線を非表示にする
					SeparatorVisibility = System.Windows.Visibility.Hidden;
				}
				else
				{
					// 0番目以外の区切り線を表示する
					SeparatorVisibility = System.Windows.Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// ロック状態
		/// </summary>
		private bool _LockData = false;
		/// <summary>
		/// Unlike the other properties it raises no change notification; only LoadData and
		/// ChangeLockData set it.
		/// </summary>
		public bool IsLockData
		{
			get{ return _LockData; }
			private set
			{
				_LockData = value;
			}
		}

		/// <summary>
		/// IsSelectedの値
		/// </summary>
		private bool _IsSelected = false;
		/// <summary>
		/// Notifies on every set, even when the value is unchanged.
		/// </summary>
		public bool IsSelected
		{
			get { return _IsSelected; }
			set
			{
				_IsSelected = value;

				//コレクションのプロパティ更新する用
				this.RaisePropertyChanged(() => IsSelected);
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="index">再起動情報index</param>
		public CNorbelioRestoreItemViewModel(int index)
		{
			this.RestoreIndex = index;
		}

		/// <summary>
		/// 再起動情報の作成日バインディングデータ
		/// </summary>
		private string _DispCreateDateText;
		public string DispCreateDateText
		{
			get { return this._DispCreateDateText; }
			set
			{
				this._DispCreateDateText = value;

				this.RaisePropertyChanged(() => this.DispCreateDateText);
			}
		}

		/// <summary>
		/// 再起動情報の再生時間バインディングデータ
		/// </summary>
		private string _DispPlayTimeText;
		public string DispPlayTimeText
		{
			get { return this._DispPlayTimeText; }
			set
			{
				this._DispPlayTimeText = value;

				this.RaisePropertyChanged(() => this.DispPlayTimeText);
			}
		}

		/// <summary>
		/// 再起動情報の出力先テキストバインディングデータ
		/// (再生時間の下に表示されている文字列)
		/// </summary>
		private string _DispOutputPathText;
		public string DispOutputPathText
		{
			get { return this._DispOutputPathText; }
			set
			{
				this._DispOutputPathText = value;

				this.RaisePropertyChanged(() => this.DispOutputPathText);
			}
		}

		/// <summary>
		/// セパレータのVisibilityバインディングデータ
		/// (0番目の再起動情報にはセパレータを表示しない時用)
		/// </summary>
		private Visibility _SeparatorVisibility = System.Windows.Visibility.Visible;
		public Visibility SeparatorVisibility
		{
			get { return this._SeparatorVisibility; }
			set
			{
				this._SeparatorVisibility = value;

				this.RaisePropertyChanged(() => this.SeparatorVisibility);
			}
		}

		/// <summary>
		/// 総再生時間・サムネール画像間の"►"を表示するかを判定するためのプロパティ
		/// <para>通常再起動情報の場合は総再生時間上部に"►"を表示(true)、
		/// エクスポートを一時停止した再起動情報の場合は総再生時間下部に"►"を表示(false)する</para>
		/// </summary>
		private Visibility _IconVisibility = System.Windows.Visibility.Visible;
		public Visibility IconVisibility
		{
			get { return this._IconVisibility; }
			set
			{
				this._IconVisibility = value;

				this.RaisePropertyChanged(() => this.IconVisibility);
			}
		}

		/// <summary>
		/// データ読み込み (xaml プロパティ設定)
		/// </summary>
		/// <returns>サムネール画像</returns>
		public BitmapSource LoadData()
		{
			BitmapSource retData = null;

			// A null record leaves every property untouched, and LoadData then returns null.
			var data = Model.GetRestoreData(this.RestoreIndex);
			if (data != null)
			{
				this.IsLockData = data.lockData;
				this.DispCreateDateText = data.creationDate;
				// The resource string is used as a format whose first argument is the play time
				// converted to text.
				string formatString = GetString("IDS_DIALOG_RESTORATION_DURATION");
				this.DispPlayTimeText = string.Format(formatString, CNorbelioMiscUtil.PosValueToText(data.playTime, true));
				// A non-empty output path hides the icon and shows the path; an empty one shows
				// the icon and the pause label instead.
				if (data.outputPath != string.Empty)
				{
					this.IconVisibility = System.Windows.Visibility.Hidden;
					this.DispOutputPathText = data.outputPath;
				}
				else
				{
					this.IconVisibility = System.Windows.Visibility.Visible;
					this.DispOutputPathText = GetString("IDS_DIALOG_RESTORATION_PAUSE");
				}

				// サムネールファイルがあれば、ファイルから画像取得、それ以外はByteArrayから画像取得
				if (!string.IsNullOrEmpty(data.savedThumbnailFilePath))
				{
					// Read access with Read, Write and Delete sharing lets the open succeed even
					// while other handles have the file open for writing or deleting.
					using (Stream myFileStream = new FileStream(
																	data.savedThumbnailFilePath,
																	FileMode.Open,
																	FileAccess.Read,
																	FileShare.Read | FileShare.Write | FileShare.Delete)
							)
					{
						var imgSource = BitmapDecoder.Create(myFileStream,
																BitmapCreateOptions.None,
																BitmapCacheOption.Default);
						// Copying the first frame into a WriteableBitmap inside the using block
						// reads the pixels before the stream closes, so the returned image no
						// longer depends on the file.
						retData = new WriteableBitmap(imgSource.Frames[0]);
					}
				}
				else if (data.thumbnail == IntPtr.Zero)
				{
					// With no thumbnail file and no thumbnail pointer, a 90 by 51 bitmap in the
					// record's colour is used.
					retData = CNorbelioMiscUtil.MakeSolidColorBitmap(
																data.colorThumb,
																90,
																51);
				}
				else
				{
					// Otherwise the image is built from the unmanaged thumbnail pointer, using the
					// record's byte size and dimensions.
					retData = CNorbelioMiscUtil.MakeThumnailImage(
																data.thumbnail,
																data.thumbSize,
																data.thumbWidth,
																data.thumbHeight);
				}
			}

			return retData;
		}

		/// <summary>
		/// ロック設定、または解除が可能かどうかのチェック
		/// </summary>
		/// <returns>可 : true, 不可 : false</returns>
		public bool CanLock()
		{
			return Model.CanLockData(RestoreIndex);
		}

		/// <summary>
		/// ロック設定、または解除
		/// </summary>
		/// <param name="doLock">true : ロック設定, false : ロック解除</param>
		public bool ChangeLockData(bool doLock)
		{
			// The local lock flag changes only when the model reports success, and the model's
			// result is returned either way.
			bool ret = Model.ChangeLockData(RestoreIndex, doLock);
			if(ret)
			{
				this.IsLockData = doLock;
			}

			return ret;
		}
	}
}
