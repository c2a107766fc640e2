/*
 * Keeps an ordered storyboard in a native object manager in step with a managed list of GUIDs, and
 * holds the settings around it: transition style, time setting, volume flags, slide-show inputs,
 * screen handles and sizes. Move and copy first remove the trailing entry of the native
 * storyboard, edit it, then re-append a colour box through AddColorBoxToTailInternal, so the GUID
 * list lines up index for index with the native entries in front of that tail. Each structural
 * edit ends with ResetAllObjectTransition, which applies m_eTransitionStyle to every object. Other
 * members map a playback position to a storyboard index, load saved records and config counts,
 * build cache and sidecar paths, and release native resources on dispose.
 */
namespace moviecreatormodel
{
    using System;
    using nikonmedia;
    using nikonmoviemaker;
    using nikonxml;
    
    
    public partial class CQuaroNex : IDisposable
    {
        
        private bool m_bLocalizeStringsLoaded;
        
        private unsafe CNorbelioObjectManager* m_pobjMgr;
        
        private unsafe CNorbelioObjectManager* m_pobjMgrForExport;
        
        private unsafe CNorbelioTimelineObject* m_pTimelineObject;
        
        private unsafe CNorbelioPreviewObject* m_pPreviewObject;
        
        private IntPtr m_hMainWindow;
        
        private IntPtr m_hTimelineReceivableWpfCtrl;
        
        private IntPtr m_hTimelineScreen;
        
        private int m_iTimelineScreenWidth;
        
        private int m_iTimelineScreenHeight;
        
        private double m_dDpiRatio;
        
        private IntPtr m_hPreviewReceivableWpfCtrl;
        
        private IntPtr m_hPreviewScreen;
        
        private string m_strAdditionTargetPath;
        
        private unsafe CNorbelioMovieBoxObject* m_pobjMovie;
        
        private unsafe CNorbelioImageBoxObject* m_pobjImage;
        
        private unsafe CNorbelioColorBoxObject* m_pobjColor;
        
        private uint m_orgBgColor;
        
        private uint m_newBgColor;
        
        private eNorbelioMediaBoxType m_typeTextSetTargetMedia;
        
        private long m_iTrimmedIn;
        
        private long m_iTrimmedOut;
        
        private long m_iMovieDurationForText;
        
        private unsafe CNorbelioTextObject* m_pobjTextOrg;
        
        private unsafe CNorbelioTextObject* m_pobjTextNew;
        
        private IntPtr m_hExportProgressReceivableWpfCtrl;
        
        /// <summary>
        /// One GUID per user storyboard item, in native order; its indexes are passed straight to
        /// the native manager, so every edit must change both lists the same way.
        /// </summary>
        private System.Collections.Generic.List<System.Guid> m_storyBoardGuidList;
        
        private bool m_bKenBurnsEnable;
        
        /// <summary>
        /// Read by ResetAllObjectTransition. Set directly by SetTransitionStyleFromSlideShow, which
        /// does not reapply transitions, or by TransitionChange, which does.
        /// </summary>
        private eTransitionStyle m_eTransitionStyle;
        
        private eTimeSetting m_eTimeSetting;
        
        private string m_strBgmFullPathFromSlideShow;
        
        /// <summary>
        /// Read as rising end positions, one per storyboard item: the head of item i is entry i-1,
        /// and item 0 starts at 0.
        /// </summary>
        private System.Collections.Generic.List<long> m_iPlayTimeList;
        
        private bool m_bWholeVolumeOn;
        
        private bool m_bVideosVolumeOn;
        
        private unsafe CNorbelioConfigFile* m_pConfig;
        
        private System.Collections.Generic.List<string> m_strMissingFileList;
        
        private System.Collections.Generic.List<string> m_strSampleBGMPathList;
        
        private unsafe CNorbelioRecordManager* m_pRecordManager;
        
        private string m_strOutputFilePath;
        
        private unsafe CNorbelioRecordRoot* m_pLastRecord;
        
