/*
 * Backs a window for editing a text overlay on a preview clip. Bound properties for the text, a
 * seven-way position combo, a display range combo (entire, beginning, ending), a duration combo,
 * font and color, and background color are turned into model values, and changes are pushed to the
 * model through UpdateTextOnPreview. InitializePreview must run first: it hands the model the
 * window handles, loads either an existing clip (and, for some kinds, its stored text info) or a
 * temporary color box, and sets ActualClipIn and ActualClipOut, which limit the range choices,
 * seeks and time labels. While LoadTextInfo restores stored values through the same setters,
 * IsLoading suppresses preview refreshes and seeks. FinishEditText reads the final text info back
 * from the model and keeps it as an App-wide default for the clip kind.
 */
using System;
using System.Drawing;
using System.Windows;
using moviecreatormodel;
using DalnoLor.MiscUtility;
using DalnoLor.View;

namespace DalnoLor.ViewModel
{
    /// <summary>
    /// Playback members used here (Play, Pause, Stop, SetSeek, GetSeek, IsPlaying, CurrentPosValue,
    /// EndPosValue, ForceSeekEndMarginPlaying) come from the base class; Play and the timer tick
    /// are overridden to keep playback inside ActualClipIn to ActualClipOut.
    /// </summary>
    class CNorbelioTextSetWindowViewModel : CNorbelioPlayControlableViewModelBase
    {
        //-----------------------------------
        // Public properties
        public CNorbelioTextSetWindowViewModel(TextSetWindow myView) : base(eViewModelKind.kTextSetViewModel)
        {
            // MyView is set first because the CurrentText assignment below reaches
            // UpdateTextOnPreview, which reads MyView.IsLoaded and returns early while the view is
            // not loaded.
            MyView = myView;
            IsTempInputGuideShow = false;
            // _CurrentText starts null, so this assignment differs and runs the full setter rather
            // than being skipped.
            CurrentText = string.Empty;
            // These defaults match index 0 of each combo: centered placement, entire range with
            // the duration combo hidden, and a zero display duration.
            DurationComboVisibility = Visibility.Hidden;
            CurrentVertPos = eTextPos.kCenter;
            CurrentHorzPos = eTextPos.kCenter;
            CurrentRangeValue= eTextDispRange.kEntire;
            CurrentTextDispDuration = 0;
        }

        /// <summary>
        /// Must be set before InitializePreview: true loads the existing clip named by
        /// TargetObjectGuid and TargetFilePath, false builds a temporary color box.
        /// </summary>
        public bool IsModifyTextToStoryboard { get; set; }
        /// <summary>
        /// While true, UpdateTextOnPreview sends an empty string instead of CurrentText; changing
        /// it does not refresh the preview by itself.
        /// </summary>
        public bool IsTempInputGuideShow { get; set; }
        public Font CurrentFont { get; set; }
        public Color CurrentTextColor { get; set; }

        public string GetCurrentFontName()
        {
            return CurrentFont.Name;
        }

        /// <summary>
        /// Only a real change to style, name, size or color replaces the pair and refreshes the
        /// preview, so an equal font in a new object does nothing; a null font drops the whole
        /// call, color included.
        /// </summary>
        public void SetNewUserFontAndColor(Font newFont, Color newColor)
        {
            if (newFont == null) return;

            if(newFont.Style != CurrentFont.Style ||
                newFont.Name != CurrentFont.Name ||
                newFont.Size != CurrentFont.Size || 
                newColor != CurrentTextColor)
            {
                CurrentFont = newFont;
                CurrentTextColor = newColor;

                UpdateTextOnPreview();
            }
        }

