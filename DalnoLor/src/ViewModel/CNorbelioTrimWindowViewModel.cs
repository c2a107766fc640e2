/*
 * Drives a trim window over a preview video. It keeps an In position, an Out position and the
 * player's current position, and maps each between player position values and slider coordinates
 * scaled by EndPosValue and EndRightEdgeCoord. Each setter of the three positions updates thumb
 * coordinates, texts, star-ratio grid lengths and button-enable flags, and announces each through
 * RaisePropertyChanged for binding. LoadPreview must run after the view sets EndRightEdgeCoord,
 * TargetFilePath and TargetObjectGuid, because it sets the duration, frame length and minimum span
 * that later conversions and checks read. The playback commands pause, seek and clamp the current
 * position into the In–Out range.
 */
using System;
using System.Windows;

using DalnoLor.MiscUtility;

using DalnoLor.View;

namespace DalnoLor.ViewModel
{
	/// <summary>
	/// トリムビューのViewModel
	/// </summary>
	public class CNorbelioTrimWindowViewModel : CNorbelioPlayControlableViewModelBase
	{
		private TrimWindow MyView;

		//慣性で、スライダーの終了位置が、InPos、OutPointのThumbよりも右に行ってしまう。
		private const double InOutThumbWidth = 9;

		/// <summary>
		/// Length of one frame in position units, set by LoadPreview; while it is zero,
		/// Value2FrameTop returns its input unchanged.
		/// </summary>
		public double oneframeDurationValue;
		private double _CurrentSliderThumbCoord;     //スライダーのつまみの座標


        /// <summary>
        /// Subtracted from every In/Out thumb coordinate before it is published, so a value that
        /// maps to coordinate 300 is bound as 296.75.
        /// </summary>
        public double AdjustValue = 3.25; //太さ８、座標−４？ 

        /// <summary>
        /// Starts every star ratio at zero and every text at 00:00, so bindings have values before
        /// LoadPreview fills in the real range.
        /// </summary>
        public CNorbelioTrimWindowViewModel(TrimWindow myView) 
			: base(eViewModelKind.kTrimViewModel)
		{
			this.MyView = myView;

			InPosText = "00:00";
			OutPosText = "00:00";
			InOutDurationText = "00:00";
			LeftAreaRatio = new GridLength(0, GridUnitType.Star);
			CenterAreaRatio = new GridLength(0, GridUnitType.Star);
			RightAreaRatio = new GridLength(0, GridUnitType.Star);
			SliderPlayedAreaRatio = new GridLength(0, GridUnitType.Star);
			SliderYetPlayedAreaRatio = new GridLength(0, GridUnitType.Star);
			CurrentSliderThumbCoord = 100;
		}

		//対象オブジェクトの固有ID
		public System.Guid TargetObjectGuid { set; private get; }

		//動画の場合は元動画のソースファイル
		public string TargetFilePath { set; private get; }

        //FVM側のPropertyを通じて、MVVM側にバインドするためのプロパティ
        #region 表示用テキスト
        //開始位置テキスト
        public string InPosText { get; private set; }
		//終了位置テキスト
		public string OutPosText { get; private set; }
		//再生時間テキスト
		public string InOutDurationText { get; private set; }
		#endregion

		#region ボタンの使用可能
		public bool CanSetInPosState { get; private set; }
		public bool CanSetOutPosState { get; private set; }

		public bool CanBackwardState { get; private set; }
		public bool CanForwardState { get; private set; }
		#endregion

		#region 表示範囲を確定する座標配列
		//グリッドのRatioをBindingしている。
		public GridLength LeftAreaRatio { get; private set; }   //開始位置座標
		public GridLength CenterAreaRatio { get;  private set; }  //開始位置～終了位置座標
		public GridLength RightAreaRatio { get; private set; }    //ターゲットの終了座標
		
		public GridLength SliderPlayedAreaRatio { get; private set; }        //スライダーの、再生済み領域の座標（Ratio）
		public GridLength SliderYetPlayedAreaRatio { get; private set; }    //再生できる領域の座標（Ratio）
		#endregion

		//Rangeスライダーの右端の座標。
		public double EndRightEdgeCoord { set;  get; }