        private System.Collections.Generic.List<string> m_restoredOrgFilePathList;
        
        private bool m_bHevcEncodeFileiExist;
        
        private bool m_bHevcDecodeFileiExist;
        
        /// <summary>
        /// These statics get their values in the static constructor at the end of this part.
        /// </summary>
        private static int PreviewObjectScreenWidth;
        
        private static int PreviewObjectScreenHeight;
        
        private static long ColorBoxLen;
        
        private static int ON_VOLUME_VALUE;
        
        private static int OFF_VOLUME_VALUE;
        
        private void Destroy()
        {
            this.ReleaseNativeResources();
        }
        
        /// <summary>
        /// Returns the live list, not a copy, so changes made by a caller change the index mapping
        /// used by the delete and move methods.
        /// </summary>
        public System.Collections.Generic.List<System.Guid> GetStoryBoardGuidList()
        {
            return this.m_storyBoardGuidList;
        }
        
        /// <summary>
        /// Returns -1 when the GUID is absent.
        /// </summary>
        public int GetStoryBoardIndexByGuid(System.Guid guid)
        {
            return this.m_storyBoardGuidList.IndexOf(guid);
        }
        
        /// <summary>
        /// The tail is taken off before the move so the native indexes cover only user items, then
        /// re-added as a fresh colour box. The GUID list is then edited the same way: for [A,B,C]
        /// moved from 0 to 2, removing A gives [B,C], and 2 &gt;= Count 2, so A is appended, giving
        /// [B,C,A].
        /// </summary>
        public unsafe void MoveStoryboardObject(int fromIndex, int toIndex)
        {
            System.Guid guid;
            int tailIndex = Module1.GetStoryBoardObjectCount(this.m_pobjMgr) - 1;
            Module1.RemoveStoryBoardObjectAt(this.m_pobjMgr, tailIndex);
            Module1.MoveStoryBoardObject(this.m_pobjMgr, fromIndex, toIndex);
            this.AddColorBoxToTailInternal(this.m_pobjMgr);
            this.ResetAllObjectTransition();
            guid = this.m_storyBoardGuidList[fromIndex];
            this.m_storyBoardGuidList.RemoveAt(fromIndex);
            if ((toIndex >= this.m_storyBoardGuidList.Count))
            {
                this.m_storyBoardGuidList.Add(guid);
            }
            else
            {
                this.m_storyBoardGuidList.Insert(toIndex, guid);
            }
        }
        
        /// <summary>
        /// The tail is re-added whatever the copy returns. The GUID list and transitions change
        /// only when the native code returns 0. The raw code is returned cast to eObjMngResultCode,
        /// so the two must share numbering.
        /// </summary>
        public unsafe eObjMngResultCode CopyStoryboardObject(int fromIndex, int toIndex, System.Guid newGuid)
        {
            int copyResult;
            int tailIndex = Module1.GetStoryBoardObjectCount(this.m_pobjMgr) - 1;
            Module1.RemoveStoryBoardObjectAt(this.m_pobjMgr, tailIndex);
            copyResult = Module1.CopyStoryBoardObject(this.m_pobjMgr, fromIndex, toIndex);
            this.AddColorBoxToTailInternal(this.m_pobjMgr);
            if ((copyResult == 0))
            {
                this.ResetAllObjectTransition();
                this.m_storyBoardGuidList.Insert(toIndex, newGuid);
            }
            return ((eObjMngResultCode)(copyResult));
        }
        
        /// <summary>
        /// No tail handling is needed here: an index found in the GUID list is always below the
        /// trailing native entry.
        /// </summary>
        public unsafe bool DeleteStoryBoardObject(System.Guid targetGuid)
        {
            int index;
            bool result = false;
            index = this.m_storyBoardGuidList.IndexOf(targetGuid);
            if ((index >= 0))
            {
                Module1.RemoveStoryBoardObjectAt(this.m_pobjMgr, index);
                this.m_storyBoardGuidList.Remove(targetGuid);
                this.ResetAllObjectTransition();
                result = true;
            }
            return result;
        }
        