        /// <summary>
        /// Called from the IsFontSpecified setter before the new flag is stored. Checking restores
        /// the kept font and color; unchecking first saves the current pair into the keep fields,
        /// then applies the common default font with white text for the title kinds and black for
        /// all others. If nothing has been kept yet, KeepSpecifiedFont is null and
        /// SetNewUserFontAndColor ignores the call.
        /// </summary>
        private void SwitchFontAndColor(bool isSwitchToKeep)
        {
            // Pauses even when the font and color turn out unchanged and no refresh follows.
            Pause();

            Font targetFont;
            Color targetColor;

            if (isSwitchToKeep)
            {
                //キープしておいたユーザー指定に戻す
                targetFont = KeepSpecifiedFont;
                targetColor = KeepSpecifiedTextColor;
            }
            else
            {
                //指定を解除したのでデフォルトフォントにする
                KeepSpecifiedFont = CurrentFont;        //今のユーザー指定をキープしておいて
                KeepSpecifiedTextColor = CurrentTextColor;

                targetFont = App.CommonDefautFont;      //フォント指定しない場合は共通のデフォルトフォントに戻す

                var currentTargetClipKind = TargetTextClipKind;

                if(currentTargetClipKind == eTextClipKind.kTitleClip||
                    currentTargetClipKind == eTextClipKind.kTitleClipBgColor)
                {
                    targetColor = Color.White;
                }
                else
                {
                    targetColor = Color.Black;
                }
            }
            // Goes through SetNewUserFontAndColor, so the preview refreshes only when the target
            // differs from the current pair.
            SetNewUserFontAndColor(targetFont, targetColor);
        }

        /// <summary>
        /// Background color sent with the text; InitializePreview sets it directly without a
        /// refresh, UpdateBgColor sets it with one.
        /// </summary>
        public Color CurrentBgColor { get; set; }

        /// <summary>
        /// Refreshes the preview only when the color actually changes.
        /// </summary>
        public void UpdateBgColor(Color newBgColor)
        {
            if(newBgColor != CurrentBgColor)
            {
                CurrentBgColor = newBgColor;
                UpdateTextOnPreview();
            }
        }

        //-----------------------------------
        //View Binded properties

        //背景色
        private Visibility _BGColorVisibility;
        public Visibility BGColorVisibility
        {
            get => _BGColorVisibility;
            set
            {
                _BGColorVisibility = value;
                RaisePropertyChanged(() => BGColorVisibility);
            }
        }

        //文字フォント・色指定のチェックボックスのon/off
        private bool _IsFontSpecified;
        public bool IsFontSpecified
        {
            get => _IsFontSpecified;
            set
            {
                // Runs on every assignment, even one that repeats the current value, and before
                // the field changes, so the font swap and its preview refresh happen first.
                SwitchFontAndColor(value);
                _IsFontSpecified = value;
                RaisePropertyChanged(() => IsFontSpecified);
            }
        }

        //文字列の内容
        private string _CurrentText;
        public string CurrentText
        {
            get => _CurrentText;
            set
            {
                // Compares the raw incoming text; the cleanup below runs only when it differs from
                // what is stored.
                if (value != _CurrentText)
                {
                    //文字列に漢字だったはずのゴミが残っている場合はそれを消す
                    for(int i=0;i< value.Length;)
                    {
                        // 0xDB40 is a high surrogate. It and the next char are removed together,
                        // and i is not advanced, so a following pair is checked too. A lone 0xDB40
                        // as the last char is removed alone.
                        if(value[i] == 0xDB40)
                        {
                            // Math.Min limits the removal to one char when 0xDB40 is last, e.g.
                            // length 5 and i 4 gives Remove(4, 1).
                            value=value.Remove(i, Math.Min(2, value.Length - i));
                        }
                        else
                        {
                            i++;
                        }

                    }
                    // Example: "a" + 0xDB40 + 0xDC20 + "b" is stored as "ab".
                    _CurrentText = value;
                    RaisePropertyChanged(() => CurrentText);
                    UpdateTextOnPreview();
                }
            }
        }

        //Positionコンボボックスの操作
        private int _IndexOfPositionCombo;
        /// <summary>
        /// The getter is private, so the view only writes it, and an unchanged index does nothing.
        /// OnChangeTextPosition runs before the preview refresh so the new placement is the one
        /// sent.
        /// </summary>
        public int IndexOfPositionCombo
        {
            private get => _IndexOfPositionCombo;
            set
            {
                if(value != _IndexOfPositionCombo)
                {
                    _IndexOfPositionCombo = value;
                    OnChangeTextPosition();
                    RaisePropertyChanged(() => IndexOfPositionCombo);
                    UpdateTextOnPreview();
                }
            }
        }
        /// <summary>
        /// Placement sent to the model; kept in step with IndexOfPositionCombo by
        /// OnChangeTextPosition and RestoreTextPosition.
        /// </summary>
        private eTextPos CurrentVertPos { get; set; }
        private eTextPos CurrentHorzPos { get; set; }

