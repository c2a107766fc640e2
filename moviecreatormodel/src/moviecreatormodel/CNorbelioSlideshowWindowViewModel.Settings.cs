using System;
using System.Runtime.InteropServices;

namespace moviecreatormodel
{
    public unsafe partial class CNorbelioSlideshowWindowViewModel
    {
        /// <summary>
        /// Stops and frees the engine, and lets go of the event delegate that Initialize pinned.
        /// The model stays. Safe to call repeatedly.
        /// </summary>
        public void FreeEngine()
        {
            if (m_pEngine != null)
            {
                Module1.FreeSlideshowEngine(m_pEngine);
                m_pEngine = null;
            }
            if (m_gch.IsAllocated)
            {
                m_gch.Free();
            }
        }

        /// <summary>
        /// Initializes the model and engine from the program's config, and joins the engine to the
        /// delegate that receives its events; the delegate is pinned in m_gch until FreeEngine.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Initialize(CQuaroNex pModel, SlideshowEngineDelegate engineDelegate, IntPtr hNotifyWnd)
        {
            if (!InitializeForOnlyConfig(pModel))
                return false;

            m_gch = GCHandle.Alloc(engineDelegate);
            Module1.ConnectSlideshowEngine(m_pEngine, m_pModel, engineDelegate);

            GC.KeepAlive(this);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool PreparePreview(IntPtr hRenderWnd)
        {
            if (!IsInitialized())
                return false;

            Module1.SetSlideshowRenderWindow(m_pEngine, hRenderWnd);

            GC.KeepAlive(this);
            return Module1.IsPreparePreview(m_pEngine);
        }

        /// <summary>
        /// Switches the sound between on and mute.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool VolumeChange()
        {
            if (!IsInitialized())
                return false;

            Module1.SetSlideshowMute(m_pEngine, !Module1.IsSlideshowMute(m_pEngine));

            GC.KeepAlive(this);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsMute()
        {
            return IsInitialized() && Module1.IsSlideshowMute(m_pEngine);
        }

        /// <summary>
        /// The position shown as "n/m": the current picture counted from 1.
        /// </summary>
        public int GetCurrentPosition()
        {
            return GetCurrentTimelineIndex() + 1;
        }

        public int GetSourceCount()
        {
            if (m_pModel == null)
                return 0;
            return Module1.SlideshowModel(m_pModel).Timeline.Count;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsContinutiy()
        {
            return GetSettingInt("continuity", 0) != 0;
        }

        public void SetContinutiy([MarshalAs(UnmanagedType.U1)] bool bContinuity)
        {
            SetSetting("continuity", bContinuity);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsPlayBGM()
        {
            return GetSettingInt("playBGM", 0) != 0;
        }

        public void SetPlayBGM([MarshalAs(UnmanagedType.U1)] bool bPlay)
        {
            SetSetting("playBGM", bPlay);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsPlayMovie()
        {
            return GetSettingInt("playMovie", 0) != 0;
        }

        public void SetPlayMovie([MarshalAs(UnmanagedType.U1)] bool bPlay)
        {
            SetSetting("playMovie", bPlay);
        }

        public string GetBGMPath()
        {
            return (m_pModel == null) ? string.Empty : Module1.GetSlideshowSetting(m_pModel, "bgmPath", string.Empty);
        }

        /// <summary>
        /// The music's folder is kept with it, for SaveBGMFolder.
        /// </summary>
        public void SetBGMPath(string path)
        {
            SetSetting("bgmPath", path ?? string.Empty);
            if (!string.IsNullOrEmpty(path))
                SetSetting("bgmFolder", System.IO.Path.GetDirectoryName(path));
        }

        public string GetBGMFolder()
        {
            return (m_pModel == null) ? string.Empty : Module1.GetSlideshowSetting(m_pModel, "bgmFolder", string.Empty);
        }

        /// <summary>
        /// Seconds each picture is shown: 3, 5 or 10.
        /// </summary>
        public int GetDuration()
        {
            return GetSettingInt("duration", 5);
        }

        public void SetDuration(int duration)
        {
            SetSetting("duration", duration);
        }

        /// <summary>
        /// The movie editor's time setting of the same picture duration: 3 s fast, 5 s normal, 10 s slow.
        /// </summary>
        public eTimeSetting GetTimeSetting()
        {
            switch (GetDuration())
            {
            case 3:
                return eTimeSetting.kFast;
            case 10:
                return eTimeSetting.kSlow;
            default:
                return eTimeSetting.kNormal;
            }
        }

        private int GetSettingInt(string key, int defaultValue)
        {
            return (m_pModel == null) ? defaultValue : Module1.GetSlideshowSettingInt(m_pModel, key, defaultValue);
        }

        private void SetSetting(string key, object value)
        {
            if (m_pModel != null)
                Module1.SetSlideshowSetting(m_pModel, key, value);
        }
    }
}