        /// <summary>
        /// The index is looked up again for each GUID because earlier removals shift later items. A
        /// GUID that is missing, or listed twice, gives -1 on lookup and is skipped. Transitions
        /// are reset once, even when nothing was removed.
        /// </summary>
        public unsafe bool DeleteStoryBoardObjects(System.Collections.Generic.List<System.Guid> targetGuidList)
        {
            int index;
            bool result = false;
            foreach (System.Guid guid in targetGuidList)
            {
                index = this.m_storyBoardGuidList.IndexOf(guid);
                if ((index >= 0))
                {
                    Module1.RemoveStoryBoardObjectAt(this.m_pobjMgr, index);
                    this.m_storyBoardGuidList.Remove(guid);
                    result = true;
                }
            }
            this.ResetAllObjectTransition();
            return result;
        }
        
        /// <summary>
        /// When no original text object is held, textInfoOut is left as the caller passed it.
        /// </summary>
        public unsafe void GetExistingTextInfo(ref CTextInfo textInfoOut)
        {
            if ((this.m_pobjTextOrg != null))
            {
                this.GetTextInfoFromTextObject(this.m_pobjTextOrg, ref textInfoOut);
            }
        }
        
        public unsafe void GetNewTextInfo(ref CTextInfo textInfoOut)
        {
            if ((this.m_pobjTextNew != null))
            {
                this.GetTextInfoFromTextObject(this.m_pobjTextNew, ref textInfoOut);
            }
        }
        
        public void SetHandlesToTimeline(IntPtr hEventReceiver, IntPtr hScreen)
        {
            this.m_hTimelineReceivableWpfCtrl = hEventReceiver;
            this.m_hTimelineScreen = hScreen;
        }
        
        public void SetHandleForExportProgress(IntPtr hEventReceiver)
        {
            this.m_hExportProgressReceivableWpfCtrl = hEventReceiver;
        }
        
        public unsafe void GetObjectInOutPos(System.Guid guid, long* nInPos, long* nOutPos)
        {
            this.GetObjectInOutPosInternal(this.GetStoryBoardObjectByGuid(guid), nInPos, nOutPos);
        }
        
        /// <summary>
        /// Counts UTF-8 bytes, not characters: 250 ASCII characters give false, while 126 two-byte
        /// characters give 252 bytes and true.
        /// </summary>
        public bool IsContainsPathLengthTooLong(string strMoviePath)
        {
            return (250 < System.Text.Encoding.GetEncoding("UTF-8").GetByteCount(strMoviePath));
        }
        
        public unsafe void TransitionChange(eTransitionStyle CurrentStyle)
        {
            // The style must be stored before ResetAllObjectTransition, because that method reads
            // m_eTransitionStyle. Timelapse mode is on only for kTimeLapse.
            this.m_eTransitionStyle = CurrentStyle;
            this.ResetAllObjectTransition();
            Module1.SetTimelapseMode(this.m_pobjMgr, (eTransitionStyle.kTimeLapse == CurrentStyle));
        }
        
        /// <summary>
        /// A negative int wraps to a large unsigned value in the cast.
        /// </summary>
        public unsafe void TimelapseImageDurationChange(int unDuration)
        {
            Module1.SetTimelapseImageDuration(this.m_pobjMgr, ((uint)(unDuration)));
        }
        
        /// <summary>
        /// Any target other than kTimeline gives the preview object.
        /// </summary>
        public unsafe CNorbelioElementObject* GetTargetElement(eTargetObject target)
        {
            if ((target == eTargetObject.kTimeline))
            {
                return ((CNorbelioElementObject*)(this.m_pTimelineObject));
            }
            return ((CNorbelioElementObject*)(this.m_pPreviewObject));
        }
        