        /// <summary>
        /// Index 0 is centered both ways, 1 to 3 are the vertical kHead row and 4 to 6 the vertical
        /// kTail row, each with horizontal kHead, kCenter, kTail in turn; e.g. 6 gives kTail/kTail.
        /// Any other index leaves the placement as it was.
        /// </summary>
        private void OnChangeTextPosition()
        {
            switch (IndexOfPositionCombo)
            {
                case 0:
                    CurrentVertPos = eTextPos.kCenter;
                    CurrentHorzPos = eTextPos.kCenter;
                    break;
                case 1:
                    CurrentVertPos = eTextPos.kHead;
                    CurrentHorzPos = eTextPos.kHead;
                    break;
                case 2:
                    CurrentVertPos = eTextPos.kHead;
                    CurrentHorzPos = eTextPos.kCenter;
                    break;
                case 3:
                    CurrentVertPos = eTextPos.kHead;
                    CurrentHorzPos = eTextPos.kTail;
                    break;
                case 4:
                    CurrentVertPos = eTextPos.kTail;
                    CurrentHorzPos = eTextPos.kHead;
                    break;
                case 5:
                    CurrentVertPos = eTextPos.kTail;
                    CurrentHorzPos = eTextPos.kCenter;
                    break;
                case 6:
                    CurrentVertPos = eTextPos.kTail;
                    CurrentHorzPos = eTextPos.kTail;
                    break;
            }
        }

        /// <summary>
        /// Inverse of OnChangeTextPosition, used when loading stored text info. A vertical kCenter
        /// always selects 0, and the setter then rewrites the horizontal value too, so
        /// kCenter/kTail comes back as kCenter/kCenter; if the index already matches, the setter
        /// does nothing and the loaded placement stays.
        /// </summary>
        private void RestoreTextPosition()
        {
            if(CurrentVertPos == eTextPos.kCenter)
            {
                IndexOfPositionCombo = 0;
            }
            else if(CurrentVertPos == eTextPos.kHead)
            {
                if(CurrentHorzPos == eTextPos.kHead)
                {
                    IndexOfPositionCombo = 1;
                }
                else if(CurrentHorzPos == eTextPos.kCenter)
                {
                    IndexOfPositionCombo = 2;
                }
                else if(CurrentHorzPos == eTextPos.kTail)
                {
                    IndexOfPositionCombo = 3;
                }
            }
            else if(CurrentVertPos == eTextPos.kTail)
            {
                if (CurrentHorzPos == eTextPos.kHead)
                {
                    IndexOfPositionCombo = 4;
                }
                else if (CurrentHorzPos == eTextPos.kCenter)
                {
                    IndexOfPositionCombo = 5;
                }
                else if (CurrentHorzPos == eTextPos.kTail)
                {
                    IndexOfPositionCombo = 6;
                }
            }
        }

        //表示タイプコンボボックスの操作
        //Durationの初期値は3秒

        private int _IndexOfRangeCombo;
        /// <summary>
        /// Private getter, written only by the view and by restore code. OnChangeRange sets
        /// CurrentRangeValue first, then the duration index is reset to 0 so OnChangeDuration
        /// recomputes the duration and seek for the new range.
        /// </summary>
        public int IndexOfRangeCombo
        {
            private get => _IndexOfRangeCombo;
            set
            {
                if (value != _IndexOfRangeCombo)
                {
                    _IndexOfRangeCombo = value;
                    RaisePropertyChanged(() => IndexOfRangeCombo);
                    OnChangeRange();
                    // Forces the next IndexOfDurationCombo assignment to recompute even if its
                    // index stays 0; e.g. switching range from 0 to 1 while the duration index is
                    // 0 still yields 30000000 and a seek to ActualClipIn.
                    IsRangeChanged = true;

                    IndexOfDurationCombo = 0;
                    // DurationComboVisibility has a plain setter with no notification, so its
                    // change from OnChangeRange is announced here.
                    RaisePropertyChanged(() => DurationComboVisibility);
                }
            }
        }

