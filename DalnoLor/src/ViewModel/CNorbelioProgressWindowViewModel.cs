/*
 * Drives the export progress window. StartExport reads the export window's settings, picks an
 * unused output path and starts one of four model operations: create, connect, quick convert or
 * detailed convert. Progress comes back in two ways. A 20 ms DispatcherTimer polls the timeline
 * position into ProcessedValue against MaxValue. The model also reports media events to
 * OnMediaEvent, which shows a storage or memory error once, starts polling when media init
 * succeeds and closes the window with a result on completion. OnCancel stops everything and closes
 * with false, and Dispose releases the timeline.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;

using moviecreatormodel;

using DalnoLor.MiscUtility;
using DalnoLor.View;

namespace DalnoLor.ViewModel
{
	/// <summary>
	/// プログレスウィンドウViewModelクラス
	/// </summary>
	class CNorbelioProgressWindowViewModel : CNorbelioViewModelBase
	{
		// プログレスタイマーオブジェクト
		private DispatcherTimer processingTimer;

		// プログレスウィンドウ
		private Window MyView;

		/// <summary>
		/// 処理済み値のバインディングデータ
		/// </summary>
		private long _ProcessedValue;
		public long ProcessedValue
		{
			get { return this._ProcessedValue; }
			private set
			{
				this._ProcessedValue = value;

				this.RaisePropertyChanged(() => this.ProcessedValue);
			}
		}

		/// <summary>
		/// 終了値のバインディングデータ
		/// </summary>
		private long _MaxValue;
		public long MaxValue
		{
			get { return this._MaxValue; }
			private set
			{
				this._MaxValue = value;

				this.RaisePropertyChanged(() => this.MaxValue);
			}
		}

		/// <summary>
		/// 再生処理数(X/X)のVisibilityバインディングデータ
		/// </summary>
		private Visibility _CounterVisibility = System.Windows.Visibility.Hidden;
		public Visibility CounterVisibility
		{
			get { return this._CounterVisibility; }
			private set
			{
				this._CounterVisibility = value;

				this.RaisePropertyChanged(() => this.CounterVisibility);
			}
		}

		/// <summary>
		/// 処理済み続け回数 * ストーリーボード数(X/X)のバインディングデータ
		/// </summary>
		public string CounterText { get; private set; }
		// カウンター用の書式(ストーリーボード数(分母) は処理済み回数に依存する為初期時にNGとなる)
		const string CounterFormatBase = "({0}/{1})";
		// 再生処理数(分子) 
		private int _CounterNume = -1;
		/// <summary>
		/// Setting the numerator rebuilds CounterText with whatever CounterDenom holds at that
		/// moment, so the denominator has to be set first; for example, numerator 2 with 5 movies
		/// gives (2/5).
		/// </summary>
		private int CounterNume
		{
			get { return _CounterNume; }
			set
			{
				if (value != this._CounterNume)
				{
					this._CounterNume = value;

					CounterText = string.Format(CounterFormatBase, CounterNume, CounterDenom);

					this.RaisePropertyChanged(() => this.CounterText);
				}
			}
		}
		/// <summary>
		/// Set only for conversion exports, from the model's play-time list count, before the
		/// counter is made visible.
		/// </summary>
		private int CounterDenom;

		// エラーは一度しか表示しないようにするフラグ
		private bool IsAlreadyError = false;

		// エクスポート操作形態
		private eExportType ExportType;

		// キャンセルしたか
		private bool IsCanceled = false;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="window">プログレスウィンドウ</param>
		public CNorbelioProgressWindowViewModel(Window window)
		{
			// The window is kept so that event handling and cancel can close it through
			// DialogResult or Close.
			this.MyView = window;

			// タイマーの設定
			processingTimer = new DispatcherTimer();
			// 20ms timer
			this.processingTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
			// Created stopped. It starts after a successful create or detailed convert, or when
			// media init reports S_OK.
			this.processingTimer.Tick += new EventHandler(this.processingTimerTick);
		}

		/// <summary>
		/// このViewModelが不要になったときの リソース解放を実行する.<br />
		/// Dispose()処理中で派生クラスには、dispose()メソッドで開放するリソースを開放するように通知する
		/// </summary>
		public override void Dispose()
		{
			// The base is disposed first, then the model's timeline is released.
			base.Dispose();	// 親クラスのDispose

			this.Model.ReleaseTimeline();
		}

		/// <summary>
		/// メディアイベント通知用メソッド
		/// </summary>
		public void OnMediaEvent(int eventCode, uint errorCode)
		{
			#region エラーコード判定
			// Only the six listed codes count as errors; any other code leaves isError false, and
			// a completion then counts as success.
			bool isError = false;
			switch (errorCode)
			{
				case (uint)eMediaInterfaceErrorCode.E_OUTOFMEMORY:					// メモリ不足
				case (uint)eMediaInterfaceErrorCode.ERROR_FILE_SPACEFULL:			// ファイルスペース不足
				case (uint)eMediaInterfaceErrorCode.ERROR_FILE_LIMIT:				// エクスポートファイル容量制限
				case (uint)eMediaInterfaceErrorCode.ERROR_DEST_FAT32_LIMITATION:	// 出力先が FAT32
				case (uint)eMediaInterfaceErrorCode.ERROR_OUT_OF_MEMORY:			// メモリ不足
				case (uint)eMediaInterfaceErrorCode.ERROR_DEST_SPACEFULL:			// 出力先スペース不足
					isError = true;
					break;
			}
			#endregion
			// The flag shows the message once per window even if the engine repeats the error,
			// while isError is still computed for every event.
			if (isError && !IsAlreadyError)
			{
				IsAlreadyError = true;
				#region エラーコードに応じたエラーメッセージ表示
				// The three storage codes share one warning, FAT32 has its own warning, and both
				// memory codes show an error icon.
				switch (errorCode)
				{
					case (uint)eMediaInterfaceErrorCode.ERROR_FILE_SPACEFULL:			// ファイルスペース不足
					case (uint)eMediaInterfaceErrorCode.ERROR_FILE_LIMIT:				// エクスポートファイル容量制限
					case (uint)eMediaInterfaceErrorCode.ERROR_DEST_SPACEFULL:			// 出力先スペース不足
						CNorbelioMiscUtil.ShowMsgBox("IDS_WARNING_MESSAGE_DEST_SPACEFULL",
												"IDS_APPLICATION_NAME",
												MessageBoxButton.OK,
												MessageBoxImage.Warning);
						break;
					case (uint)eMediaInterfaceErrorCode.ERROR_DEST_FAT32_LIMITATION:	// 出力先が FAT32
						CNorbelioMiscUtil.ShowMsgBox("IDS_WARNING_MESSAGE_DEST_FAT32_LIMITATION",
												"IDS_APPLICATION_NAME",
												MessageBoxButton.OK,
												MessageBoxImage.Warning);
						break;
					case (uint)eMediaInterfaceErrorCode.E_OUTOFMEMORY:					// メモリ不足
					case (uint)eMediaInterfaceErrorCode.ERROR_OUT_OF_MEMORY:			// メモリ不足
						CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_OUT_OF_MEMORY",
												"IDS_APPLICATION_NAME",
												MessageBoxButton.OK,
												MessageBoxImage.Error);
						break;
					default:
						break;
				}
				#endregion
			}

			#region イベントコードに応じた処理
			if (eventCode == (int)eEventCode.EC_COMPLETE)
			{
				// After OnCancel the completion event is ignored, because the window has already
				// closed with false.
				if (!IsCanceled)
				{
					processingTimer.Stop();
					// The result reflects only the error code carried by this completion event,
					// not errors reported by earlier events.
					MyView.DialogResult = !isError; // ウィンドウを閉じてmethodを抜ける
				}
			}
			else if (eventCode == (int)eEventCode.EC_MEDIA_INIT_DONE)
			{
				// Polling starts only if initialization succeeded; on failure the timer stays
				// stopped and the bar does not move.
				if (errorCode == (int)eMediaInterfaceErrorCode.S_OK)
				{
					// The timeline duration becomes the bar's maximum, so it matches the positions
					// that the timer tick reads.
					MaxValue = Model.GetDuration(eTargetObject.kTimeline);

					processingTimer.Start();
				}
			}
			#endregion
		}

		/// <summary>
		/// 処理状況更新用のタイマーハンドラ
		/// </summary>
		private void processingTimerTick(object sender, EventArgs e)
		{
			// Progress is the timeline playback position, so ProcessedValue and MaxValue share one
			// unit.
			ProcessedValue = Model.GetSeek(eTargetObject.kTimeline);

			if(CounterVisibility == System.Windows.Visibility.Visible)
			{
				// The storyboard index is polled only when the counter is shown, which happens
				// only for conversion exports; the counter counts the movies from 1.
				CounterNume = Model.GetPlayingStoryboardIndex(ProcessedValue) + 1;
			}
		}

		/// <summary>
		/// プログレスウィンドウからの処理開始要求
		/// </summary>
		/// <param name="hProgressAgent">メディア情報受け取りハンドル</param>
		/// <param name="dataSource">エクスポートウィンドウのデータソース</param>
		public void StartExport(IntPtr hProgressAgent, ExportWindow dataSource, Window window)
		{
			// エクスポートの種類を保持
			this.ExportType = dataSource.ExportType;

			// メディア情報を受け取るAgentの登録
			Model.SetHandleForExportProgress(hProgressAgent);

			//-------------------------------------------
			// ここから エクスポート設定初期化
			//-------------------------------------------
			#region 初期化
			// ファイル名
			string fileName = "";	// ファイル名	// 初期値は空
			// An empty DestFileName leaves fileName empty, so Path.Combine below yields only the
			// folder.
			if (0 < dataSource.DestFileName.Length)
			{
				fileName = dataSource.DestFileName + dataSource.DestFileExt;
			}

			// ファイル拡張子
			eExportFormatType fileExt = eExportFormatType.eFormatNOFILTER;
			// Chosen by case-insensitive suffix: .MP4 gives MP4, .mov gives MOV, any other
			// non-empty extension gives AVI, and an empty one keeps NOFILTER.
			if (0 < dataSource.DestFileExt.Length)
			{
				if (dataSource.DestFileExt.EndsWith(".mov", StringComparison.OrdinalIgnoreCase))
				{
					fileExt = eExportFormatType.eFormatMOV;
				}
				else if (dataSource.DestFileExt.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
				{
					fileExt = eExportFormatType.eFormatMP4;
				}
				else
				{
					fileExt = eExportFormatType.eFormatAVI;
				}
			}

			string filePath = Path.Combine(dataSource.DestFolder, fileName);	// 初期化値は空

			// 新規作成このタイミングでファイル存在確認
			bool executeResult = false;
			// Only create and connect avoid overwriting; conversions pass the folder and the name
			// on unchanged.
			if ((dataSource.ExportType == eExportType.eExportCreate) ||
				(dataSource.ExportType == eExportType.eExportConnect))
			{
				// 上書きしない
				if (File.Exists(filePath))
				{
					// 存在しないファイルパスになるまで連番付きのファイルパス作成
					int num = 0;
					// Example: if clip.mp4 exists, the loop tries clip_1.mp4, then clip_2.mp4, and
					// stops at the first free name; numbering restarts at 1 on each call.
					do
					{
						num++;
						string saveFileName = dataSource.DestFileName + "_" + num.ToString();
						filePath = Path.Combine(dataSource.DestFolder, saveFileName + dataSource.DestFileExt);
					} while (File.Exists(filePath));
				}
			}
			#endregion

			//-------------------------------------------
			// ここから 新規作成
			//-------------------------------------------
			#region 新規作成
			if (dataSource.ExportType == eExportType.eExportCreate)
			{
				// 新規作成

				executeResult = Model.ExportFile(filePath,
												fileExt,
												dataSource.VideoStreamType,
												dataSource.AudioStreamType,
												dataSource.VideoStreamWidth,
												dataSource.VideoStreamHeight,
												dataSource.FrameRate,
												dataSource.BitRate,
												dataSource.AudioChannels,
												dataSource.AudioSampleRate,
												dataSource.AudioBitsPerSample,
												dataSource.AudioFadeout);

				// Close() はExportCompleteイベント通知時に実行
			}

			//-------------------------------------------
			// ここから ファイル連結
			//-------------------------------------------
			else if (dataSource.ExportType == eExportType.eExportConnect)
			{
				// ファイル連結

				executeResult = Model.QuickConnectFile(filePath);
			}

			//-------------------------------------------
			// ここから 簡易コンバート
			//-------------------------------------------
			else if (dataSource.ExportType == eExportType.eExportConvert)
			{
				// ファイル変換

				if (dataSource.QuickMode)
				{
					// 簡易コンバート

					executeResult = Model.QuickConvertFile(dataSource.DestFolder,
																fileName,
																(dataSource.UnsupportedConvertOperation == eOperationType.eOperationCopy));
				}
				else
				{
					// 詳細設定

					executeResult = Model.DetailConvertFile(dataSource.DestFolder,
																fileName,
																fileExt,
																dataSource.VideoStreamType,
																dataSource.AudioStreamType,
																dataSource.VideoStreamWidth,
																dataSource.VideoStreamHeight,
																dataSource.FrameRate,
																dataSource.BitRate,
																dataSource.AudioChannels,
																dataSource.AudioSampleRate,
																dataSource.AudioBitsPerSample,
																dataSource.AudioFadeout);
				}

				// Close() はExportCompleteイベント通知時に実行
				// processingTimerの開始はMFからのノーティス着信後

				CounterDenom = Model.GetPlayTimeListCount();
				// Once the counter is visible, every timer tick also polls the storyboard index.
				CounterVisibility = System.Windows.Visibility.Visible;
			}

			#region ライブラリから渡されたファイルパスリストが存在しないことを検出した
			// Missing source files are reported and the list is cleared whether or not the export
			// started.
			if (Model.GetMissingFileInConfigList().Count > 0)
			{
				// エラーメッセージ
				CNorbelioMiscUtil.ShowFileMissingErrorMessages(Model.GetMissingFileInConfigList());
				Model.ClearMissingFileInConfigList();
			}
			#endregion 存在しないファイルパスがあった

			if (executeResult)
			{
				// Polling starts here only for create and detailed convert; connect and quick
				// convert wait for EC_MEDIA_INIT_DONE in OnMediaEvent.
				if ((dataSource.ExportType == eExportType.eExportCreate) ||
										 ((dataSource.ExportType == eExportType.eExportConvert) &&
										  (dataSource.QuickMode == false)
										 )
									)
				{
					MaxValue = Model.GetDuration(eTargetObject.kTimeline);

					processingTimer.Start();
				}
			}
			else
			{
				// A failed start of any export type shows the same settings error and closes the
				// window.
				CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR",
											"IDS_APPLICATION_NAME",
											MessageBoxButton.OK,
											MessageBoxImage.Error);
				MyView.Close();	// エクスポートウィンドウからモーダルで開かれたウィンドウなので
								// Close()だけでfalseのDialogResultで抜ける
			}
			#endregion
		}

		/// <summary>
		/// プログレスウィンドウからのキャンセル要求
		/// </summary>
		public void OnCancel()
		{
			// The timer is stopped and IsCanceled is set before the timeline stops, so any later
			// completion event is ignored.
			processingTimer.Stop();
			IsCanceled = true;
			Model.Stop(eTargetObject.kTimeline);
			// DialogResult false makes the export window's ShowDialog call return false.
			MyView.DialogResult = false;
			MyView.Close();
		}
	}
}
