/*
 * Shows a modal message dialog whose title, text and icon come from string IDs and a
 * System.Drawing.Icon, and reports whether it was closed through OK. The constructor creates the
 * MessageWindow and sets its owner. ShowDialog turns the icon into an ImageSource, looks up both
 * strings through the application model, and makes itself the window's DataContext. It then hooks
 * SourceInitialized to remove the caption icon and the sizing entries of the system menu, and
 * blocks in the window's own ShowDialog. OkCommand leads to Close(true), and the DialogResult set
 * there is what ShowDialog returns.
 */
using System;

using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Input;

using System.Windows.Media.Imaging;

using DalnoLor.View;

namespace DalnoLor.ViewModel
{
	/// <summary>
	/// メッセージウィンドウVModelクラス
	/// </summary>
	class CNorbelioMessageWindowViewModel : CNorbelioViewModelBase
	{
		#region Windows API　呼出し関係 (引用)
		//https://stackoverflow.com/questions/849674/hiding-the-minimize-maximize-and-close-buttons-in-wpf-window-border

		[DllImport("gdi32.dll", SetLastError = true)]
		private static extern bool DeleteObject(IntPtr hObject);

		//ウィンドウスタイルをチェンジするために必要な変数

		internal const int GWL_EXSTYLE = -20;
		/// <summary>
		/// Extended style bit that gives the window a dialog frame; together with clearing both
		/// window icons, it leaves the caption without an icon.
		/// </summary>
		internal const int WS_EX_DLGMODALFRAME = 0x0001;
		internal const int SWP_NOSIZE = 0x0001;
		internal const int SWP_NOMOVE = 0x0002;
		internal const int SWP_NOZORDER = 0x0004;
		internal const int SWP_FRAMECHANGED = 0x0020;
		/// <summary>
		/// Sent with a zero icon handle in the SourceInitialized hook to clear both the small and
		/// the big window icon.
		/// </summary>
		internal const uint WM_SETICON = 0x0080;
		internal const int ICON_SMALL = 0;
		internal const int ICON_BIG = 1;
		/// <summary>
		/// System-menu command IDs passed to DeleteMenu with MF_BYCOMMAND, so each entry is matched
		/// by its command ID rather than by its position in the menu.
		/// </summary>
		internal const uint SC_SIZE = 0xF000;
		internal const uint SC_RESTORE = 0xF120;
		internal const uint SC_MINIMIZE = 0xF020;
		internal const uint SC_MAXIMIZE = 0xF030;
		internal const uint MF_BYCOMMAND = 0x00000000;

		//ウィンドウスタイルのチェンジ呼出用 Windows API
		[DllImport("user32.dll")]
		private static extern int GetWindowLong(IntPtr hwnd, int index);
		//ウィンドウスタイルのチェンジ呼出用 Windows API
		[DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);
		//ウィンドウスタイルのチェンジ呼出用 Windows API
		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter,
				int x, int y, int width, int height, uint flags);
		//アイコンのチェンジ呼出用 Windows API
		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

