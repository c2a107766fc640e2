using System.Collections.Generic;
using moviecreatormodel;
using System.Windows;
using System.IO;
using System;
using System.Windows.Media;
using DalnoLor.MiscUtility;

namespace DalnoLor.ViewModel
{
    public class CNorbelioStoryboardPanelViewModel : CNorbelioViewModelBase
    {
        /// <summary>
        /// サムネイル
        /// </summary>
        private List<ImageSource> Thumbnails;

        public CNorbelioStoryboardPanelViewModel()
        {
            Thumbnails = new List<ImageSource>();
        }

        public List<ImageSource> GetThumbnails()
        {
            return Thumbnails;
        }

        public void SetThumbnails(List<ImageSource> thumbnails)
        {
            Thumbnails.Clear();
            Thumbnails.AddRange(thumbnails);
        }

        public void SetHeadThumbnailImage(ImageSource thumbnailImage)
        {
            Thumbnails[0] = thumbnailImage;
        }

        /// <summary>
        /// ScenePanel ID
        /// </summary>
        public Guid PanelGuid { get; set; }

        /// <summary>
        /// Textクリップの種類
        /// </summary>
        public eTextClipKind TextClipKind { get; set; }

        /// <summary>
        /// キャッシュファイルを用いているかどうか？
        /// </summary>
        public bool IsCacheFileUsing { get; set; }

        /// <summary>
        /// 画像テキスト表示範囲
        /// </summary>
        public eTextDispRange ImageTextRange { get; set; }
        
        /// <summary>
        /// 画像テキスト表示時間
        /// </summary>
        public long ImageTextDuration { get; set; }

        /// <summary>
        /// メディアの種類
        /// </summary>
        public eMediaType MediaType { get; set; }

        private string _DispEditedText;

        /// <summary>
        /// 編集した標題テキストの表示
        /// </summary>
        public string DispEditedText
        {
            get => _DispEditedText;
            set
            {
                _DispEditedText = value;
                IsExistEditedText = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => DispEditedText);
            }
        }

        /// <summary>
        /// ファイル名を表示
        /// </summary>
        public string DispFileNameText { get; private set; }

        /// <summary>
        /// 拡張子を除いたファイル名を表示
        /// </summary>
        public string DispOnlyFileNameText { get; private set; }

        /// <summary>
        /// 拡張子のみを表示
        /// </summary>
        public string DispFileExtensionText { get; private set; }

        /// <summary>
        /// キャッシュフォルダのオリジナルファイル (cache_ の無い) パスを保持
        /// </summary>
        public string OrgFilePathOfCache { get; set; }

        /// <summary>
        /// プレビュー用ファイルフォルダに保存されるファイルのパス
        /// </summary>
        private string _FileFullPath;
        public string FileFullPath
        {
            get => _FileFullPath;
            set
            {
                _FileFullPath = value;
                if (string.IsNullOrWhiteSpace(value))
                {
                    switch (TextClipKind)
                    {
                        case eTextClipKind.kTitleClip:   DispFileNameText = GetString("IDS_AREA_STORYBOAD_TITLE_CLIP_NAME");   break;
                        case eTextClipKind.kTitleClipBgColor:      DispFileNameText = GetString("IDS_AREA_STORYBOAD_ENDING_CLIP_NAME"); break;
                        case eTextClipKind.kMessageClip: DispFileNameText = GetString("IDS_AREA_STORYBOAD_MESSAGE_CLIP_NAME"); break;
                    }
                    DispOnlyFileNameText = string.Empty;
                    DispFileExtensionText = string.Empty;
                }
                else
                {
                    if (IsCacheFileUsing)
                    {
                        // キャッシュ
                        DispFileNameText = Path.GetFileName(OrgFilePathOfCache);
                        DispOnlyFileNameText = Path.GetFileNameWithoutExtension(OrgFilePathOfCache);
                        DispFileExtensionText = Path.GetExtension(OrgFilePathOfCache);
                    }
                    else
                    {
                        DispFileNameText = Path.GetFileName(_FileFullPath);
                        DispOnlyFileNameText = Path.GetFileNameWithoutExtension(_FileFullPath);
                        DispFileExtensionText = Path.GetExtension(_FileFullPath);
                    }
                }

                RaisePropertyChanged(() => DispFileNameText);
                RaisePropertyChanged(() => DispOnlyFileNameText);
                RaisePropertyChanged(() => DispFileExtensionText);
            }
        }

        private bool _IsShowSeparateFileName;
        public bool IsShowSeparateFileName
        {
            get => _IsShowSeparateFileName;
            set
            {
                if (value != _IsShowSeparateFileName)
                {
                    _IsShowSeparateFileName = value;
                    RaisePropertyChanged(() => IsShowSeparateFileName);
                }
            }
        }
        private bool _IsExistEditedText;
        public bool IsExistEditedText
        {
            get => _IsExistEditedText;
            set
            {
                _IsExistEditedText = value;
                IsSomethingEdited = IsExistEditedText || IsTrimmed;
            }
        }

        private bool _IsTrimmed;
        public bool IsTrimmed
        {
            get => _IsTrimmed;
            set
            {
                _IsTrimmed = value;
                IsSomethingEdited = IsExistEditedText || IsTrimmed;
            }
        }