        /// <summary>
        /// Returns the first index whose end is beyond iCurrentPos. With [5,12,20], position 12
        /// gives 2, because 12 &lt; 12 fails. A position past every end gives the last index, and
        /// an empty list gives -1.
        /// </summary>
        public int GetPlayingStoryboardIndex(long iCurrentPos)
        {
            int result = (this.m_iPlayTimeList.Count - 1);
            for (int index = 0; index < this.m_iPlayTimeList.Count; index++)
            {
                if ((iCurrentPos < this.m_iPlayTimeList[index]))
                {
                    result = index;
                    break;
                }
            }
            return result;
        }
        
        public int GetPlayTimeListCount()
        {
            return this.m_iPlayTimeList.Count;
        }
        
        /// <summary>
        /// Seeks only when the index is in range and its head lies before the timeline duration.
        /// Otherwise nothing moves and false is returned.
        /// </summary>
        public bool SeekToStoryboardHeadPosition(int targetIndex)
        {
            long headPosition;
            bool result = false;
            if (((targetIndex >= 0) 
                        && (targetIndex < this.m_iPlayTimeList.Count)))
            {
                if ((0 == targetIndex))
                {
                    headPosition = 0;
                }
                else
                {
                    headPosition = this.m_iPlayTimeList[(targetIndex - 1)];
                }
                if ((headPosition < this.GetDuration(eTargetObject.kTimeline)))
                {
                    this.SetSeek(eTargetObject.kTimeline, headPosition);
                    result = true;
                }
            }
            return result;
        }
        
        public unsafe bool ExistsImageMedia()
        {
            return Module1.ExistsImageMedia(this.m_pobjMgr);
        }
        
        public void SetSampleMusicFilePathList(System.Collections.Generic.List<string> SampleBGMPathList)
        {
            this.m_strSampleBGMPathList = SampleBGMPathList;
        }
        
        public unsafe void SetBgmTotalDuration(long nDurationMsec)
        {
            Module1.SetBgmTotalDuration(this.m_pobjMgr, nDurationMsec);
        }
        
        /// <summary>
        /// Both pointers are written without checks, so the caller must pass valid storage.
        /// </summary>
        public unsafe void GetDurationAndLoopCountForAdjustBgm(long* nDuration, uint* unLoopCount)
        {
            *(nDuration) = Module1.GetDurationForAdjustBgm(this.m_pobjMgr);
            *(unLoopCount) = ((uint)(Module1.GetLoopCountForAdjustBgm(this.m_pobjMgr)));
        }
        
        public void SetNewTimelineScreenSize(int newWidth, int newHeight)
        {
            this.m_iTimelineScreenWidth = newWidth;
            this.m_iTimelineScreenHeight = newHeight;
        }
        
        public void ApplyDpiRatioForScreen(double dpiRatio)
        {
            this.m_dDpiRatio = dpiRatio;
        }
        
        /// <summary>
        /// The cast passes the eMovieSize value by its number, so the two enums must use the same
        /// numbering.
        /// </summary>
        public unsafe eMovieSize GetSuitableMovieSize(eMovieSize canditateMovieSize)
        {
            return ((eMovieSize)(Module1.GetSuitableMovieSize(this.m_pobjMgr, ((eNorbelioStdCreateMovieSizeIndex)(canditateMovieSize)))));
        }
        
        public unsafe int GetSuitableFrameRate(bool bAcceptHighRate)
        {
            return Module1.GetSuitableFrameRate(this.m_pobjMgr, bAcceptHighRate);
        }
        
        public void SetWholeVolume(bool bVolumeOn)
        {
            this.m_bWholeVolumeOn = bVolumeOn;
        }
        
        public void SetVideosVolume(bool bVolumeOn)
        {
            this.m_bVideosVolumeOn = bVolumeOn;
        }
        
        /// <summary>
        /// GetTempPath ends with a separator, so plain concatenation gives a valid path named by
        /// the GUID's default string form.
        /// </summary>
        public string MakeCacheFilePath(System.Guid guid)
        {
            return (System.IO.Path.GetTempPath() 
                        + (guid.ToString() + ".JPG"));
        }
        