        //対象トリムの在位置と退位置とのプレイ時間の最小値。
        //これがないと、在位置＞退位置になってしまう。
        public long InOutDurationMinValue { get; private set; }

		
		//座標値の変換関数（座標を指定して位置を得る）
		public long Coord2Value(double inCoord) {
			long retval;
			// Linear scale from slider width to duration: with EndPosValue 600,000,000 and
			// EndRightEdgeCoord 600, coordinate 9 gives 9,000,000. The cast truncates toward zero.
			retval = (long)(EndPosValue * (inCoord / EndRightEdgeCoord));
			return retval;
		}

		//座標値変換関数（位置値から座標を得る）
		public double Value2Coord(long inValue) {
			double retval;
			// Inverse of Coord2Value. The cast to double keeps this from being integer division,
			// so 300,000,000 out of 600,000,000 maps to 300 on a 600-wide slider.
			retval = EndRightEdgeCoord * (inValue / (double)EndPosValue);
			return retval;
		}

		public long Value2FrameTop(long inValue) {
            // Zero and an unset frame length pass through unchanged, which also keeps the modulo
            // and division below from using a zero divisor.
            if(inValue == 0 || oneframeDurationValue == 0)
            {
                return inValue;
            }
            if(inValue % oneframeDurationValue == 0)
            {
                return inValue;
            }
			// Snaps down to the start of the frame that holds the value. With a frame length of
			// 333,666.67, 1,000,000 holds 2 whole frames, which is 667,333.33; adding 0.5 and
			// truncating gives 667,333.
			return (long)(((long)(inValue / oneframeDurationValue)) * oneframeDurationValue + 0.5); //0.5は加算しないと切り捨てになる。
		}

        #region 各位置プロパティ
        public override long CurrentPosValue
		{
			get { return base.CurrentPosValue; }
			protected set
			{
				// The base value is stored first because the thumb coordinate, button flags and
				// played ratios below all read CurrentPosValue back. This setter does not move the
				// player; SetCurrentPosValue adds the seek.
				base.CurrentPosValue = value;
				CurrentSliderThumbCoord = Value2Coord(value);
				NotifyButtonEnableState();
				ChangePlayedAndYetPlayedRatio();
			}   
				
		}
		public double CurrentSliderThumbCoord
		{
            //CurrentSliderThumbCoordはスライダーのサムを、CurrentPosValue を座標に換算した位置に置くためのプロパティ。
            //カレントが移動したら、サムがそこに移動しなければならない。

            get { return _CurrentSliderThumbCoord; }
			private set
			{
				_CurrentSliderThumbCoord = value;
				RaisePropertyChanged(() => CurrentSliderThumbCoord);
			}
		}
		public long InPosValue
		{
			get { return _InPosValue; }
			set
			{
				// Setting In recomputes its thumb, text, button flags and the three range ratios.
				// The player is moved to the new In only while not playing, so during playback the
				// playhead stays where it is.
				_InPosValue = value;
				InPosThumbCoord = Value2Coord(value);
				InPosText = CNorbelioMiscUtil.PosValueToText(_InPosValue, false);
				RaisePropertyChanged(() => InPosText);
				NotifyButtonEnableState();
				OnChangeInOut();
				
				if(IsPlaying == false)
				{
					SetSeek(value);
				}
			}
		}
		//この値を元にしてスライダーのサムを移動する。
		public double InPosThumbCoord
		{
			get { return _InPosThumbCoord; }
			private set
			{
				_InPosThumbCoord = value;
				_InPosThumbCoord -= AdjustValue;
				RaisePropertyChanged(() => InPosThumbCoord);
			}
		}
		public long OutPosValue
		{
			get { return _OutPosValue; }
			set
			{
				// Unlike InPosValue, setting Out always seeks the player to the new Out, even
				// during playback.
				_OutPosValue = value;
				OutPosThumbCoord = Value2Coord(value);
				OutPosText = CNorbelioMiscUtil.PosValueToText(_OutPosValue, false);
				RaisePropertyChanged(() => OutPosText);
				NotifyButtonEnableState();
				OnChangeInOut();
				SetSeek(value);
			}
		}
        //この値を元にしてスライダーのサムを移動する。
        public double OutPosThumbCoord
		{
			get { return _OutPosThumbCoord; }
			private set
			{
				_OutPosThumbCoord = value;
				_OutPosThumbCoord -= AdjustValue;
				RaisePropertyChanged(() => OutPosThumbCoord);
			}
		}
		#endregion

