namespace moviecreatormodel
{
    using System;
    using System.Collections.Generic;
    using nikonmedia;
    using nikonmoviemaker;

    public partial class CQuaroNex
    {
        /// <summary>
        /// The storyboard holds at most this many items besides the tail colour box.
        /// </summary>
        private const int MaxStoryBoardCount = 100;

        /// <summary>
        /// Image durations of the normal settings (fast, normal, slow), in 100 ns units.
        /// </summary>
        private static readonly long[] ImageDurationTable = { 30000000, 50000000, 100000000 };

        /// <summary>
        /// Repeat counts of the time-lapse settings kRepeat1 to kRepeat5.
        /// </summary>
        private static readonly int[] RepeatCountTable = { 1, 2, 3, 5 };

        /// <summary>
        /// Creates the native objects; the config is read from the file the program was started with,
        /// and the files it names that are missing are listed for GetMissingFileInConfigList.
        /// </summary>
        public unsafe CQuaroNex(string strConfigFilePath)
        {
            this.m_storyBoardGuidList = new List<Guid>();
            this.m_iPlayTimeList = new List<long>();
            this.m_strMissingFileList = new List<string>();
            this.m_strSampleBGMPathList = new List<string>();
            this.m_restoredOrgFilePathList = new List<string>();
            this.m_strOutputFilePath = String.Empty;
            this.m_strBgmFullPathFromSlideShow = String.Empty;
            this.m_bWholeVolumeOn = true;
            this.m_bVideosVolumeOn = true;
            this.m_dDpiRatio = 1.0;
            this.m_eTransitionStyle = eTransitionStyle.kTransitionStandard;
            this.m_eTimeSetting = eTimeSetting.kNormal;
            this.m_pobjMgr = Module1.CreateObjectManager();
            this.m_pobjMgrForExport = Module1.CreateObjectManager();
            this.m_pTimelineObject = Module1.CreateTimelineObject();
            this.m_pPreviewObject = (CNorbelioPreviewObject*)Module1.CreateTimelineObject();
            this.m_bHevcDecodeFileiExist = Module1.HasHevcDecoder();
            if (!String.IsNullOrEmpty(strConfigFilePath))
            {
                this.m_pConfig = Module1.ReadConfigFile(strConfigFilePath);
                this.m_strMissingFileList.AddRange(this.GetFilePathsInConfig().FindAll(path => !System.IO.File.Exists(path)));
            }
            this.AddColorBoxToTail();
        }

        ~CQuaroNex()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseNativeResources()
        {
            this.ReleaseTextObjects();
            Module1.DeleteObjectManager(this.m_pobjMgr);
            this.m_pobjMgr = null;
            Module1.DeleteObjectManager(this.m_pobjMgrForExport);
            this.m_pobjMgrForExport = null;
            Module1.delete(this.m_pTimelineObject, 16ul);
            this.m_pTimelineObject = null;
            Module1.delete(this.m_pPreviewObject, 16ul);
            this.m_pPreviewObject = null;
            Module1.delete(this.m_pConfig, 16ul);
            this.m_pConfig = null;
            Module1.delete(this.m_pRecordManager, 16ul);
            this.m_pRecordManager = null;
            Module1.delete(this.m_pLastRecord, 16ul);
            this.m_pLastRecord = null;
        }

        /// <summary>
        /// The black colour box that ends every storyboard.
        /// </summary>
        private unsafe void AddColorBoxToTailInternal(CNorbelioObjectManager* pMng)
        {
            StoryBoardObjectState tail = new StoryBoardObjectState();
            tail.Kind = StoryBoardKind.ColorBox;
            tail.Duration = ColorBoxLen;
            tail.Color = 0xFF000000;
            Module1.AppendStoryBoardObject(pMng, Module1.CreateStoryBoardObject(tail));
        }

        private unsafe void GetTextInfoFromTextObject(CNorbelioTextObject* pobjText, ref CTextInfo textInfoOut)
        {
            TextObjectState text = Module1.TextObject(pobjText);
            textInfoOut.strText = text.Text;
            textInfoOut.color = System.Drawing.Color.FromArgb((int)text.Color);
            textInfoOut.posHorz = (eTextPos)text.PosHorz;
            textInfoOut.posVert = (eTextPos)text.PosVert;
            textInfoOut.rangeDisp = (eTextDispRange)text.Range;
            textInfoOut.durationDisp = text.End - text.Start;
            textInfoOut.isFontSpecified = text.IsFontSpecified;
            textInfoOut.font = (text.FontName.Length == 0) ? null
                : new System.Drawing.Font(text.FontName, text.FontSize, this.ConvertToFontStyle(text.FontStyle));
        }

