/*
 * Lets the user choose the in and out points of a video by dragging two thumbs across a strip of
 * seven thumbnails while a preview plays in a hosted forms control. The caller must call
 * PrepareTrim before the window loads, because Window_Loaded reads the thumbnail list and the view
 * model's target path. Clicks and drags are passed to CNorbelioTrimWindowViewModel, which holds
 * the in, current and out positions and converts between pixel coordinates and position values.
 * The window keeps only the drag sync flags. OK publishes the in and out values through
 * TrimmedInPos and TrimmedOutPos with DialogResult true, and Cancel sets it false.
 */
using DalnoLor.MiscUtility;
using DalnoLor.ViewModel;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DalnoLor.View
{
	/// <summary>
	/// TrimWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class TrimWindow : Window, IEventListenable
	{
		/// <summary>
		/// These Win32 calls read and write the 32-bit window style word, and OnSourceInitialized
		/// uses them to edit the style.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		const int GWL_STYLE = -16;
		/// <summary>
		/// Clearing this style bit removes the system menu, which also removes the caption buttons,
		/// including close.
		/// </summary>
		const int WS_SYSMENU = 0x00080000;

		CNorbelioTrimWindowViewModel ViewModel;
		List<ImageSource> listThumbnailImage;

		/// <summary>
		/// Set when an In drag starts with In different from Current, and set again whenever a
		/// rightward In drag pushes Current forward. While it is set, a leftward drag can pull
		/// Current back with In.
		/// </summary>
		bool IsBackwardSync;
		/// <summary>
		/// Works like IsBackwardSync, but for the Out thumb and Current.
		/// </summary>
		bool IsForwardSync;
		/// <summary>
		/// True only until the first DragDelta of an Out drag. That first delta moves Out without
		/// syncing Current.
		/// </summary>
		bool IsInitialDragDelta;

		/// <summary>
		/// Records at slider press whether playback was running, so the window-level mouse-up can
		/// resume it.
		/// </summary>
		bool IsRepeatButtonPressedOnPlaying;

		public TrimWindow()
		{
			// 再生コントロールの有効無効ステータスの初期化のため、View（画面初期化完了）する前にViewModel（VMインスタンス）を生成しておく必要がある。
			ViewModel = new CNorbelioTrimWindowViewModel(this);
			DataContext = ViewModel;

			InitializeComponent();

			// Runs after InitializeComponent, because customSlider only exists once the XAML has
			// been built.
			customSlider.SetDataContext(ViewModel);
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			// OnSourceInitialized is the first point where the native handle exists, so the style
			// can only be changed from here on.
			base.OnSourceInitialized(e);

			IntPtr handle = new WindowInteropHelper(this).Handle;
			int style = GetWindowLong(handle, GWL_STYLE);
			style &= ~WS_SYSMENU;
			SetWindowLong(handle, GWL_STYLE, style);
		}

		/// <summary>
		/// トリム開始位置を再生 Tick で表現。
		/// </summary>
		public long TrimmedInPos { get; private set; }
		/// <summary>
		/// トリム終了位置を再生 Tick で表現。
		/// </summary>
		public long TrimmedOutPos { get; private set; }

		public void OnMediaEvent(int eventCode, uint errorCode)
		{
			ViewModel.OnMediaEvent(eventCode, errorCode);
		}

		public void OnSizeChangedChildFormsHost(int newWidth, int newHeight)
		{
		}

		/// <summary>
		/// トリム対象の情報を設定する。
		/// </summary>
		/// <param name="calledPanelGuid">サムネイル画像一覧パネルの Guid</param>
		/// <param name="fileFullPath">対象の動画ファイル・パス</param>
		/// <param name="thumbnailImages">サムネイル画像一覧</param>
		public void PrepareTrim(Guid calledPanelGuid,  string fileFullPath, List<ImageSource> thumbnailImages)
		{
			// Stores only the references. Nothing is loaded until Window_Loaded.
			ViewModel.TargetObjectGuid = calledPanelGuid;
			ViewModel.TargetFilePath = fileFullPath;
			listThumbnailImage = thumbnailImages;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Read on Loaded, after layout has run, because ActualWidth is zero before that. This
			// width is the right-hand limit for the Out thumb.
			ViewModel.EndRightEdgeCoord = grdThumbnailArea.ActualWidth;

			(PresentationSource.FromVisual(formsHost) as HwndSource).CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
			// Registers this window so that media events and host size changes are routed back to
			// OnMediaEvent and OnSizeChangedChildFormsHost.
			formsHost.ParentListenableWnd = this;
			ViewModel.LoadPreview(formsHost.Handle, trimPicBox.Handle);

			SetThumbnails();

			// サムネイルの枠上左が初期位置で CurrentPos はサムネイルが指し示すビジュアル位置（時間軸的にEOSから開始位置まで）であるため、
			// Before（Inのポジションより前、つまり左側）のサムネイル位置を Current に設定してコントロール群を画面上に表示する。
			ViewModel.SetCurrentPosValue(ViewModel.InPosValue);
		}

		/// <summary>
		/// Indexes 0 through 6 directly, so the list needs at least seven images or an
		/// ArgumentOutOfRangeException is thrown.
		/// </summary>
		private void SetThumbnails()
		{
			System.Windows.Media.ImageBrush ib0 = new System.Windows.Media.ImageBrush(listThumbnailImage[0]);
			cvsSplitThumb_0.Background = ib0;

			System.Windows.Media.ImageBrush ib1 = new System.Windows.Media.ImageBrush(listThumbnailImage[1]);
			cvsSplitThumb_1.Background = ib1;

			System.Windows.Media.ImageBrush ib2 = new System.Windows.Media.ImageBrush(listThumbnailImage[2]);
			cvsSplitThumb_2.Background = ib2;

			System.Windows.Media.ImageBrush ib3 = new System.Windows.Media.ImageBrush(listThumbnailImage[3]);
			cvsSplitThumb_3.Background = ib3;

			System.Windows.Media.ImageBrush ib4 = new System.Windows.Media.ImageBrush(listThumbnailImage[4]);
			cvsSplitThumb_4.Background = ib4;

			System.Windows.Media.ImageBrush ib5 = new System.Windows.Media.ImageBrush(listThumbnailImage[5]);
			cvsSplitThumb_5.Background = ib5;

			System.Windows.Media.ImageBrush ib6 = new System.Windows.Media.ImageBrush(listThumbnailImage[6]);
			cvsSplitThumb_6.Background = ib6;

			double aspectFitWidth = 0;
			double aspectFitHeight = 0;
			// One fitted size is computed from the first image, inside a 60 by 33.75 box, which is
			// 16:9, and it is applied to all seven canvases.
			CNorbelioMiscUtil.CalcKeepAspectShrinkedImageSize(60, 33.75, listThumbnailImage[0].Width, listThumbnailImage[0].Height, ref aspectFitWidth, ref aspectFitHeight);

			cvsSplitThumb_0.Width = aspectFitWidth;
			cvsSplitThumb_0.Height = aspectFitHeight;

			cvsSplitThumb_1.Width = aspectFitWidth;
			cvsSplitThumb_1.Height = aspectFitHeight;

			cvsSplitThumb_2.Width = aspectFitWidth;
			cvsSplitThumb_2.Height = aspectFitHeight;

			cvsSplitThumb_3.Width = aspectFitWidth;
			cvsSplitThumb_3.Height = aspectFitHeight;

			cvsSplitThumb_4.Width = aspectFitWidth;
			cvsSplitThumb_4.Height = aspectFitHeight;

			cvsSplitThumb_5.Width = aspectFitWidth;
			cvsSplitThumb_5.Height = aspectFitHeight;

			cvsSplitThumb_6.Width = aspectFitWidth;
			cvsSplitThumb_6.Height = aspectFitHeight;
		}

		private void btnPlay_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Play();
		}

		private void btnPause_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Pause();
		}

		private void btnFrameFWD_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Next();
		}

		private void btnFrameBWD_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Prev();
		}

		private void btnIN_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.SetInPos();
		}

		private void btnOUT_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.SetOutPos();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Stop();

			// Setting DialogResult closes a window shown with ShowDialog, so playback is stopped
			// first.
			DialogResult = false;
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.Stop();

			// Copied before DialogResult is set, so the caller can read them once ShowDialog
			// returns.
			TrimmedInPos = ViewModel.InPosValue;
			TrimmedOutPos = ViewModel.OutPosValue;

			DialogResult = true;
		}

		private void tmbInPos_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			if (ViewModel.IsPlaying)
			{
				ViewModel.Pause();
			}

			IsBackwardSync = ViewModel.InPosValue == ViewModel.CurrentPosValue ? false : true;
		}

		private void tmbInPos_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			// For example, with the thumb at 100, a change of +30 and a maximum of 120, the target
			// 130 is clamped to 120. Only the maximum or zero on the side the drag is moving
			// toward is applied.
			double tgtCoord = ViewModel.InPosThumbCoord + e.HorizontalChange;

			// In の座標は最大でも (Out - 最小間隔秒数) の位置
			double tgtCoordMaxValue = ViewModel.Value2Coord(ViewModel.OutPosValue - ViewModel.InOutDurationMinValue);

			if (0 < e.HorizontalChange && tgtCoordMaxValue < tgtCoord)
			{
				tgtCoord = tgtCoordMaxValue;
			}
			else if (e.HorizontalChange < 0 && tgtCoord < 0)
			{
				tgtCoord = 0;
			}

			// A target still outside 0 to the maximum after clamping is ignored. For example, a
			// leftward drag whose target is still beyond the maximum.
			if ((0 <= tgtCoord) && (tgtCoord <= tgtCoordMaxValue))
			{
				bool IsSyncEqual = ViewModel.InPosValue == ViewModel.CurrentPosValue ? true : false;

				ViewModel.InPosValue = ViewModel.Coord2Value(tgtCoord);

				// Snaps In to the start of its frame, so stored positions always fall on frame
				// boundaries.
				ViewModel.InPosValue = ViewModel.Value2FrameTop(ViewModel.InPosValue);

				// The direction is judged against AdjustValue rather than zero, so small movements
				// count as leftward.
				if (0 < e.HorizontalChange - ViewModel.AdjustValue)
				{
					if (ViewModel.CurrentPosValue < ViewModel.InPosValue)
					{
						ViewModel.SetCurrentPosValue(ViewModel.InPosValue);
						IsBackwardSync = true;
					}
				}
				else
				{
					if (IsBackwardSync)
					{
						// Current follows In leftward only if the two were equal before this
						// delta.
						if (IsSyncEqual && (ViewModel.InPosValue < ViewModel.CurrentPosValue))
						{
							ViewModel.SetCurrentPosValue(ViewModel.InPosValue);
						}
					}
				}
			}
		}

		private void tmbInPos_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			// Seeks only once the drag is released. During the drag, Current changes only in the
			// view model.
			ViewModel.SeekToCurrentPos();
		}

		private void tmbOutPos_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			if (ViewModel.IsPlaying)
			{
				ViewModel.Pause();
			}

			IsForwardSync = ViewModel.OutPosValue == ViewModel.CurrentPosValue ? false : true;
			// Lets the first delta skip the Current sync, because Current has not been compared
			// against the new Out yet.
			IsInitialDragDelta = true;
		}

		private void tmbOutPos_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			double tgtCoord = ViewModel.OutPosThumbCoord + e.HorizontalChange;

			// Out の座標は最小でも (In + 最小間隔秒数) の位置
			double tgtCoordMinValue = ViewModel.Value2Coord(ViewModel.InPosValue + ViewModel.InOutDurationMinValue);

			if (e.HorizontalChange < 0 && tgtCoord < tgtCoordMinValue)
			{
				tgtCoord = tgtCoordMinValue;
			}
			else if (0 < e.HorizontalChange && ViewModel.EndRightEdgeCoord < tgtCoord)
			{
				tgtCoord = ViewModel.EndRightEdgeCoord;
			}

			if ((tgtCoordMinValue <= tgtCoord) && (tgtCoord <= ViewModel.EndRightEdgeCoord))
			{
				bool IsSyncEqual = ViewModel.OutPosValue == ViewModel.CurrentPosValue ? true : false;

				ViewModel.OutPosValue = ViewModel.Coord2Value(tgtCoord);

				ViewModel.OutPosValue = ViewModel.Value2FrameTop(ViewModel.OutPosValue);

				if (IsInitialDragDelta)
				{
					IsInitialDragDelta = false;
				}
				else if (e.HorizontalChange - ViewModel.AdjustValue < 0)
				{
					// Uses <=, unlike the In drag, so Current is pulled back even when it equals
					// the new Out.
					if (ViewModel.OutPosValue <= ViewModel.CurrentPosValue)
					{
						ViewModel.SetCurrentPosValue(ViewModel.OutPosValue);
						IsForwardSync = true;
					}
				}
				else
				{
					if (IsForwardSync)
					{
						if (IsSyncEqual && (ViewModel.CurrentPosValue < ViewModel.OutPosValue))
						{
							ViewModel.SetCurrentPosValue(ViewModel.OutPosValue);
						}
					}
				}
			}
		}

		private void tmbOutPos_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			ViewModel.SeekToCurrentPos();
		}

		private void slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// 押下時に再生中だったかを記録しておく。
			IsRepeatButtonPressedOnPlaying = ViewModel.IsPlaying;

			System.Windows.Point mouseDownPoint = e.GetPosition(sender as IInputElement);
			// The X coordinate is relative to the slider. The view model decides whether the move
			// is accepted.
			ViewModel.TrytoMoveCurrentPosition(mouseDownPoint.X);
		}

		private void window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Handled at window level so that releasing outside the slider still resumes playback.
			if (IsRepeatButtonPressedOnPlaying)
			{
				// Near Out, playback is not resumed. Current is seeked exactly onto Out instead,
				// unless it is already there.
				if (ViewModel.IsCurrentNearOutPos() == false)
				{
					ViewModel.Play();
				}
				else if (ViewModel.IsCurrentEqualOutPos() == false)
				{
					// 再生はしないが、カーソルの位置をOutPosの付近にしている場合は、Current⇒Outにシークは行いたい。
					ViewModel.SeekToOutPos();
				}
			}

			IsRepeatButtonPressedOnPlaying = false;
		}

		private void slider_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double clicks are swallowed so that they do not reach the slider.
			e.Handled = true;
		}

		private void grdThumbnailArea_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			System.Windows.Point mouseDownPoint = e.GetPosition(sender as IInputElement);
			// The X coordinate here is relative to the thumbnail strip. The same view model call
			// is used as for the slider.
			ViewModel.TrytoMoveCurrentPosition(mouseDownPoint.X);
		}

		private void window_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Marking this tunneling event handled stops the rest of its route from processing the
			// focus loss.
			e.Handled = true;
		}
	}
}