		//システムメニューのチェンジ呼出用 Windows API
		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		//システムメニューのチェンジ呼出用 Windows API
		[DllImport("user32.dll")]
		private static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);
		#endregion

		#region モデル用バインディングデータ
		//"次回から確認しない" チェックボックスのバインディングデータ
		private bool _isNotShowNext = false;
		/// <summary>
		/// Two-way target of the checkbox; this class only stores the value and raises the change,
		/// and nothing here reads it back.
		/// </summary>
		public bool IsNotShowNext
		{
			get { return _isNotShowNext; }
			set
			{
				_isNotShowNext = value;
				RaisePropertyChanged(() => this.IsNotShowNext);
			}
		}

		//メッセージアイコンのバインディングデータ
		private ImageSource _messageIcon;
		public ImageSource MessageIcon
		{
			get { return _messageIcon; }
			set
			{
				_messageIcon = value;
				RaisePropertyChanged(() => this.MessageIcon);
			}
		}

		//メッセージのバインディングデータ
		private string _message;
		public string Message
		{
			get { return _message; }
			set
			{
				_message = value;
				RaisePropertyChanged(() => this.Message);
			}
		}

		//メッセージタイトルのバインディングデータ
		private string _messageTitle;
		public string MessageTitle
		{
			get { return _messageTitle; }
			set
			{
				_messageTitle = value;
				RaisePropertyChanged(() => this.MessageTitle);
			}
		}
		#endregion

		#region 内部ウィンドウ

		// メッセージボックス自体のウィンドウハンドル
		private Window _dialog = new MessageWindow();

		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="OwnerWidnow">親ウィンドウ</param>
		/// <returns></returns>
		public CNorbelioMessageWindowViewModel(Window OwnerWidnow)
		{
			// The owner is fixed once at construction, so each instance belongs to a single parent
			// window.
			_dialog.Owner = OwnerWidnow;
		}

		/// <summary>
		/// ダイアログ表示要求
		/// </summary>
		/// <param name="titleID">タイトル文字列ID</param>
		/// <param name="messageID">メッセージ文字列ID</param>
		/// <param name="icon">アイコン</param>
		/// <returns>実行結果</returns>
		public virtual bool ShowDialog(string titleID, string messageID, System.Drawing.Icon icon)
		{
			// アイコンをImageSourceにして、バインディングに登録
			IntPtr iconHandle;
			// GetHbitmap creates a GDI bitmap handle that outlives the managed Bitmap, so the
			// handle is kept after the using block disposes the Bitmap and is freed by
			// DeleteObject below.
			using (System.Drawing.Bitmap iconBitmap = icon.ToBitmap())
			{
				iconHandle = iconBitmap.GetHbitmap();
			}
			// Builds the WPF image from the GDI handle with no palette, the full bitmap area and
			// default sizing; this has to happen before the handle is deleted.
			ImageSource img = Imaging.CreateBitmapSourceFromHBitmap
											(iconHandle,
											IntPtr.Zero,
											Int32Rect.Empty,
											BitmapSizeOptions.FromEmptyOptions());
			MessageIcon = img;

			// If freeing the GDI handle fails, the dialog is never shown and the call returns
			// false, the same value a dialog closed without OK gives.
			if (!DeleteObject(iconHandle))
			{
				return false;
			}

			// リソースマネージャ経由で文言をバインディングに登録
			var model = App.GetAbsoluteModel();
			// Both strings are looked up by ID through the application-wide model, so callers pass
			// resource IDs, not display text.
			var messageText = model.GetString(messageID);

			// Resource text holds a line break as the two characters backslash and n; for example
			// A\nB becomes A, a real newline, then B.
			Message = messageText.Replace(@"\n", "\n"); //スラッシュはエスケープシーケンスと解釈する為値変換が必要
			MessageTitle = model.GetString(titleID);

			// The DataContext is set after the properties are filled, so the window's bindings to
			// Message, MessageTitle, MessageIcon and OkCommand resolve against this instance.
			_dialog.DataContext = this;

			//「×」ボタンを非表示にするためのWindows API呼出し、他
			_dialog.SourceInitialized += (o, args) =>
			{
				// The hook runs once the native window exists, because WindowInteropHelper has a
				// valid handle only from then on.
				IntPtr hwnd = new WindowInteropHelper(_dialog).Handle;
				int windowStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
				// OR-ing keeps every existing extended style and only adds the dialog frame.
				SetWindowLong(hwnd, GWL_EXSTYLE, windowStyle | WS_EX_DLGMODALFRAME);
				SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
				SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
				// The zero position and size are ignored because of SWP_NOMOVE, SWP_NOSIZE and
				// SWP_NOZORDER; SWP_FRAMECHANGED makes Windows apply the new frame style.
				SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
					SWP_FRAMECHANGED | SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER);
				// Passing false returns the window's own copy of the system menu, so the deletions
				// affect only this dialog; a zero handle skips them.
				IntPtr hMenu = GetSystemMenu(hwnd, false);
				if (hMenu != IntPtr.Zero)
				{
					DeleteMenu(hMenu, SC_RESTORE, MF_BYCOMMAND);
					DeleteMenu(hMenu, SC_SIZE, MF_BYCOMMAND);
					DeleteMenu(hMenu, SC_MAXIMIZE, MF_BYCOMMAND);
					DeleteMenu(hMenu, SC_MINIMIZE, MF_BYCOMMAND);
				}
				return;
			};

			// ダイアログ表示開始
			return (bool)_dialog.ShowDialog();
		}

		/// <summary>
		/// ダイアログをDialogResult付きで閉じる
		/// </summary>
		/// <param name="result">ダイアログ結果</param>
		public void Close(bool result)
		{
			// The value set here is what ShowDialog returns, so Close(false) makes the caller see
			// false.
			_dialog.DialogResult = result;
			_dialog.Close();
		}

		#region コマンド
		private ICommand _okCommand;    // OKボタンのデリゲートコマンド
		public ICommand OkCommand
		{
			get
			{
				if (this._okCommand == null)
				{
					// The command is created on first read and then cached, so every binding gets
					// the same instance.
					this._okCommand = new DelegateCommand
					{
						ExecuteHandler = OK_Executed,
						CanExecuteHandler = OK_CanExecute
					};
				}
				return this._okCommand;
			}
		}

		/// <summary>
		/// This is the only place in this class that passes true to Close.
		/// </summary>
		public void OK_Executed(object parameter)
		{
			Close(true);
		}
		/// <summary>
		/// OK is never disabled, so the dialog can always be dismissed with it.
		/// </summary>
		private bool OK_CanExecute(object parameter)
		{
			return true;
		}

		#endregion
	}
}
