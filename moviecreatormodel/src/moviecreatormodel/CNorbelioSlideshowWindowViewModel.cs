/*
 * Wraps a native slideshow model and engine behind a managed view model, with both objects
 * allocated through Module1.@new and freed through Module1.delete. InitializeForOnlyConfig builds
 * the model from the config file of a CQuaroNex and loads config and BGM into it. It creates the
 * engine only if that load succeeds. The two pointers, m_pModel and m_pEngine, are the state every
 * other method shares. Playback and query calls run only when both pointers are set, Save* calls
 * need only the model, and the window accessors treat the model pointer as a config pointer.
 * Uninitialize, reached from Dispose or the finalizer, frees the engine first and then the model.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace moviecreatormodel
{
    public unsafe partial class CNorbelioSlideshowWindowViewModel : IDisposable
    {
        /// <summary>
        /// Both native pointers start null, so every guarded method returns its default until
        /// InitializeForOnlyConfig succeeds.
        /// </summary>
        public CNorbelioSlideshowWindowViewModel()
        {
            m_pEngine = null;
            m_pModel = null;
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization. It frees
        /// the native objects through the same Uninitialize path.
        /// </summary>
        ~CNorbelioSlideshowWindowViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns false without allocating when pModel is null or has no config file. Otherwise
        /// the new model is stored in m_pModel even if InitializeConfigAndBGM fails. In that case
        /// no engine is built and IsInitialized stays false, but the Save* methods, which check
        /// only m_pModel, can still reach the model. The return value is the result of the
        /// config-and-BGM step.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool InitializeForOnlyConfig(CQuaroNex pModel)
        {
            if (pModel == null)
                return false;

            IntPtr p_moduleLoadType = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]);
            p_moduleLoadType.ToPointer();

            CNorbelioConfigFile* pConfigFile = pModel.GetConfigFile();
            if (pConfigFile == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            // Raw block of 224 bytes. The same count is passed to delete here and in Uninitialize,
            // so all three must stay in step.
            CNorbelioSlideshowModel* pNewModel = (CNorbelioSlideshowModel*)Module1.@new(224ul);
            CNorbelioSlideshowModel* pNewModelInitialized;
            bool isModelConstructed = false;
            // If InitializeSlideshowModel throws, isModelConstructed is still false when the
            // finally block runs, so the raw block is deleted before the exception leaves. On
            // success the finally block does nothing and ownership passes to m_pModel.
            try
            {
                if (pNewModel != null)
                {
                    pNewModelInitialized = Module1.InitializeSlideshowModel(pNewModel);
                }
                else
                {
                    // A failed allocation yields a null model, which is still stored and passed to
                    // the config step below.
                    pNewModelInitialized = null;
                }
                isModelConstructed = true;
            }
            finally
            {
                if (!isModelConstructed)
                {
                    Module1.delete(pNewModel, 224ul);
                }
            }
            // The model is stored before the config step so that Uninitialize can free it whether
            // or not that step succeeds.
            m_pModel = pNewModelInitialized;
            bool isInitialized = Module1.InitializeConfigAndBGM(pNewModelInitialized, pConfigFile);

            if (isInitialized)
            {
                // Built with the same guarded pattern as the model but with 208 bytes, and only
                // after config and BGM loaded.
                CNorbelioSlideshowEngine* pNewEngine = (CNorbelioSlideshowEngine*)Module1.@new(208ul);
                CNorbelioSlideshowEngine* pNewEngineInitialized;
                bool isEngineConstructed = false;
                try
                {
                    if (pNewEngine != null)
                    {
                        pNewEngineInitialized = Module1.InitializeSlideshowEngine(pNewEngine);
                    }
                    else
                    {
                        pNewEngineInitialized = null;
                    }
                    isEngineConstructed = true;
                }
                finally
                {
                    if (!isEngineConstructed)
                    {
                        Module1.delete(pNewEngine, 208ul);
                    }
                }
                m_pEngine = pNewEngineInitialized;
            }

            // Keeps this object reachable until the native calls above return, so the finalizer
            // cannot free the pointers in mid-call. Most methods below end the same way.
            GC.KeepAlive(this);
            return isInitialized;
        }

        /// <summary>
        /// Releases the engine first, then the model's BGM, its config and finally its memory, in
        /// that order. m_pModel is reset to null, so a second call, such as Dispose after an
        /// explicit Uninitialize, skips the model part.
        /// </summary>
        public void Uninitialize()
        {
            FreeEngine();

            if (m_pModel != null)
            {
                CNorbelioSlideshowModel* pModel = m_pModel;
                Module1.FreeBGM(pModel);
                if (pModel != null)
                {
                    Module1.FreeConfig(pModel);
                    Module1.delete(pModel, 224ul);
                }
                m_pModel = null;
            }
        }

        /// <summary>
        /// Only the model is used here, yet the engine must also exist, because IsInitialized
        /// checks both pointers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool MakeTimeline()
        {
            if (!IsInitialized())
                return false;

            bool isMaked = Module1.MakeTimeline(m_pModel);

            GC.KeepAlive(this);
            return isMaked;
        }

        /// <summary>
        /// Returns silently when either pointer is null, so the caller cannot tell whether the
        /// update ran.
        /// </summary>
        public void TryToUpdateRunTimeTransition()
        {
            if (!(IsInitialized()))
                return;

            Module1.TryToUpdateRunTimeTransition(m_pModel);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsPreparePreview()
        {
            if (!IsInitialized())
                return false;

            bool isPrepared = Module1.IsPreparePreview(m_pEngine);

            GC.KeepAlive(this);
            return isPrepared;
        }

        /// <summary>
        /// bPlay is passed straight to the engine. When either pointer is null, false is returned
        /// and the engine is not touched.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Start([MarshalAs(UnmanagedType.U1)] bool bPlay)
        {
            if (!IsInitialized())
                return false;

            bool isStart = Module1.Start(m_pEngine, bPlay);

            GC.KeepAlive(this);
            return isStart;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool MoveToNextTimeline([MarshalAs(UnmanagedType.U1)] bool bPlay)
        {
            if (!IsInitialized())
                return false;

            bool isMoved = Module1.MoveToNextTimeline(m_pEngine, bPlay);

            GC.KeepAlive(this);
            return isMoved;
        }

        /// <summary>
        /// index is passed to the engine unchecked. Any range handling happens on the native side.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool MoveToTimeline(int index, [MarshalAs(UnmanagedType.U1)] bool bPlay)
        {
            if (!IsInitialized())
                return false;

            bool isMoved = Module1.MoveToTimeline(m_pEngine, index, bPlay);

            GC.KeepAlive(this);
            return isMoved;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Next()
        {
            if (!IsInitialized())
                return false;

            bool isNext = Module1.Next(m_pEngine);

            GC.KeepAlive(this);
            return isNext;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Prev()
        {
            if (!IsInitialized())
                return false;

            bool isPrev = Module1.Prev(m_pEngine);

            GC.KeepAlive(this);
            return isPrev;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Suspend()
        {
            if (!IsInitialized())
                return false;

            bool isSuspended = Module1.Suspend(m_pEngine);

            GC.KeepAlive(this);
            return isSuspended;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Resume()
        {
            if (!IsInitialized())
                return false;

            bool isResumed = Module1.Resume(m_pEngine);

            GC.KeepAlive(this);
            return isResumed;
        }

        /// <summary>
        /// Returns true whenever the object is initialized, because the engine's Stop gives no
        /// result to pass on.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Stop()
        {
            if (!IsInitialized())
                return false;

            Module1.Stop(m_pEngine);

            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Returns 0 when not initialized, the same value a native index of 0 would give, so 0
        /// alone does not show which case happened.
        /// </summary>
        public int GetCurrentTimelineIndex()
        {
            if (!IsInitialized())
                return 0;

            int index = Module1.GetCurrentTimelineIndex(m_pModel);

            GC.KeepAlive(this);
            return index;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsLastTimeline()
        {
            if (!IsInitialized())
                return false;

            bool isLast = Module1.IsLastTimeline(m_pModel);

            GC.KeepAlive(this);
            return isLast;
        }

        /// <summary>
        /// A model query that still requires the engine to exist, like every method guarded by
        /// IsInitialized.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsElapsedMaxTime()
        {
            if (!IsInitialized())
                return false;

            bool isElapsed = Module1.IsElapsedMaxTime(m_pModel);

            GC.KeepAlive(this);
            return isElapsed;
        }

        /// <summary>
        /// Unlike the playback methods, the Save* methods below check only m_pModel. They therefore
        /// work after InitializeForOnlyConfig stored a model whose config-and-BGM step failed. Each
        /// returns false when no model exists.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveConfig()
        {
            bool isSaved = false;
            if (m_pModel != null)
            {
                isSaved = Module1.SaveSlideshowConfig(m_pModel);
            }

            GC.KeepAlive(this);
            return isSaved;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveBGMFolder()
        {
            bool isSaved = false;
            if (m_pModel != null)
            {
                isSaved = Module1.SaveSlideshowBGMFolder(m_pModel);
            }

            GC.KeepAlive(this);
            return isSaved;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveSettingPos()
        {
            bool isSaved = false;
            if (m_pModel != null)
            {
                isSaved = Module1.SaveSlideshowSettingPos(m_pModel);
            }

            GC.KeepAlive(this);
            return isSaved;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveStartWindowPos()
        {
            bool isSaved = false;
            if (m_pModel != null)
            {
                isSaved = Module1.SaveSlideshowStartWindowPos(m_pModel);
            }

            GC.KeepAlive(this);
            return isSaved;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveMainWindowSize()
        {
            bool isSaved = false;
            if (m_pModel != null)
            {
                isSaved = Module1.SaveSlideshowMainWindowSize(m_pModel);
            }

            GC.KeepAlive(this);
            return isSaved;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveAlertMovieCreateWin32()
        {
            bool isSaved = false;
            if (m_pModel != null)
            {
                isSaved = Module1.SaveSlideshowAlertMovieCreateWin32(m_pModel);
            }

            GC.KeepAlive(this);
            return isSaved;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveAlertSlideshowWin32()
        {
            bool isSaved = false;
            if (m_pModel != null)
            {
                isSaved = Module1.SaveSlideshowAlertSlideshowWin32(m_pModel);
            }

            GC.KeepAlive(this);
            return isSaved;
        }

        /// <summary>
        /// Engine query. Returns false both when the engine reports false and when the object is
        /// not initialized.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsPlayTransition()
        {
            if (!IsInitialized())
                return false;

            bool isPlay = Module1.IsPlayTransition(m_pEngine);

            GC.KeepAlive(this);
            return isPlay;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CanNext()
        {
            if (!IsInitialized())
                return false;

            bool isCan = Module1.CanNext(m_pEngine);

            GC.KeepAlive(this);
            return isCan;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CanPrev()
        {
            if (!IsInitialized())
                return false;

            bool isCan = Module1.CanPrev(m_pEngine);

            GC.KeepAlive(this);
            return isCan;
        }

        /// <summary>
        /// Needs the engine as well, although only the model is read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsShowIncludeMovieWarning()
        {
            if (!IsInitialized())
                return false;

            bool isShowIncludeMovieWarning = Module1.IsShowIncludeMovieWarning(m_pModel);

            GC.KeepAlive(this);
            return isShowIncludeMovieWarning;
        }

        /// <summary>
        /// The transition style lives in the first int of the native model and is read directly
        /// rather than through Module1. Each native value maps to the managed member of the same
        /// name. A value matching none of the four cases falls to default and leaves style at
        /// kTransitionStandard, the same result as an uninitialized object.
        /// </summary>
        public eTransitionStyle GetStyle()
        {
            eTransitionStyle style = eTransitionStyle.kTransitionStandard;

            if (!IsInitialized())
            {
                return eTransitionStyle.kTransitionStandard;
            }

            int transition = *(int*)m_pModel;
            switch ((nikonslideshow.eTransitionStyle)transition)
            {
            case nikonslideshow.eTransitionStyle.kTransitionStandard:
                style = eTransitionStyle.kTransitionStandard;
                break;
            case nikonslideshow.eTransitionStyle.kFadeinFadeout:
                style = eTransitionStyle.kFadeinFadeout;
                break;
            case nikonslideshow.eTransitionStyle.kWipe:
                style = eTransitionStyle.kWipe;
                break;
            case nikonslideshow.eTransitionStyle.kRandom:
                style = eTransitionStyle.kRandom;
                break;
            default:
                break;
            }

            GC.KeepAlive(this);
            return style;
        }

        /// <summary>
        /// The model pointer is cast to a config pointer, so the config is read at the model's own
        /// address. x and y are raw pointers the caller must keep valid for the duration of the
        /// call. The native result is returned unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetSettingWindowPos(int* x, int* y)
        {
            if (!IsInitialized())
                return false;

            bool ret = Module1.GetSettingWindowPos((CNorbelioSlideshowConfig*)m_pModel, x, y);

            GC.KeepAlive(this);
            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetStartWindowPos(int* x, int* y)
        {
            if (!IsInitialized())
                return false;

            bool ret = Module1.GetStartWindowPos((CNorbelioSlideshowConfig*)m_pModel, x, y);

            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// bMaximized is a native bool pointer, written together with the width and height.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetMainWindowSize(int* w, int* h, bool* bMaximized)
        {
            if (!IsInitialized())
                return false;

            bool ret = Module1.GetMainWindowSize((CNorbelioSlideshowConfig*)m_pModel, w, h, bMaximized);

            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Maps the managed style to the native enum and writes it into the model's first int, the
        /// same slot GetStyle reads. An unlisted style leaves transition at 0 and writes that
        /// value. Nothing happens when the object is not initialized.
        /// </summary>
        public void SetStyle(eTransitionStyle style)
        {
            if (IsInitialized())
            {
                nikonslideshow.eTransitionStyle transition = 0;
                switch (style)
                {
                case eTransitionStyle.kTransitionStandard:
                    transition = nikonslideshow.eTransitionStyle.kTransitionStandard;
                    break;
                case eTransitionStyle.kFadeinFadeout:
                    transition = nikonslideshow.eTransitionStyle.kFadeinFadeout;
                    break;
                case eTransitionStyle.kWipe:
                    transition = nikonslideshow.eTransitionStyle.kWipe;
                    break;
                case eTransitionStyle.kRandom:
                    transition = nikonslideshow.eTransitionStyle.kRandom;
                    break;
                default:
                    break;
                }

                *(int*)m_pModel = (int)transition;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Like the other setters, this is skipped silently when either pointer is null, so a call
        /// made before initialization is lost. The value is written through the model pointer cast
        /// as a config pointer.
        /// </summary>
        public void SetSettingWindowPos(int x, int y)
        {
            if (IsInitialized())
            {
                Module1.SetSettingWindowPos((CNorbelioSlideshowConfig*)m_pModel, x, y);
                GC.KeepAlive(this);
            }
        }

        public void SetStartWindowPos(int x, int y)
        {
            if (IsInitialized())
            {
                Module1.SetStartWindowPos((CNorbelioSlideshowConfig*)m_pModel, x, y);
                GC.KeepAlive(this);
            }
        }

        public void SetMainWindowSize(int w, int h, [MarshalAs(UnmanagedType.U1)] bool bMaximized)
        {
            if (IsInitialized())
            {
                Module1.SetMainWindowSize((CNorbelioSlideshowConfig*)m_pModel, w, h, bMaximized);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Both pointers are required. A model without an engine, as after a failed config load,
        /// counts as uninitialized.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsInitialized()
        {
            return m_pEngine != null && m_pModel != null;
        }

        /// <summary>
        /// Calls Uninitialize on both the Dispose path and the finalizer path, so native memory is
        /// released either way. The disposing flag does not change what is freed.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            Uninitialize();
        }

        /// <summary>
        /// SuppressFinalize stops the finalizer from running Uninitialize again after this explicit
        /// release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Owned native engine of 208 bytes. It is null until config and BGM load, and it is freed
        /// first in Uninitialize.
        /// </summary>
        private CNorbelioSlideshowEngine* m_pEngine;
        /// <summary>
        /// Owned native model of 224 bytes. It is also read and written as a config object, and its
        /// first int holds the transition style.
        /// </summary>
        private CNorbelioSlideshowModel* m_pModel;

        private GCHandle m_gch;
    }
}