        private bool _IsBeginningSelectable;
        /// <summary>
        /// Set only by SetRangeSelectability, always together with IsEndingSelectable and to the
        /// same value.
        /// </summary>
        public bool IsBeginningSelectable
        {
          get => _IsBeginningSelectable;
          private set
          {
            _IsBeginningSelectable = value;
            RaisePropertyChanged(() => IsBeginningSelectable);
          }
        }
        private bool _IsEndingSelectable;
        public bool IsEndingSelectable
        {
          get => _IsEndingSelectable;
          private set
          {
            _IsEndingSelectable = value;
            RaisePropertyChanged(() => IsEndingSelectable);
          }
        }
        /// <summary>
        /// Display range sent to the model: kEntire, kBeginning or kEnding from the combo, or any
        /// value loaded from stored text info, including kNoSpecified.
        /// </summary>
        private eTextDispRange CurrentRangeValue { get; set; }

        /// <summary>
        /// Indices other than 0 to 2 leave the range and the duration combo visibility unchanged.
        /// </summary>
        private void OnChangeRange()
        {
            switch (IndexOfRangeCombo)
            {
                case 0:
                    CurrentRangeValue = eTextDispRange.kEntire;
                    DurationComboVisibility = Visibility.Hidden;
                    break;
                case 1:
                    CurrentRangeValue = eTextDispRange.kBeginning;
                    DurationComboVisibility = Visibility.Visible;
                    break;
                case 2:
                    CurrentRangeValue = eTextDispRange.kEnding;
                    DurationComboVisibility = Visibility.Visible;
                    break;
            }
        }

        public Visibility DurationComboVisibility { get; private set; }

        //Duration3秒を初期値とする
        private int _IndexOfDurationCombo;
        /// <summary>
        /// Private getter. A new index recomputes the duration and refreshes the preview; a
        /// repeated index does so only right after a range change. IsRangeChanged is cleared on
        /// every assignment, so it affects one assignment only.
        /// </summary>
        public int IndexOfDurationCombo
        {
            private get => _IndexOfDurationCombo;
            set
            {
                if(value != _IndexOfDurationCombo)
                {
                    _IndexOfDurationCombo = value;
                    OnChangeDuration();
                    UpdateTextOnPreview();
                    RaisePropertyChanged(() => IndexOfDurationCombo);
                }
                else if (IsRangeChanged)
                {
                    OnChangeDuration();
                    UpdateTextOnPreview();
                }
                IsRangeChanged = false;
            }
        }
        /// <summary>
        /// Set by IndexOfRangeCombo and consumed by the next IndexOfDurationCombo assignment.
        /// </summary>
        private bool IsRangeChanged;

        /// <summary>
        /// Display length sent to the model, in the same units as ActualClipIn and ActualClipOut
        /// since it is subtracted from ActualClipOut; 0 for the entire range.
        /// </summary>
        private long CurrentTextDispDuration { get; set; }