        private bool _IsSomethingEdited;
        private bool IsSomethingEdited
        {
            get => _IsSomethingEdited;
            set
            {
                if (value != _IsSomethingEdited)
                {
                    _IsSomethingEdited = value;
#if true // マウスオーバー中はマウスオーバー中のボタンを表示したいので、ボタンのVisibilityを変更しないようにしてみます
                    if(IsMouseoverNow == false)
#endif
                    SetMovieAndEditIconVisibility();
                }
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                _IsSelected = value;
                RaisePropertyChanged(() => IsSelected);
#if true // マウスオーバー中はマウスオーバー中のボタンを表示したいので、ボタンのVisibilityを変更しないようにしてみます
                if (IsMouseoverNow == false)
#endif
                    SetMovieAndEditIconVisibility();
            }
        }

        public string DispDurationText { get; private set; }
        public unsafe void SetDispDuration()
        {
            Int64 posIn = 0, posOut = 0;
            Model.GetObjectInOutPos(PanelGuid, &posIn, &posOut);
            Int64 duration = posOut - posIn;
            DispDurationText = CNorbelioMiscUtil.PosValueToText(duration, false);
            RaisePropertyChanged(() => DispDurationText);
        }

        /// <summary>
        /// Trim されているか
        /// </summary>
        public void CheckIsTrimmed()
        {
            IsTrimmed = Model.IsMovieTrimmed(PanelGuid);
        }

        private bool _IsMouseoverNow;
        /// <summary>
        /// マウスカーソルが乗っているかどうか
        /// </summary>
        public bool IsMouseoverNow
        {
            get => _IsMouseoverNow;
            set
            {
                if (value != _IsMouseoverNow)
                {
                    _IsMouseoverNow = value;
#if true // マウスオーバーフラグ判定をして、マウスオーバー中なら、マウスオーバー中のボタンを表示したり、マウスオーバー中に非表示にしたいボタンを非表示にしてみます
                    if (value == true)
                    {
                        OnlyMouseoverItemsVisibility = Visibility.Visible;
                        TrimButtonVisibility = MediaType == eMediaType.kMovieType ? Visibility.Visible : Visibility.Hidden;
                        DurationTextVisibility = MediaType == eMediaType.kImageType ? Visibility.Hidden : Visibility.Visible;

                        IconMovieOnNotSelectedVisibility = Visibility.Hidden;
                        IconMovieOnSelectedVisibility = Visibility.Hidden;
                        IconEditedOnNotSelectedVisibility = Visibility.Hidden;
                        IconEditedOnSelectedVisibility = Visibility.Hidden;
                    }
                    else
                    {
                        OnlyMouseoverItemsVisibility = Visibility.Hidden;
                        TrimButtonVisibility = Visibility.Hidden;
                        DurationTextVisibility = Visibility.Hidden;

                        SetMovieAndEditIconVisibility();
                    }

                    RaiseAllVisibilityPropertyChanged();
#endif
                }
            }
        }

        private bool _IsPlayingPanel;
        public bool IsPlayingPanel
        {
            get => _IsPlayingPanel;
            set
            {
                if (value != _IsPlayingPanel)
                {
                    _IsPlayingPanel = value;
                    RaisePropertyChanged(() => IsPlayingPanel);
                }
            }
        }

        private void SetMovieAndEditIconVisibility()
        {
            if (IsSelected == true)
            {
                IconMovieOnSelectedVisibility = MediaType == eMediaType.kMovieType ? Visibility.Visible : Visibility.Hidden;
                IconEditedOnSelectedVisibility = IsSomethingEdited ? Visibility.Visible : Visibility.Hidden;
                IconMovieOnNotSelectedVisibility = Visibility.Hidden;
                IconEditedOnNotSelectedVisibility = Visibility.Hidden;
            }
            else
            {
                IconMovieOnNotSelectedVisibility = MediaType == eMediaType.kMovieType ? Visibility.Visible : Visibility.Hidden;
                IconEditedOnNotSelectedVisibility = IsSomethingEdited ? Visibility.Visible : Visibility.Hidden;
                IconMovieOnSelectedVisibility = Visibility.Hidden;
                IconEditedOnSelectedVisibility = Visibility.Hidden;
            }
            RaiseAllVisibilityPropertyChanged();
        }

        private void RaiseAllVisibilityPropertyChanged()
        {
            RaisePropertyChanged(() => OnlyMouseoverItemsVisibility);
            RaisePropertyChanged(() => TrimButtonVisibility);
            RaisePropertyChanged(() => DurationTextVisibility);
            RaisePropertyChanged(() => IconMovieOnNotSelectedVisibility);
            RaisePropertyChanged(() => IconMovieOnSelectedVisibility);
            RaisePropertyChanged(() => IconEditedOnNotSelectedVisibility);
            RaisePropertyChanged(() => IconEditedOnSelectedVisibility);
        }

        public Visibility OnlyMouseoverItemsVisibility { get; private set; }
        public Visibility TrimButtonVisibility { get; private set; }
        public Visibility DurationTextVisibility { get; private set; }
        public Visibility IconMovieOnNotSelectedVisibility { get; private set; }
        public Visibility IconMovieOnSelectedVisibility { get; private set; }
        public Visibility IconEditedOnNotSelectedVisibility { get; private set; }
        public Visibility IconEditedOnSelectedVisibility { get; private set; }

        public void InitializeVisiblity()
        {
            OnlyMouseoverItemsVisibility = Visibility.Hidden;
            TrimButtonVisibility = Visibility.Hidden;
            DurationTextVisibility = Visibility.Hidden;
            SetMovieAndEditIconVisibility();
            RaiseAllVisibilityPropertyChanged();
        }

        public string GetSidecarFilePath(string strSrcRawFilePath)
        {
            return Model.GetSidecarFilePath(strSrcRawFilePath);
        }

        public string MakeCacheFilePath(Guid guid)
        {
            return Model.MakeCacheFilePath(guid);
        }
    }
}