        private unsafe CNorbelioStoryBoardObject* GetStoryBoardObjectByGuid(Guid guid)
        {
            return Module1.GetStoryBoardObjectAt(this.m_pobjMgr, this.m_storyBoardGuidList.IndexOf(guid));
        }

        /// <summary>
        /// A movie gives its trimmed in and out points; any other object 0 and its length.
        /// </summary>
        private unsafe void GetObjectInOutPosInternal(CNorbelioStoryBoardObject* pObj, long* nInPos, long* nOutPos)
        {
            StoryBoardObjectState obj = Module1.StoryBoardObject(pObj);
            if (obj == null)
            {
                *(nInPos) = 0;
                *(nOutPos) = 0;
            }
            else if (obj.Kind == StoryBoardKind.Movie)
            {
                *(nInPos) = obj.TrimIn;
                *(nOutPos) = obj.TrimOut;
            }
            else
            {
                *(nInPos) = 0;
                *(nOutPos) = Module1.GetClipLength(this.m_pobjMgr, pObj);
            }
        }

        /// <summary>
        /// Makes the storyboard object of an image or a movie file; null for a movie the engine can't read.
        /// </summary>
        private unsafe CNorbelioStoryBoardObject* CreateMediaObject(string strPath, bool bMovie)
        {
            StoryBoardObjectState obj = new StoryBoardObjectState();
            obj.Path = strPath;
            if (bMovie)
            {
                MovieInfo info = Module1.ReadMovieInfo(strPath);
                if (info == null)
                {
                    return null;
                }
                obj.Kind = StoryBoardKind.Movie;
                obj.SourceDuration = info.Duration;
                obj.TrimOut = info.Duration;
                obj.Duration = info.Duration;
                obj.FrameRate = info.FrameRate;
                obj.Width = info.Width;
                obj.Height = info.Height;
            }
            else
            {
                obj.Kind = StoryBoardKind.Image;
                System.Drawing.Size size = Module1.ReadImageSize(strPath);
                obj.Width = size.Width;
                obj.Height = size.Height;
            }
            return Module1.CreateStoryBoardObject(obj);
        }

        /// <summary>
        /// Adds the config's sources to the storyboard, each with a new guid, before the tail colour box.
        /// Missing files are left out (the constructor listed them); past MaxStoryBoardCount the rest is left out and
        /// bSourceCountIsOver is set. orgFilePathList gets each added item's original path ("" when the
        /// item is the file itself).
        /// </summary>
        private unsafe bool SetupTimelineFromConfig(CNorbelioObjectManager* pMng, bool bAdditional, bool bLoadImages, bool bLoadMovies, bool bForExport, bool* bSourceCountIsOver, List<string> orgFilePathList)
        {
            *(bSourceCountIsOver) = false;
            if (this.m_pConfig == null)
            {
                return false;
            }
            if (!bAdditional)
            {
                this.ResetObjManager(pMng);
                this.m_storyBoardGuidList.Clear();
            }
            else
            {
                Module1.RemoveStoryBoardObjectAt(pMng, Module1.GetStoryBoardObjectCount(pMng) - 1);
            }
            foreach (var source in Module1.ConfigFile(this.m_pConfig).Sources)
            {
                bool bMovie = (source.Key != CNorbelioSourceItem.eSourceType.kIMAGE);
                if ((bMovie && !bLoadMovies) || (!bMovie && !bLoadImages))
                {
                    continue;
                }
                if (!System.IO.File.Exists(source.Value))
                {
                    continue;
                }
                if (this.m_storyBoardGuidList.Count >= MaxStoryBoardCount)
                {
                    *(bSourceCountIsOver) = true;
                    break;
                }
                CNorbelioStoryBoardObject* pObj = this.CreateMediaObject(source.Value, bMovie);
                if (pObj == null)
                {
                    continue;
                }
                Module1.AppendStoryBoardObject(pMng, pObj);
                this.m_storyBoardGuidList.Add(Guid.NewGuid());
                if (orgFilePathList != null)
                {
                    orgFilePathList.Add(String.Empty);
                }
            }
            this.AddColorBoxToTailInternal(pMng);
            return true;
        }