        /// <summary>
        /// Picks 30000000, 50000000 or 70000000 for duration index 0, 1 or 2 (any other index keeps
        /// the previous value) and, unless loading, seeks to where the text appears: ActualClipIn
        /// for kBeginning, ActualClipOut minus the duration for kEnding. Example: clip 0 to
        /// 100000000, kEnding, index 1 seeks to 50000000.
        /// </summary>
        private void OnChangeDuration()
        {
            // The entire range always uses 0 and never seeks.
            if(CurrentRangeValue == eTextDispRange.kEntire)
            {
                CurrentTextDispDuration = 0;
                return;
            }

            switch (IndexOfDurationCombo)
            {
                case 0:
                    CurrentTextDispDuration = 30000000;
                    break;
                case 1:
                    CurrentTextDispDuration = 50000000;
                    break;
                case 2:
                    CurrentTextDispDuration = 70000000;
                    break;
            }

            if (!IsLoading)
            {
                if(CurrentRangeValue == eTextDispRange.kBeginning)
                {
                    SetCurrentPosValue(ActualClipIn);
                }
                else if(CurrentRangeValue == eTextDispRange.kEnding)
                {
                    SetCurrentPosValue(ActualClipOut - CurrentTextDispDuration);
                }
            }

        }
        /// <summary>
        /// Duration from the loaded text info, zeroed when longer than the clip;
        /// RestoreRangeAndDuration matches it against the three duration values.
        /// </summary>
        private long TempTextDuration;
        /// <summary>
        /// Sets the range combo first, which resets the duration index to 0 when the range index
        /// changes, then picks the duration index from TempTextDuration; a value matching none of
        /// the three keeps whatever index the range step left. Example: stored kEnding with
        /// 70000000 gives range index 2 and duration index 2.
        /// </summary>
        private void RestoreRangeAndDuration()
        {
            // Copied before the switch because setting IndexOfRangeCombo runs OnChangeRange, which
            // rewrites CurrentRangeValue.
            var currentRange = CurrentRangeValue;
            switch(currentRange)
            {
                case eTextDispRange.kEntire:
                // kNoSpecified shares index 0 with kEntire; if the index is already 0 the setter
                // does nothing and kNoSpecified stays in CurrentRangeValue.
                case eTextDispRange.kNoSpecified:
                    IndexOfRangeCombo = 0;
                    break;
                case eTextDispRange.kBeginning:
                    IndexOfRangeCombo = 1;
                    if(TempTextDuration == 30000000)
                    {
                        IndexOfDurationCombo = 0;
                    }
                    else if (TempTextDuration == 50000000)
                    {
                        IndexOfDurationCombo = 1;
                    }
                    else if (TempTextDuration == 70000000)
                    {
                        IndexOfDurationCombo = 2;
                    }
                    break;
                case eTextDispRange.kEnding:
                    IndexOfRangeCombo = 2;
                    if (TempTextDuration == 30000000)
                    {
                        IndexOfDurationCombo = 0;
                    }
                    else if (TempTextDuration == 50000000)
                    {
                        IndexOfDurationCombo = 1;
                    }
                    else if (TempTextDuration == 70000000)
                    {
                        IndexOfDurationCombo = 2;
                    }
                    break;
            }
        }

        //デフォルトではSpecifyの3つ(3秒,5秒,7秒)が使用可能になっているが
        //現地点で70フレーム(7秒)ならば両方使用可になり、50フレームなら5秒まで使用可能
        //そして30フレーム以下では何も指定できず、Notspecifyにしなければならない
        private bool _Is5SecSelectable;
        /// <summary>
        /// Set only by SetRangeSelectability from the clip length.
        /// </summary>
        public bool Is5SecSelectable
        {
            get => _Is5SecSelectable;
            private set
            {
                _Is5SecSelectable = value;
                RaisePropertyChanged(() => Is5SecSelectable);
            }
        }

        private bool _Is7SecSelectable;
        public bool Is7SecSelectable
        {
            get => _Is7SecSelectable;
            private set
            {
                _Is7SecSelectable = value;
                RaisePropertyChanged(() => Is7SecSelectable);
            }
        }
        /// <summary>
        /// Only kOtherClip clips can use a beginning or ending range; other kinds disable both and
        /// return without touching the 5 and 7 flags. For kOtherClip the length ActualClipOut minus
        /// ActualClipIn is compared with each duration value, e.g. a length of 60000000 enables
        /// beginning, ending and the 5 option but not the 7 one.
        /// </summary>
        private void SetRangeSelectability()
        {
            if (TargetTextClipKind != eTextClipKind.kOtherClip) 
            {
                IsBeginningSelectable = false;
                IsEndingSelectable = false;
                return;
            }
            //開始前、終了後がクリップ内で実現できるかどうかはオブジェクトのデュレーション(秒数)つまりフレーム数による
            //オブジェクトの秒数がSpecifyのそれよりも同じか大きい場合は使用可能になる
            var actualFrame = ActualClipOut - ActualClipIn;
            if (actualFrame >= 30000000)
            {
                IsBeginningSelectable = true;
                IsEndingSelectable = true;
            }
            if(actualFrame >= 50000000)
            {
                Is5SecSelectable = true;
            }
            if (actualFrame >= 70000000)
            {
                Is7SecSelectable = true;
            }

            //オブジェクトの秒数がSpecifyのそれ以下の場合は、比較の後ろ側を段階的に使用不可として、最後に最前方の比較対象がfalseならば、デフォルトのnotSpecifyを選択
            if (actualFrame < 70000000)
            {
                Is7SecSelectable = false;
            }
            if (actualFrame < 50000000)
            {
                Is5SecSelectable = false;
            }
            // Shorter than the smallest duration, so no partial range fits at all.
            if (actualFrame < 30000000)
            {
                // Index 0 is the entire range; through the setter this also hides the duration
                // combo and resets the duration index, unless the index was 0 already.
                IndexOfRangeCombo = default(int);
                //Beginning/EndingもOFFにする
                IsBeginningSelectable = false;
                IsEndingSelectable = false;
            }
        }