		#region プライベートフィールド
		private long _InPosValue;
		private double _InPosThumbCoord;
		private long _OutPosValue;
		private double _OutPosThumbCoord;
		#endregion

		public bool IsCurrentEqualOutPos()
		{
			// True once current reaches or passes Out, not only at exact equality.
			return (CurrentPosValue >= OutPosValue) ? true : false;
		}

		public bool IsCurrentNearOutPos()
		{
			// True when current lies within ForceSeekEndMarginSlider before Out, or beyond it.
			return (CurrentPosValue > (OutPosValue - ForceSeekEndMarginSlider)) ? true : false;
		}


		/// <summary>
		/// Sizes the played part (In to current) and the unplayed part (current to Out) of the
		/// slider as star ratios. Each part is updated only when its difference is non-negative;
		/// when current is outside the range, the previous ratio is kept rather than building a
		/// negative GridLength.
		/// </summary>
		private void ChangePlayedAndYetPlayedRatio()
		{
			//在位置＞再生位置
			if((CurrentPosValue - InPosValue) >= 0)
			{
				SliderPlayedAreaRatio = new GridLength((CurrentPosValue - InPosValue), GridUnitType.Star);
				RaisePropertyChanged(() => SliderPlayedAreaRatio);
			}
			//再生位置＞退位置
			if((OutPosValue  - CurrentPosValue) >= 0)
			{
				SliderYetPlayedAreaRatio = new GridLength((OutPosValue - CurrentPosValue), GridUnitType.Star);
				RaisePropertyChanged(() => SliderYetPlayedAreaRatio);
			}
		}

		
		/// <summary>
		/// セットインかアウトしたし、真ん中の幅が変更された。。。
		/// 
		/// 一応、在位置に対する割合を算出。
		/// </summary>
		private void OnChangeInOut()
		{
			// Three star columns share the timeline in proportion to In, Out−In and End−Out. For
			// example, In 2,000, Out 5,000 and End 10,000 give 2000*:3000*:5000*, which is 20%,
			// 30% and 50%.
			long tCenter = OutPosValue - InPosValue;
			InOutDurationText = CNorbelioMiscUtil.PosValueToText(tCenter, false);
			RaisePropertyChanged(() => InOutDurationText);
			LeftAreaRatio = new GridLength(InPosValue, GridUnitType.Star);
			CenterAreaRatio = new GridLength(tCenter, GridUnitType.Star);
			RightAreaRatio = new GridLength((EndPosValue - OutPosValue), GridUnitType.Star);
			RaisePropertyChanged(() => LeftAreaRatio);
			RaisePropertyChanged(() => CenterAreaRatio);
			RaisePropertyChanged(() => RightAreaRatio);

			// The played and unplayed ratios depend on In and Out as well, so they are refreshed
			// here too.
			ChangePlayedAndYetPlayedRatio();
		}

		//===============================================================================
		private bool CanSetInPos()
		{
			// In may be set at the current position only if at least InOutDurationMinValue remains
			// before Out, which keeps the span from shrinking below the minimum or turning
			// negative.
			bool tRet = false;
			//カレント＜＝退位置ー最小時間
			if(CurrentPosValue <= (OutPosValue - InOutDurationMinValue))
			{
				tRet = true;
			}

			return tRet;
		}

		//在位置設定コマンド
		public void SetInPos()
		{
			// Assigns through InPosValue so every dependent display updates; this method does not
			// consult CanSetInPos itself.
			InPosValue = CurrentPosValue;
		}
		//====================================================================================

		private bool CanSetOutPos()
		{
			// Mirror of CanSetInPos: Out may be set at the current position only if that position
			// is at least InOutDurationMinValue after In.
			bool tRet = false;
			//アクティブな退位置ー最小時間　＜＝　在位置
			if((InPosValue + InOutDurationMinValue) <= CurrentPosValue)
			{
				tRet = true;
			}
			
			return tRet;
		}