        /// <summary>
        /// Puts the sidecar in a subfolder next to the source and keeps the full file name: a
        /// source at C:\a\b.NEF maps to C:\a\NKSC_PARAM\b.NEF.nksc.
        /// </summary>
        public string GetSidecarFilePath(string strSrcFilePath)
        {
            string fileName = System.IO.Path.GetFileName(strSrcFilePath);
            return (System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(strSrcFilePath), "NKSC_PARAM"), fileName) 
                        + ".nksc");
        }
        
        public System.Collections.Generic.List<string> GetRestoredOrgFilePathList()
        {
            return this.m_restoredOrgFilePathList;
        }
        
        public void SetTransitionStyleFromSlideShow(eTransitionStyle style)
        {
            this.m_eTransitionStyle = style;
        }
        
        public void SetTimeSettingFromSlideShow(eTimeSetting setting)
        {
            this.m_eTimeSetting = setting;
        }
        
        public void SetBgmPathFromSlideShow(string strBgmFullPath)
        {
            this.m_strBgmFullPathFromSlideShow = strBgmFullPath;
        }
        
        public eTransitionStyle GetTransitonStyle()
        {
            return this.m_eTransitionStyle;
        }
        
        public eTimeSetting GetTimeSetting()
        {
            return this.m_eTimeSetting;
        }
        
        public string GetSlideShowBgmPath()
        {
            return this.m_strBgmFullPathFromSlideShow;
        }
        
        /// <summary>
        /// Without a loaded config, this and GetImageCountFromConfig return 0.
        /// </summary>
        public unsafe int GetMovieCountFromConfig()
        {
            if ((this.m_pConfig != null))
            {
                return ((int)(Module1.GetMovieCount(this.m_pConfig)));
            }
            return 0;
        }
        
        public unsafe int GetImageCountFromConfig()
        {
            if ((this.m_pConfig != null))
            {
                return ((int)(Module1.GetImageCount(this.m_pConfig)));
            }
            return 0;
        }
        
        public System.Collections.Generic.List<string> GetMissingFileInConfigList()
        {
            return this.m_strMissingFileList;
        }
        
        public void ClearMissingFileInConfigList()
        {
            this.m_strMissingFileList.Clear();
        }
        
        /// <summary>
        /// TimeSettingChange runs even if setup failed. Transitions are reset only on success.
        /// </summary>
        public unsafe bool SetupTimelineFromConfigForPreview(bool bAdditional, bool* bSourceCountIsOver, System.Collections.Generic.List<string> orgFilePathList)
        {
            bool bSucceeded = this.SetupTimelineFromConfig(this.m_pobjMgr, bAdditional, true, true, false, bSourceCountIsOver, orgFilePathList);
            this.TimeSettingChange(this.m_eTimeSetting, null);
            if (bSucceeded)
            {
                this.ResetAllObjectTransition();
            }
            return bSucceeded;
        }
        
        public bool ExecuteSlideShow()
        {
            return false;
        }
        
        /// <summary>
        /// The counts are read once before each loop. Removing at 0 that many times empties each
        /// list as later items shift down. Nothing happens for a null manager.
        /// </summary>
        private unsafe void ResetObjManager(CNorbelioObjectManager* pMng)
        {
            if ((pMng != null))
            {
                int storyBoardObjectCount = Module1.GetStoryBoardObjectCount(pMng);
                for (int i = 0; i < storyBoardObjectCount; i++)
                {
                    Module1.RemoveStoryBoardObjectAt(pMng, 0);
                }
                int subObjectCount = Module1.GetSubObjectCount(pMng);
                for (int i = 0; i < subObjectCount; i++)
                {
                    Module1.RemoveSubObjectAt(pMng, 0);
                }
                Module1.ResetState(pMng);
                Module1.SetChangedFlag(pMng, true);
            }
        }
        
        public unsafe CNorbelioConfigFile* GetConfigFile()
        {
            return this.m_pConfig;
        }
        
        /// <summary>
        /// Removes both plain and edited movie sources. Unlike the count getters, this does not
        /// test m_pConfig for null.
        /// </summary>
        public unsafe void RemoveMovieFromConfigFile()
        {
            Module1.RemoveSourceItems(this.m_pConfig, CNorbelioSourceItem.eSourceType.kMOVIE);
            Module1.RemoveSourceItems(this.m_pConfig, CNorbelioSourceItem.eSourceType.kEDITED_MOVIE);
        }
        
        /// <summary>
        /// Fails for a negative index or a null errFiles, and listBGM is not checked. The
        /// storyboard loads before the presentation. The record is released on every path after it
        /// is fetched, and the output path is cleared only on full success.
        /// </summary>
        public unsafe bool LoadModel(int index, System.Collections.Generic.List<CAudioItemData> listBGM, System.Collections.Generic.List<string> errFiles)
        {
            if (((index >= 0) 
                        && (errFiles != null)))
            {
                CNorbelioRecordRoot* pRecord = Module1.GetRecordAt(this.m_pRecordManager, index);
                if ((pRecord == null))
                {
                    return false;
                }
                if (!this.LoadStoryBoard(pRecord, errFiles))
                {
                    Module1.ReleaseRecord(this.m_pRecordManager, pRecord);
                    return false;
                }
                if (!this.LoadPresentation(pRecord, listBGM))
                {
                    Module1.ReleaseRecord(this.m_pRecordManager, pRecord);
                    return false;
                }
                Module1.ReleaseRecord(this.m_pRecordManager, pRecord);
                this.m_strOutputFilePath = System.String.Empty;
                return true;
            }
            return false;
        }
        
        public unsafe bool CanLockData(int index)
        {
            if ((this.m_pRecordManager == null))
            {
                return false;
            }
            return Module1.CanLockRecordAt(this.m_pRecordManager, index);
        }
        
        public unsafe bool ChangeLockData(int index, bool bLock)
        {
            if ((this.m_pRecordManager == null))
            {
                return false;
            }
            // Any return code below 4096 counts as success, here and in DeleteRestoreInfo.
            return (Module1.LockRecordAt(this.m_pRecordManager, index, bLock) < 4096);
        }
        
        public unsafe bool DeleteRestoreInfo(int index)
        {
            if ((this.m_pRecordManager == null))
            {
                return false;
            }
            return (Module1.DeleteRecordAt(this.m_pRecordManager, true, index) < 4096);
        }
        
        public bool IsVideoVolumeOn()
        {
            return this.m_bVideosVolumeOn;
        }
        
        public bool IsEnableKenburns()
        {
            return this.m_bKenBurnsEnable;
        }
        
        public void SetOutputFilePath(string filePath)
        {
            this.m_strOutputFilePath = filePath;
        }
        
        /// <summary>
        /// Sets a start and stop centre and zoom for one preset. With bWide, types 1 to 4 start at
        /// zoom 1.5 on a centre 0.1 off the middle on each axis (type 2 starts at 0.6, 0.4) and end
        /// centred at zoom 1. Otherwise type 1 pans Y from 0.25 to 0.75 at zoom 1, and type 2 pans
        /// the reverse. Any other type writes nothing, so the callers' values stay.
        /// </summary>
        private unsafe void KenBurnsParamSet(bool bWide, int lType, float* fStartCenterCoordX, float* fStartCenterCoordY, float* fStartZoomRate, float* fStopCenterCoordX, float* fStopCenterCoordY, float* fStopZoomRate)
        {
            if (bWide)
            {
                if ((lType == 1))
                {
                    *(fStartCenterCoordX) = 0.4F;
                    *(fStartCenterCoordY) = 0.4F;
                    *(fStartZoomRate) = 1.5F;
                    *(fStopCenterCoordX) = 0.5F;
                    *(fStopCenterCoordY) = 0.5F;
                    *(fStopZoomRate) = 1F;
                }
                else
                {
                    if ((lType == 2))
                    {
                        *(fStartCenterCoordX) = 0.6F;
                        *(fStartCenterCoordY) = 0.4F;
                        *(fStartZoomRate) = 1.5F;
                        *(fStopCenterCoordX) = 0.5F;
                        *(fStopCenterCoordY) = 0.5F;
                        *(fStopZoomRate) = 1F;
                    }
                    else
                    {
                        if ((lType == 3))
                        {
                            *(fStartCenterCoordX) = 0.6F;
                            *(fStartCenterCoordY) = 0.6F;
                            *(fStartZoomRate) = 1.5F;
                            *(fStopCenterCoordX) = 0.5F;
                            *(fStopCenterCoordY) = 0.5F;
                            *(fStopZoomRate) = 1F;
                        }
                        else
                        {
                            if ((lType == 4))
                            {
                                *(fStartCenterCoordX) = 0.4F;
                                *(fStartCenterCoordY) = 0.6F;
                                *(fStartZoomRate) = 1.5F;
                                *(fStopCenterCoordX) = 0.5F;
                                *(fStopCenterCoordY) = 0.5F;
                                *(fStopZoomRate) = 1F;
                            }
                        }
                    }
                }
            }
            else
            {
                if ((lType == 1))
                {
                    *(fStartCenterCoordX) = 0.5F;
                    *(fStartCenterCoordY) = 0.25F;
                    *(fStartZoomRate) = 1F;
                    *(fStopCenterCoordX) = 0.5F;
                    *(fStopCenterCoordY) = 0.75F;
                    *(fStopZoomRate) = 1F;
                }
                else
                {
                    if ((lType == 2))
                    {
                        *(fStartCenterCoordX) = 0.5F;
                        *(fStartCenterCoordY) = 0.75F;
                        *(fStartZoomRate) = 1F;
                        *(fStopCenterCoordX) = 0.5F;
                        *(fStopCenterCoordY) = 0.25F;
                        *(fStopZoomRate) = 1F;
                    }
                }
            }
        }
        
        private unsafe void AddColorBoxToTail()
        {
            this.AddColorBoxToTailInternal(this.m_pobjMgr);
        }
        
        /// <summary>
        /// Type, a fixed duration of 10000000 and the enabled flag are set together.
        /// SetTransitionDisabled sets them back to kNone, 0 and false. Both do nothing for null.
        /// </summary>
        private unsafe void SetTransitionEnabled(CNorbelioStoryBoardObject* pTargetObject, eNorbelioTransition type)
        {
            if ((pTargetObject != null))
            {
                Module1.SetTransitionType(pTargetObject, type);
                Module1.SetTransitionDuration(pTargetObject, 10000000);
                Module1.SetTransitionEnabled(pTargetObject, true);
            }
        }
        
        private unsafe void SetTransitionDisabled(CNorbelioStoryBoardObject* pTargetObject)
        {
            if ((pTargetObject != null))
            {
                Module1.SetTransitionType(pTargetObject, eNorbelioTransition.kNone);
                Module1.SetTransitionDuration(pTargetObject, 0);
                Module1.SetTransitionEnabled(pTargetObject, false);
            }
        }
        
        /// <summary>
        /// Maps the style to a native transition: standard gives kCut, fade gives kFade, wipe gives
        /// kWipe and time-lapse gives kNone, each with false. Any other style passes true with
        /// kNone.
        /// </summary>
        private void ResetAllObjectTransition()
        {
            if ((this.m_eTransitionStyle == eTransitionStyle.kTransitionStandard))
            {
                this.TransitionSet(false, eNorbelioTransition.kCut);
            }
            else
            {
                if ((this.m_eTransitionStyle == eTransitionStyle.kFadeinFadeout))
                {
                    this.TransitionSet(false, eNorbelioTransition.kFade);
                }
                else
                {
                    if ((this.m_eTransitionStyle == eTransitionStyle.kWipe))
                    {
                        this.TransitionSet(false, eNorbelioTransition.kWipe);
                    }
                    else
                    {
                        if ((this.m_eTransitionStyle == eTransitionStyle.kTimeLapse))
                        {
                            this.TransitionSet(false, eNorbelioTransition.kNone);
                        }
                        else
                        {
                            this.TransitionSet(true, eNorbelioTransition.kNone);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Shifts the FontStyle bits up by one, and ConvertToFontStyle shifts them back:
        /// Bold|Italic is 3, stored as 6, and read back as 3.
        /// </summary>
        private short ConvertToStyleShortValue(System.Drawing.FontStyle styleSrc)
        {
            return ((short)((System.Convert.ToInt16(styleSrc) << 1)));
        }
        
        private System.Drawing.FontStyle ConvertToFontStyle(short valueStyleSrc)
        {
            return ((System.Drawing.FontStyle)((valueStyleSrc >> 1)));
        }
        
        /// <summary>
        /// Starts from the trimmed range and shortens one end by the display duration: with in 100,
        /// out 500 and duration 150, kBeginning gives 100..250, kEnding gives 350..500, and any
        /// other range keeps 100..500. The result is not clamped to the trimmed range.
        /// </summary>
        private unsafe void CalcTimeInfo(CNorbelioTextObject* pobjTextOut, eTextDispRange rangeTextDisp, long iTextDispDuration)
        {
            long inPos = this.m_iTrimmedIn;
            long outPos = this.m_iTrimmedOut;
            if ((rangeTextDisp == eTextDispRange.kBeginning))
            {
                outPos = (inPos + iTextDispDuration);
            }
            else
            {
                if ((rangeTextDisp == eTextDispRange.kEnding))
                {
                    inPos = (outPos - iTextDispDuration);
                }
            }
            Module1.SetTimeRange(pobjTextOut, inPos, outPos, false);
        }
        
        /// <summary>
        /// True only for the repeat settings. The fast, normal, slow and BGM-duration settings, and
        /// any value not listed, give false.
        /// </summary>
        private bool IsTimeLapseSetting(eTimeSetting setting)
        {
            bool result;
            if (((((eTimeSetting.kFast == setting) 
                        || (eTimeSetting.kNormal == setting)) 
                        || (eTimeSetting.kSlow == setting)) 
                        || (eTimeSetting.kDurationAdjustBgm == setting)))
            {
                result = false;
            }
            else
            {
                if (((((eTimeSetting.kRepeat1 == setting) 
                            || (eTimeSetting.kRepeat2 == setting)) 
                            || (eTimeSetting.kRepeat3 == setting)) 
                            || (eTimeSetting.kRepeat5 == setting) 
                            || (eTimeSetting.kRepeatAdjustBgm == setting)))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        
        /// <summary>
        /// GetExtension keeps the dot, and the comparison ignores case, so ".NEF" and ".nrw" both
        /// match.
        /// </summary>
        private bool IsRawFile(string strTargetFilePath)
        {
            string strExtension;
            bool result = false;
            strExtension = System.IO.Path.GetExtension(strTargetFilePath);
            if (((0 == System.String.Compare(strExtension, ".nef", true)) 
                        || (0 == System.String.Compare(strExtension, ".nrw", true))))
            {
                result = true;
            }
            return result;
        }
        
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches reach ReleaseNativeResources, directly or through Destroy, so native
            // memory is released whether this is called from Dispose or from elsewhere.
            if (disposing)
            {
                this.Destroy();
            }
            else
            {
                this.ReleaseNativeResources();
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer call is suppressed because the native resources were already released
            // by Dispose(true).
            System.GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Fixed values used across the class: the preview size, the colour-box length and the on
        /// and off volume levels.
        /// </summary>
        static CQuaroNex()
        {
            ON_VOLUME_VALUE = 256;
            PreviewObjectScreenHeight = 240;
            PreviewObjectScreenWidth = 427;
            ColorBoxLen = 50000000;
            OFF_VOLUME_VALUE = 0;
        }
    }
}