        //-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-.-
        //クリップパラメータ変更時用の設定・操作
        //TargetObjectGuid/TargetFilePathは
        //既存のクリップを変更する場合にセットされる予定
        public Guid TargetObjectGuid { private get; set; }
        /// <summary>
        /// TargetObjectGuid and TargetFilePath are read only by InitializePreview, and only when
        /// IsModifyTextToStoryboard is true.
        /// </summary>
        public string TargetFilePath { private get; set; }
        /// <summary>
        /// Decides the default text color, the stored background color, whether ranges are offered
        /// and where FinishEditText saves the result.
        /// </summary>
        public eTextClipKind TargetTextClipKind { get; set; }

        //これまでのやり方
        public CTextInfo NewTextInfoContainer { get; set; }

        /// <summary>
        /// Absolute in and out positions of the previewed clip, set in InitializePreview; their
        /// difference is the clip length used for range limits, and both bound seeking and
        /// playback.
        /// </summary>
        public long ActualClipIn { get; private set; }
        public long ActualClipOut { get; private set; }

        //-----------------------------------
        // Public method
        public void UpdatePreviewObject()
        {
            // The play state is recorded before Pause so playback resumes only if it was running;
            // the cached preview image is cleared before the text is sent again.
            var isPlaying = false;
            if (IsPlaying)
            {
                Pause();
                isPlaying = true;
            }
            Model.ClearCacheImage(eTargetObject.kPreview);
            UpdateTextOnPreview();
            if (isPlaying) Play();
        }