		//作位置設定コマンド
		public void SetOutPos()
		{
			OutPosValue = CurrentPosValue;
		}
		//====================================================================================

		private bool CanBackward()
		{
			bool tRet = false;
			//カレント＞在位置
			if(CurrentPosValue > InPosValue)
			{
				tRet = true;
			}

			return tRet;
		}

		private bool CanForward()
		{
			bool tRet = false;
			//カレント＜退位置
			if(CurrentPosValue < OutPosValue)
			{
				tRet = true;
			}

			return tRet;
		}

		//===============================================================================


		#region 画面の表示に影響を与えるボタン関係の表示を更新する
		private void NotifyButtonEnableState()
		{
			// All four flags are recomputed on every change of current, In or Out, because each
			// flag compares two of those values.
			CanSetInPosState = CanSetInPos();
			CanSetOutPosState = CanSetOutPos();
			CanBackwardState = CanBackward();
			CanForwardState = CanForward();
			RaisePropertyChanged(() => CanSetInPosState);
			RaisePropertyChanged(() => CanSetOutPosState);
			RaisePropertyChanged(() => CanBackwardState);
			RaisePropertyChanged(() => CanForwardState);
		}
		#endregion

		#region プレビューを開く
		/// <summary>
		/// Marked unsafe because GetObjectInOutPos receives the addresses of two locals. The order
		/// of calls matters: the duration must be known before any coordinate conversion, and
		/// EndRightEdgeCoord must already hold the slider width because the minimum span is derived
		/// from it.
		/// </summary>
		public unsafe void LoadPreview(IntPtr hEventHandlerFormsHost, IntPtr hPictureBox)
		{
			//プレビュー先に紐付け（イベントハンドラを取得するため）
			Model.SetHandlesToPreview(hEventHandlerFormsHost, hPictureBox);
			//ファイルを開く
			Model.LoadToPreviewObject(TargetFilePath);
			//時間長
			EndPosValue = Model.GetDuration(moviecreatormodel.eTargetObject.kPreview);

			int tFrameRate = Model.GetFrameRate(TargetFilePath); //動画のフレームレートを得る
			long tFrameDurationValue;

			//FPSで余りが出ない事で確認している。
			switch(tFrameRate)
			{
				// 25 and 50 fps use 10,000,000 and every other rate uses 10,010,000. The frame
				// length below is this value divided by the rate: 25 fps gives 400,000 and 30 fps
				// gives 333,666.67.
				case 25:
					tFrameDurationValue = 10000000;
					break;
				case 50:
					tFrameDurationValue = 10000000;
					break;

				default:
					tFrameDurationValue = 10010000;
					break;
			}

			long tFrameDuration = tFrameDurationValue;
			oneframeDurationValue = (double)tFrameDuration / tFrameRate;

            //20201205 変更 最小値が大きいと、切り取った数が大きいと、trim処理で最小値設定し、切りとれない場合を確認。
            long tMinValue = Coord2Value(InOutThumbWidth);
            // The minimum span is the larger of the value covered by the 9-unit thumb width and
            // tFrameDuration, which is the whole constant rather than one frame. With EndPosValue
            // 600,000,000 on a 600-wide slider, the thumb width gives 9,000,000, so 10,010,000
            // wins.
            InOutDurationMinValue = (tMinValue > tFrameDuration) ? tMinValue : tFrameDuration;
            //在位置と退位置の初期値を得る
            long tInPos = 0;
			long tOutPos = 0;
			// The model fills both locals through their pointers. Because the OutPosValue
			// assignment below seeks last, the preview ends up positioned at Out.
			Model.GetObjectInOutPos(TargetObjectGuid, &tInPos, &tOutPos);

			// Out is known before In is set, so the In/Out span is never negative.
			_OutPosValue = tOutPos;
			//在位置設定
			InPosValue = tInPos;
			//作位置設定
			OutPosValue = tOutPos;
		}
		#endregion

		#region プレビュー関連処理
		public override void OnMediaEvent(int eventCode, uint errorCode)
		{
			base.OnMediaEvent(eventCode, errorCode);

			// Only this one event code re-reads the current position from the player; every other
			// code is left to the base handler.
			if(eventCode == 536870914)
			{
				CurrentPosValue = GetSeek();
			}
		}