        /// <summary>
        /// Sets the transition into every storyboard object but the first: bRandom picks cut, fade or
        /// wipe for each; otherwise type, kNone turning the transitions off.
        /// </summary>
        private unsafe void TransitionSet(bool bRandom, eNorbelioTransition type)
        {
            Random random = new Random();
            int count = Module1.GetStoryBoardObjectCount(this.m_pobjMgr);
            for (int i = 0; i < count; i++)
            {
                CNorbelioStoryBoardObject* pObj = Module1.GetStoryBoardObjectAt(this.m_pobjMgr, i);
                eNorbelioTransition objType = bRandom ? (eNorbelioTransition)random.Next((int)eNorbelioTransition.kCut, (int)eNorbelioTransition.kWipe + 1) : type;
                if ((i == 0) || (objType == eNorbelioTransition.kNone))
                {
                    this.SetTransitionDisabled(pObj);
                }
                else
                {
                    this.SetTransitionEnabled(pObj, objType);
                }
            }
        }

        /// <summary>
        /// Sets how long images last: the normal settings give 3, 5 or 10 s, or the length that fits
        /// the music; the time-lapse ones repeat each image 1, 2, 3 or 5 times, or as often as fits the
        /// music. An image whose text lasts longer than that at its beginning or end keeps the text's length.
        /// </summary>
        public unsafe void TimeSettingChange(eTimeSetting setting, List<CImageTextDurationInfo> imageTextInfoList)
        {
            this.m_eTimeSetting = setting;
            if (setting == eTimeSetting.kDurationAdjustBgm)
            {
                Module1.SetImageDuration(this.m_pobjMgr, Module1.GetDurationForAdjustBgm(this.m_pobjMgr));
            }
            else if (setting == eTimeSetting.kRepeatAdjustBgm)
            {
                Module1.SetTimelapseRepeatCount(this.m_pobjMgr, Module1.GetLoopCountForAdjustBgm(this.m_pobjMgr));
            }
            else if (this.IsTimeLapseSetting(setting))
            {
                Module1.SetTimelapseRepeatCount(this.m_pobjMgr, RepeatCountTable[(int)setting - (int)eTimeSetting.kRepeat1]);
            }
            else
            {
                Module1.SetImageDuration(this.m_pobjMgr, ImageDurationTable[(int)setting]);
            }
            if (imageTextInfoList != null)
            {
                foreach (CImageTextDurationInfo info in imageTextInfoList)
                {
                    CNorbelioStoryBoardObject* pObj = this.GetStoryBoardObjectByGuid(info.keyGuid);
                    if (pObj != null)
                    {
                        bool bTimed = (info.range == eTextDispRange.kBeginning) || (info.range == eTextDispRange.kEnding);
                        Module1.SetMinimumDuration(pObj, bTimed ? info.duration : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Lays the storyboard on the timeline, the Ken Burns setting applied to every image:
        /// m_iPlayTimeList gets each item's end (the tail colour box is not an item); returns the
        /// timeline's length.
        /// </summary>
        public unsafe long UpdateTimelineObject()
        {
            this.KenBurnsChange(this.m_bKenBurnsEnable);
            long duration = Module1.UpdateTimeline(this.m_pTimelineObject, this.m_pobjMgr);
            List<long> ends = Module1.GetTimelineClipEnds(this.m_pTimelineObject);
            this.m_iPlayTimeList.Clear();
            for (int i = 0; i < this.m_storyBoardGuidList.Count; i++)
            {
                this.m_iPlayTimeList.Add(ends[i]);
            }
            return duration;
        }

        public unsafe eMediaType GetMediaTypeByGuid(Guid guid)
        {
            StoryBoardObjectState obj = Module1.StoryBoardObject(this.GetStoryBoardObjectByGuid(guid));
            if (obj == null)
            {
                return eMediaType.kNoType;
            }
            if (obj.Kind == StoryBoardKind.Movie)
            {
                return eMediaType.kMovieType;
            }
            return (obj.Kind == StoryBoardKind.Image) ? eMediaType.kImageType : eMediaType.kTextClip;
        }

        public unsafe string GetMediaPathByGuid(Guid guid)
        {
            StoryBoardObjectState obj = Module1.StoryBoardObject(this.GetStoryBoardObjectByGuid(guid));
            return (obj == null) ? String.Empty : obj.Path;
        }
    }
}