        /// <summary>
        /// Must run after IsModifyTextToStoryboard, TargetTextClipKind and, for an existing clip,
        /// TargetObjectGuid and TargetFilePath are set. The model returns results through pointers
        /// to locals, hence unsafe.
        /// </summary>
        public unsafe void InitializePreview(IntPtr hEventHandlerFormsHost, IntPtr hPictureBox)
        {
            Model.SetHandlesToPreview(hEventHandlerFormsHost, hPictureBox);

            if (IsModifyTextToStoryboard)
            {
                var isBgClip = false;
                Model.LoadToPreviewObjectForText(TargetObjectGuid, TargetFilePath, &isBgClip);

                long tmpIn;
                long tmpOut;
                Model.GetObjectInOutPos(TargetObjectGuid, &tmpIn, &tmpOut);
                ActualClipIn = tmpIn;
                ActualClipOut = tmpOut;

                // Runs after ActualClipIn and ActualClipOut are known, since it compares their
                // difference.
                SetRangeSelectability();

                CurrentBgColor = Model.GetExistingBgColor();
                // Stored text info is loaded only for a background clip or a title kind; other
                // existing clips keep the constructor defaults.
                if (isBgClip || 
                    TargetTextClipKind == eTextClipKind.kTitleClip || //TargetTextClipKindもTargetFilePathをセットしてからじゃないと取得できない
                    TargetTextClipKind == eTextClipKind.kTitleClipBgColor)
                {
                    CTextInfo info = default(CTextInfo);
                    Model.GetExistingTextInfo(ref info);
                    LoadTextInfo(info);
                }
            }
            else
            {
                //カラー背景クリップは一番最後に作成したタイトル時のを使う
                switch (TargetTextClipKind)
                {
                    case eTextClipKind.kTitleClip:
                    case eTextClipKind.kTitleClipBgColor:
                        CurrentBgColor = App.StoredBgColorForTitleEnding;
                        break;
                    case eTextClipKind.kMessageClip:
                        CurrentBgColor = App.StoredBgColorForMessage;
                        break;
                }

                // A new text starts at position 0, and the value returned by
                // LoadTempColorBoxToPreview becomes the out position.
                ActualClipIn = 0;
                ActualClipOut = Model.LoadTempColorBoxToPreview(CurrentBgColor);

                SetRangeSelectability();
            }

            // Position labels are relative to the clip, so the start shows 0 and the end shows out
            // − in; EndPosValue is the absolute end, like the slider and the seek positions.
            CurrentPosTextForText = CNorbelioMiscUtil.PosValueToText(0);
            EndPosValue = ActualClipOut;
            EndPosTextForText = CNorbelioMiscUtil.PosValueToText(ActualClipOut - ActualClipIn);
            
        }
        /// <summary>
        /// Sets IsLoading so the setters used below neither refresh the preview nor seek, then
        /// restores placement, range and duration, font, color and text in that order, and
        /// refreshes once at the end. Font and color are also copied into the keep fields so
        /// checking IsFontSpecified before any uncheck restores the loaded pair.
        /// </summary>
        public void LoadTextInfo(CTextInfo textInfo)
        {
            IsLoading = true;

            //position
            CurrentHorzPos = textInfo.posHorz;
            CurrentVertPos = textInfo.posVert;

            RestoreTextPosition();

            if(TargetTextClipKind == eTextClipKind.kOtherClip)
            {
                CurrentRangeValue = textInfo.rangeDisp;
            }
            else
            {
                CurrentRangeValue = eTextDispRange.kEntire;     //タイトルやエンディングは変更不可だし、仮にエンティアだった場合でもフレーム数による比較を行って、クリップインのコントロールで完結しているのでOnChangeDisplayRangeは実行不要
            }

            TempTextDuration = textInfo.durationDisp;
            // A stored duration longer than the clip is dropped and the entire range used; e.g. a
            // clip 40000000 long with a stored 50000000 falls back to kEntire.
            if (TempTextDuration > (ActualClipOut - ActualClipIn))
            {
                TempTextDuration = 0;
                CurrentRangeValue = eTextDispRange.kEntire;
            }

            RestoreRangeAndDuration();

            CurrentFont = textInfo.font;
            CurrentTextColor = textInfo.color;

            CurrentText = textInfo.strText;

            KeepSpecifiedFont = CurrentFont;
            KeepSpecifiedTextColor = CurrentTextColor;

            IsLoading = false;

            UpdateTextOnPreview();
        }

        /// <summary>
        /// Does nothing until the view has loaded and while LoadTextInfo runs; otherwise pauses and
        /// sends every current value to the model in one call.
        /// </summary>
        public void UpdateTextOnPreview()
        {
            if (!MyView.IsLoaded || IsLoading) return;
            Pause();

            var setText = (IsTempInputGuideShow) ? string.Empty : CurrentText;

            Model.UpdatePreviewObjectWithText(setText, CurrentVertPos, CurrentHorzPos, CurrentFont, CurrentTextColor, CurrentRangeValue, CurrentTextDispDuration, CurrentBgColor);
        }

        private string _CurrentPosTextForText;
        public string CurrentPosTextForText
        {
          get
          {
            return _CurrentPosTextForText;
          }
          private set
          {
            _CurrentPosTextForText = value;
            RaisePropertyChanged(() => CurrentPosTextForText);
          }
        }

        private string _EndPosTextForText;
        public string EndPosTextForText
        {
            get => _EndPosTextForText;
            private set
            {
                _EndPosTextForText = value;
                RaisePropertyChanged(() => EndPosTextForText);
            }
        }