		/// <summary>
		/// Tracks the player while it plays. At exactly Out it re-seeks to Out. Within
		/// ForceSeekEndMarginPlaying before Out it pauses and snaps to Out, so playback stops at
		/// the trim end instead of running past it. Otherwise current simply follows the player.
		/// </summary>
		protected override void playingTimerTick(object sender, System.EventArgs e)
		{
			//第一位値に変更、最終位置に近い場合はシークする。
			long tSeek = GetSeek();

			if(tSeek == OutPosValue)
			{
				SetSeek(OutPosValue);
				CurrentPosValue = OutPosValue;
			}
			else if((tSeek + ForceSeekEndMarginPlaying) > OutPosValue)
			{
				Pause();
				SetSeek(OutPosValue);
				CurrentPosValue = OutPosValue;
			}
			else
			{
				CurrentPosValue = tSeek;
			}
		}

		//終了位置まで再生したら、在位置から開始すると、良さそう
		public override void Play()
		{
			// Playback restarts from In when the player is at 0, or when either the player
			// position or current is at or past Out; a position inside the range resumes in place.
			if(GetSeek() == 0)
			{
				SetSeek(InPosValue);
			}
			else if(GetSeek() >= OutPosValue)
			{
				SetSeek(InPosValue);
			}
			else if(CurrentPosValue >= OutPosValue)
			{
				SetSeek(InPosValue);
			}

			base.Play();
		}

		//次へ
		public void Next()
		{
			if(IsPlaying)
			{
				Pause();
			}
			Model.Next(moviecreatormodel.eTargetObject.kPreview);
			// After the model steps forward, current is re-read and clamped to Out only; a step
			// that lands before In is left as is.
			CurrentPosValue = GetSeek();

			//スライドショーでコーデックを使ってから、Playerを使うと、少し進んだ状態の座標から始まってしまう。
			if(CurrentPosValue > OutPosValue)
			{
				SetCurrentPosValue(OutPosValue);
			}
		}

		//前へ
		public void Prev()
		{
			if(IsPlaying)
			{
				Pause();
			}
			Model.Prev(moviecreatormodel.eTargetObject.kPreview);
			// Mirror of Next: after stepping back, current is clamped to In only.
			CurrentPosValue = GetSeek();
			//スライドショーでコーデックを使ってから、Playerを使うと、少し進んだ状態の座標から始まってしまう。
			if(CurrentPosValue < InPosValue)
			{
				SetCurrentPosValue(InPosValue);
			}
		}

		//カレント位置を変更して、その位置にシークする。
		public void SetCurrentPosValue(long newValue)
		{
			CurrentPosValue = newValue;
			SetSeek(CurrentPosValue);
		}
		//現在のカレント位置にシークする。
		public void SeekToCurrentPos() { SetSeek(CurrentPosValue); }
        //指定した退位置にシークする。
        public void SeekToOutPos()
        {
            SetSeek(OutPosValue);
            CurrentPosValue = OutPosValue;
        }
        #endregion

        /// <summary>
        /// Pauses, converts the coordinate to a value, snaps it down to a frame start, then clamps
        /// it into In..Out. For example, with In 1,000,000 and Out 5,000,000 on a 600,000,000
        /// timeline that is 600 wide, coordinate 0.5 gives 500,000, which is below In, so current
        /// moves to In.
        /// </summary>
        public void TrytoMoveCurrentPosition(double destCoord)
		{
			Pause();

			long tDestValue = Coord2Value(destCoord);

            //フレーム認識着目
            long tVivDestValue = Value2FrameTop(tDestValue);
            //在位置と退位置の間にある。
            if (InPosValue <= tVivDestValue && tVivDestValue <= OutPosValue )
            {
                //OK
                SetCurrentPosValue(tVivDestValue);
            }
            else
            {
                //指定された座標が在位置よりも左である
                if(tVivDestValue < InPosValue )
                {
                    //在位置に移動
                    SetCurrentPosValue(InPosValue);
                }
                //指定された座標が終了位置よりも右である
                else if (OutPosValue < tVivDestValue )
                {
                    //退位置に移動
                    SetCurrentPosValue(OutPosValue);
                }
            }

        }




    }
}
