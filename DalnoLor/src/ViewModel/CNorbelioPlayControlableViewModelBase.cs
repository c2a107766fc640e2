/*
 * Base class for view models that drive playback. It maps the view-model kind to a playback
 * target, keeps the current and end positions along with their display text, and toggles the play
 * and pause buttons. Each control call (Start, Play, Pause, Stop, GetSeek, SetSeek, UpdateDraw) is
 * forwarded to Model with that fixed target. A 10 ms DispatcherTimer stands for the playing state:
 * IsPlaying reads its IsEnabled, and OnMediaEvent starts or stops it. Derived classes override
 * playingTimerTick, which does nothing here, to refresh the position.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using moviecreatormodel;

using DalnoLor.MiscUtility;

namespace DalnoLor.ViewModel
{
	/// <summary>
	/// 再生制御が必要な機能のViewModelの基本クラス
	/// </summary>
	public class CNorbelioPlayControlableViewModelBase : CNorbelioViewModelBase
	{
		// 再生位置更新用タイマー
		protected DispatcherTimer playingTimer;

		// 終端判定用のマージン(再生中)
		protected const long ForceSeekEndMarginPlaying = 700000L;
		// 終端判定用のマージン(スライダー操作)
		protected const long ForceSeekEndMarginSlider = 2000000L;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="viewModelKind">ViewModelの種類</param>
		protected CNorbelioPlayControlableViewModelBase(eViewModelKind viewModelKind)
		{
			// The target is chosen once. The main view plays the timeline, trim and text setting
			// play the preview, and any other kind keeps the enum's default value.
			switch (viewModelKind)
			{
				case eViewModelKind.kMainViewModel:
					target = eTargetObject.kTimeline;
					break;
				case eViewModelKind.kTrimViewModel:
				case eViewModelKind.kTextSetViewModel:
					target = eTargetObject.kPreview;
					break;
				default:
					break;
			}

			CurrentPosText = "00 : 00";
			EndPosText = "00 : 00";
			CurrentPosValue = 0;
			// The end starts at 1, the same floor the EndPosValue setter enforces.
			EndPosValue = 1;
			playingTimer = new DispatcherTimer();
			// 10ms timer
			playingTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
			// The timer is created stopped; within this class only OnMediaEvent starts it.
			playingTimer.Tick += new EventHandler(playingTimerTick);

			// At first only the play button shows, and the two visibilities are always switched as
			// a pair.
			PlayButtonVisibility = Visibility.Visible;
			PauseButtonVisibility = Visibility.Hidden;
		}

		/// <summary>
		/// 再生途中判定
		/// </summary>
		public bool IsPlaying
		{
			get
			{
				// Playing means the position timer is running; the media engine is not queried.
				return playingTimer.IsEnabled;
			}
		}

		/// <summary>
		/// 再生位置文字列
		/// </summary>
		public string CurrentPosText { get; protected set; }
		/// <summary>
		/// 終了位置文字列
		/// </summary>
		public string EndPosText { get; protected set; }

		// 再生対象
		private eTargetObject target { get; set; }
		/// <summary>
		/// 再生位置
		/// </summary>
		private long _CurrentPosValue;
		public virtual long CurrentPosValue
		{
			get
			{
				return _CurrentPosValue;
			}
			protected set
			{
				_CurrentPosValue = value;
				// The text is refreshed before both notifications, so a binding reacting to
				// CurrentPosValue already reads the matching text.
				CurrentPosText = CNorbelioMiscUtil.PosValueToText(_CurrentPosValue, true);
				RaisePropertyChanged(() => CurrentPosText);
				RaisePropertyChanged(() => CurrentPosValue);
			}
		}
		/// <summary>
		/// 終了位置
		/// </summary>
		private long _EndPosValue;
		public virtual long EndPosValue
		{
			get
			{
				return _EndPosValue;
			}
			protected set
			{
				_EndPosValue = value;
				// An end of 0 is stored as 1, so the end is never 0; every other value, negative
				// ones included, is stored as given.
				if (value == 0)
				{
					_EndPosValue = 1;
				}
				EndPosText = CNorbelioMiscUtil.PosValueToText(_EndPosValue, true);
				RaisePropertyChanged(() => EndPosText);
				RaisePropertyChanged(() => EndPosValue);
			}
		}

		// 再生ボタンのVisibility
		private Visibility _PlayButtonVisibility;
		public Visibility PlayButtonVisibility
		{
			get
			{
				return _PlayButtonVisibility;
			}
			set
			{
				if(value != _PlayButtonVisibility)
				{
					_PlayButtonVisibility = value;
					RaisePropertyChanged(() => PlayButtonVisibility);
				}
			}
		}
		// 一時停止ボタンのVisibility
		private Visibility _PauseButtonVisibility;
		public Visibility PauseButtonVisibility
		{
			get
			{
				return _PauseButtonVisibility;
			}
			set
			{
				if (value != _PauseButtonVisibility)
				{
					_PauseButtonVisibility = value;
					RaisePropertyChanged(() => PauseButtonVisibility);
				}
			}
		}

		/// <summary>
		/// 再生位置 == 終了位置判定メソッド
		/// </summary>
		/// <returns>判定結果</returns>
		public bool IsCurrentEqualEndPos()
		{
			// Uses >=, so a position that overshoots the end also counts as reached; with the
			// initial values 0 and 1 the result is false.
			return CurrentPosValue >= EndPosValue; // MF上の値で判定
		}
		/// <summary>
		/// 再生位置 ~ 終了位置判定メソッド
		/// </summary>
		/// <returns>判定結果</returns>
		public bool IsCurrentNearEndPos()
		{
			// Example: with an end of 10,000,000 and the 2,000,000 slider margin, any position
			// above 8,000,000 counts as near the end.
			return CurrentPosValue > (EndPosValue - ForceSeekEndMarginSlider);// MF上の値で判定
		}

		/// <summary>
		/// メディアイベント通知用メソッド
		/// </summary>
		public virtual void OnMediaEvent(int eventCode, uint errorCode)
		{
			// Either completion code stops position polling and shows the play button again; this
			// base class ignores the error code.
			if ((eventCode == (int)moviecreatormodel.eEventCode.EC_DA_COMPLETE) ||
				(eventCode == (int)moviecreatormodel.eEventCode.EC_COMPLETE))
			{
				playingTimer.Stop();
				PauseButtonVisibility = Visibility.Hidden;
				PlayButtonVisibility = Visibility.Visible;
			}
			else if(eventCode == (int)moviecreatormodel.eEventCode.EC_DEALING_WITH_SEEK)
			{
				// A seek being handled starts polling and shows the pause button; any other event
				// code changes nothing.
				playingTimer.Start();
				PlayButtonVisibility = Visibility.Hidden;
				PauseButtonVisibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// 再生位置更新用のタイマーハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void playingTimerTick(object sender, EventArgs e)
		{

		}

		#region Start/Play/Pause/Stop/GetSeek/SetSeek

		/// <summary>
		/// ターゲットをタイムラインの先頭から再生を開始する
		/// </summary>
		public void Start()
		{
			Model.Start(target);
		}

		/// <summary>
		/// ターゲットの再生を開始する
		/// </summary>
		public virtual void Play()
		{
			Model.Play(target);	// 再生を開始する (フィルタグラフのstate値をPlayにしてもレンダラが起動するわけではない)
								// レンダラがアクティブというのは、レンダラが動作状態になること
		}
		// ターゲットの再生を一時停止する
		public void Pause()
		{
			Model.Pause(target);
		}
		/// <summary>
		/// ターゲットの再生を停止する
		/// </summary>
		public void Stop()
		{
			Model.Stop(target);
		}

		/// <summary>
		/// ターゲットの再生位置を取得する
		/// </summary>
		/// <returns>再生位置</returns>
		public long GetSeek()
		{
			return Model.GetSeek(target);
		}

		/// <summary>
		/// ターゲットの再生位置を設定する
		/// </summary>
		/// <param name="seekPos">再生位置</param>
		public void SetSeek(long seekPos)
		{
			Model.SetSeek(target, seekPos);
		}
		#endregion

		#region プレイヤー・キャプチャも共通で使用出来る
		/// <summary>
		/// ターゲットの再生位置を終了位置に設定(スライダー制御用)
		/// </summary>
		public void SeekToEndPos()
		{
			// Seeks the engine and also sets CurrentPosValue directly, so the slider and the text
			// jump to the end without waiting for a timer tick.
			Model.SetSeek(target, EndPosValue);
			CurrentPosValue = EndPosValue;
		}

		/// <summary>
		/// 表示の更新
		/// </summary>
		public void UpdateDraw()
		{
			// The redraw request is skipped while the position timer is running.
			if (!IsPlaying)
			{
				Model.UpdateDraw(target);
			}
		}
		#endregion
	}
}