        /// <summary>
        /// Seeks and labels the position relative to the clip start; e.g. ActualClipIn 20000000 and
        /// a new value 50000000 format 30000000 for the label.
        /// </summary>
        public void SetCurrentPosValue(long newValue)
        {
            CurrentPosValue = newValue;
            SetSeek(CurrentPosValue);
            CurrentPosTextForText = CNorbelioMiscUtil.PosValueToText(CurrentPosValue - ActualClipIn);
        }
        /// <summary>
        /// Keeps playback from running past ActualClipOut: within ForceSeekEndMarginPlaying of the
        /// end it pauses and snaps to the end, e.g. out 100, margin 5 and seek 97 gives 102 &gt;
        /// 100, so the position becomes 100. The label is always relative to ActualClipIn.
        /// </summary>
        protected override void playingTimerTick(object sender, EventArgs e)
        {
            var currentSeek = GetSeek();
            if (currentSeek == ActualClipOut)
            {
                CurrentPosValue = ActualClipOut;
            }
            else if (currentSeek + ForceSeekEndMarginPlaying > ActualClipOut)
            {
                Pause();
                SetSeek(ActualClipOut);

                CurrentPosValue = ActualClipOut;        //ここ足して終端部に来てスライダーが無くなる不具合を解消
            }
            else
            {
                CurrentPosValue = currentSeek;
            }
            CurrentPosTextForText = CNorbelioMiscUtil.PosValueToText(CurrentPosValue - ActualClipIn);
        }

        public override void Play()
        {
            // Restarts from ActualClipIn when the seek is at 0 or the player or slider is at or
            // past the end; otherwise playback resumes where it is.
            if (GetSeek() == 0 || GetSeek() >= ActualClipOut || CurrentPosValue >= ActualClipOut)
            {
                SetSeek(ActualClipIn);
            }
            base.Play();
        }

        /// <summary>
        /// Stops playback and, on OK, takes the final text info from the model rather than from
        /// these properties, marks it with IsFontSpecified and saves it as the App default for the
        /// clip kind. The model's FinishEditText is called for OK and cancel alike.
        /// </summary>
        public void FinishEditText(bool bOK)
        {
            Stop();

            if (bOK) 
            {
                //タイトルやエンディングはホワイトなどが多いので白色でも出力できるように対応
                CTextInfo newTextInfo = default(CTextInfo);
                Model.GetNewTextInfo(ref newTextInfo);
                newTextInfo.isFontSpecified = IsFontSpecified;
                NewTextInfoContainer = newTextInfo;

                Color newBgColor = Color.Transparent;
                // Only title and message kinds take a background color from the model; kOtherClip
                // keeps Transparent.
                if (TargetTextClipKind != eTextClipKind.kOtherClip)
                {
                    newBgColor = Model.GetNewBgColor();
                }

                switch (TargetTextClipKind)
                {
                    case eTextClipKind.kTitleClip:
                    case eTextClipKind.kTitleClipBgColor:
                        App.IsTitleEndingFontSpecified = IsFontSpecified;
                        App.StoredTextInfoForTitleEnding = newTextInfo;
                        App.StoredBgColorForTitleEnding = newBgColor;         //カラークリップにした時のためにこっちも変えておいて(動かす時用)
                        break;
                    case eTextClipKind.kMessageClip:
                        // Blank text does not replace the stored text default, but the message
                        // background is saved regardless.
                        if (!string.IsNullOrWhiteSpace(newTextInfo.strText))
                        {
                            App.IsMessageClipFontSpecified = IsFontSpecified;
                            App.StoredTextInfoForMessage = newTextInfo;
                        }
                        App.StoredBgColorForMessage = newBgColor;               //カラーボックスにしようとした時のためにこっちもずっと保持しておく
                        break;
                    case eTextClipKind.kOtherClip:

                        if (!string.IsNullOrWhiteSpace(newTextInfo.strText))
                        {
                            App.IsOtherClipFontSpecified = IsFontSpecified;
                            App.StoredTextInfoForOthers = newTextInfo;
                        }

                        break;
                }
            }
            Model.FinishEditText(bOK, IsFontSpecified);
        }


        //-----------------------------------
        // Private properties
        private TextSetWindow MyView;
        /// <summary>
        /// User font kept while the font checkbox is off and restored when it is checked;
        /// LoadTextInfo also sets it.
        /// </summary>
        private Font KeepSpecifiedFont;
        private Color KeepSpecifiedTextColor;
        /// <summary>
        /// True only inside LoadTextInfo; blocks preview refreshes and seeks.
        /// </summary>
        private bool IsLoading;
    }
}
