/*
 * Drives the timeline and preview players and runs the text-editing session in the preview. Every
 * playback call picks the native element for the target and passes it to Module1. A text edit
 * opens with LoadToPreviewObjectForText or LoadTempColorBoxToPreview, which set the trimmed range,
 * the old and new background colours and the text objects. UpdatePreviewObjectWithText rebuilds
 * the working text object, and FinishEditText writes it back on OK. Every open and FinishEditText
 * itself go through ReleaseTextObjects, so one session's objects are freed before the next begins.
 */
namespace moviecreatormodel
{
    using System;
    using nikonmoviemaker;

    public partial class CQuaroNex
    {
        private bool m_bLaunchMovieEditor;

        private IntPtr GetNotifyWindow(eTargetObject target)
        {
            // kTimeline gets the timeline's receiver window, and every other target value gets the
            // preview's.
            return (target == eTargetObject.kTimeline) ? this.m_hTimelineReceivableWpfCtrl : this.m_hPreviewReceivableWpfCtrl;
        }

        public unsafe long GetDuration(eTargetObject target)
        {
            return Module1.GetDuration(this.GetTargetElement(target));
        }

        public unsafe long GetSeek(eTargetObject target)
        {
            return Module1.GetPosition(this.GetTargetElement(target));
        }

        public unsafe void SetSeek(eTargetObject target, long nPos)
        {
            Module1.SetPosition(this.GetTargetElement(target), nPos);
        }

        /// <summary>
        /// Plays the target from its head.
        /// </summary>
        public unsafe void Start(eTargetObject target)
        {
            // Position 0 is set before Play, so playback begins at the head whatever the last seek
            // was.
            Module1.SetPosition(this.GetTargetElement(target), 0);
            this.Play(target);
        }

        public unsafe void Play(eTargetObject target)
        {
            // The notify window is chosen from the same target, so each player's notifications go
            // to its own receiver.
            Module1.Play(this.GetTargetElement(target), this.GetNotifyWindow(target));
        }

        public unsafe void Pause(eTargetObject target)
        {
            Module1.Pause(this.GetTargetElement(target));
        }

        public unsafe void Stop(eTargetObject target)
        {
            Module1.Stop(this.GetTargetElement(target));
        }

        /// <summary>
        /// Redraws the frame at the position; nothing is drawn by the engine stand-in.
        /// </summary>
        public void UpdateDraw(eTargetObject target)
        {
        }

        public void ClearCacheImage(eTargetObject target)
        {
        }

        /// <summary>
        /// One frame forward, paused.
        /// </summary>
        public unsafe void Next(eTargetObject target)
        {
            Module1.StepFrame(this.GetTargetElement(target), 1);
        }

        public unsafe void Prev(eTargetObject target)
        {
            // A step of -1 moves one frame back, mirroring Next's +1.
            Module1.StepFrame(this.GetTargetElement(target), -1);
        }

        public unsafe double GetFPS(eTargetObject target)
        {
            return Module1.GetFrameRate(this.GetTargetElement(target));
        }

        public void SetMainWindowHandle(IntPtr hMainWindow)
        {
            this.m_hMainWindow = hMainWindow;
        }

        public void SetHandlesToPreview(IntPtr hEventReceiver, IntPtr hScreen)
        {
            // Play hands this receiver to the preview player, while the screen handle is only
            // stored here.
            this.m_hPreviewReceivableWpfCtrl = hEventReceiver;
            this.m_hPreviewScreen = hScreen;
        }

        public void SetLaunchMovieEditor(bool bLaunch)
        {
            this.m_bLaunchMovieEditor = bLaunch;
        }

        /// <summary>
        /// Stops the timeline and empties the export storyboard.
        /// </summary>
        public unsafe void ReleaseTimeline()
        {
            // The timeline is stopped, then the export object manager is reset, while m_pobjMgr,
            // the editing storyboard, is left as it is.
            this.Stop(eTargetObject.kTimeline);
            this.ResetObjManager(this.m_pobjMgrForExport);
        }

        /// <summary>
        /// Opens a movie in the preview object (the trim window).
        /// </summary>
        public unsafe void LoadToPreviewObject(string strPath)
        {
            MovieInfo info = Module1.ReadMovieInfo(strPath);
            this.m_strAdditionTargetPath = strPath;
            // An unreadable movie gives null info, so the player is loaded with length and frame
            // rate 0, and the path is still recorded.
            Module1.LoadPlayer(this.GetTargetElement(eTargetObject.kPreview), (info == null) ? 0 : info.Duration, (info == null) ? 0 : info.FrameRate);
        }

        /// <summary>
        /// The movie's frame rate, rounded; 0 when it can't be read.
        /// </summary>
        public int GetFrameRate(string strPath)
        {
            MovieInfo info = Module1.ReadMovieInfo(strPath);
            // Math.Round rounds halves to even, so 29.97 gives 30, 23.5 gives 24 and 24.5 also
            // gives 24.
            return (info == null) ? 0 : (int)Math.Round(info.FrameRate);
        }

        /// <summary>
        /// Whether the engine can decode the file: an HEVC-coded one needs the HEVC decoder.
        /// </summary>
        public bool CanDecode(string strPath)
        {
            // True when the HEVC decoder is present, or when the file is not HEVC-coded.
            return this.m_bHevcDecodeFileiExist || !Module1.IsHevcCoded(strPath);
        }

        private unsafe void ReleaseTextObjects()
        {
            Module1.delete(this.m_pobjTextOrg, 16ul);
            this.m_pobjTextOrg = null;
            // Only the two text objects are deleted; the movie, image and colour pointers were
            // taken from the storyboard, so they are only cleared.
            Module1.delete(this.m_pobjTextNew, 16ul);
            this.m_pobjTextNew = null;
            this.m_pobjMovie = null;
            this.m_pobjImage = null;
            this.m_pobjColor = null;
        }

        /// <summary>
        /// Opens a storyboard item in the preview to edit its text: the existing text (or none) and a
        /// working copy; isBgClip tells a colour box.
        /// </summary>
        public unsafe void LoadToPreviewObjectForText(Guid guid, string strPath, bool* isBgClip)
        {
            this.ReleaseTextObjects();
            CNorbelioStoryBoardObject* pObj = this.GetStoryBoardObjectByGuid(guid);
            StoryBoardObjectState obj = Module1.StoryBoardObject(pObj);
            *(isBgClip) = false;
            if (obj == null)
            {
                return;
            }
            long nIn, nOut;
            this.GetObjectInOutPosInternal(pObj, &nIn, &nOut);
            this.m_iTrimmedIn = nIn;
            this.m_iTrimmedOut = nOut;
            // A movie's player spans the whole source, while any other item's spans its out point,
            // its clip length, since its in point is 0.
            this.m_iMovieDurationForText = (obj.Kind == StoryBoardKind.Movie) ? obj.SourceDuration : nOut;
            this.m_strAdditionTargetPath = strPath;
            switch (obj.Kind)
            {
            case StoryBoardKind.Movie:
                this.m_pobjMovie = (CNorbelioMovieBoxObject*)pObj;
                break;
            case StoryBoardKind.Image:
                this.m_pobjImage = (CNorbelioImageBoxObject*)pObj;
                break;
            // Every kind other than Movie and Image is handled as a colour box and flagged through
            // isBgClip.
            default:
                this.m_pobjColor = (CNorbelioColorBoxObject*)pObj;
                *(isBgClip) = true;
                break;
            }
            // Both colours start equal, so the background counts as unchanged until
            // UpdatePreviewObjectWithText sets a new one.
            this.m_orgBgColor = obj.Color;
            this.m_newBgColor = obj.Color;
            // The item's own text is cloned rather than edited, so it stays untouched until
            // FinishEditText. An item without text gets one spanning its trimmed range, for
            // example a movie trimmed to 2 s–7 s.
            TextObjectState text = (obj.Text != null) ? obj.Text.Clone() : new TextObjectState();
            if (obj.Text == null)
            {
                text.Start = nIn;
                text.End = nOut;
            }
            this.m_pobjTextOrg = Module1.CreateTextObject(text);
            // A second clone keeps the original and the working copy from sharing state.
            this.m_pobjTextNew = Module1.CreateTextObject(text.Clone());
            Module1.LoadPlayer(this.GetTargetElement(eTargetObject.kPreview), this.m_iMovieDurationForText, obj.FrameRate);
        }

        /// <summary>
        /// Opens a new colour box of the given colour in the preview; returns its length.
        /// </summary>
        public unsafe long LoadTempColorBoxToPreview(System.Drawing.Color bgColor)
        {
            this.ReleaseTextObjects();
            this.m_iTrimmedIn = 0;
            this.m_iTrimmedOut = ColorBoxLen;
            this.m_iMovieDurationForText = ColorBoxLen;
            this.m_orgBgColor = (uint)bgColor.ToArgb();
            this.m_newBgColor = this.m_orgBgColor;
            TextObjectState text = new TextObjectState();
            text.End = ColorBoxLen;
            // Only the working copy is created, so m_pobjTextOrg stays null for a temporary colour
            // box.
            this.m_pobjTextNew = Module1.CreateTextObject(text);
            Module1.LoadPlayer(this.GetTargetElement(eTargetObject.kPreview), ColorBoxLen, 0);
            return ColorBoxLen;
        }

        /// <summary>
        /// Puts the edited text, its place, font, colour, time range and the background on the working copy.
        /// </summary>
        public unsafe void UpdatePreviewObjectWithText(string strText, eTextPos posVert, eTextPos posHorz, System.Drawing.Font font, System.Drawing.Color textColor, eTextDispRange range, long nDuration, System.Drawing.Color bgColor)
        {
            // Without an open edit session there is no working copy, and the call does nothing.
            if (this.m_pobjTextNew == null)
            {
                return;
            }
            CTextInfo info = default(CTextInfo);
            info.strText = strText;
            info.posVert = posVert;
            info.posHorz = posHorz;
            info.font = font;
            info.color = textColor;
            info.rangeDisp = range;
            TextObjectState text = Module1.TextObject(this.m_pobjTextNew);
            // Kind, start and end come from the current working copy, and the font flag is carried
            // over from it.
            TextObjectState edited = this.MakeTextObjectState(info, (eTextClipKind)text.Kind, text.Start, text.End);
            edited.IsFontSpecified = text.IsFontSpecified;
            // The old working object is deleted and replaced at once, so m_pobjTextNew never
            // points at freed memory afterwards.
            Module1.delete(this.m_pobjTextNew, 16ul);
            this.m_pobjTextNew = Module1.CreateTextObject(edited);
            this.CalcTimeInfo(this.m_pobjTextNew, range, nDuration);
            this.m_newBgColor = (uint)bgColor.ToArgb();
        }

        public System.Drawing.Color GetExistingBgColor()
        {
            // The uint-to-int cast keeps the bits, so 0xFF000000 comes back as opaque black.
            return System.Drawing.Color.FromArgb((int)this.m_orgBgColor);
        }

        public System.Drawing.Color GetNewBgColor()
        {
            return System.Drawing.Color.FromArgb((int)this.m_newBgColor);
        }

        /// <summary>
        /// OK writes the working copy, with the font flag, to the storyboard item (and the background
        /// to a colour box); Cancel keeps the item as it was. The edit objects are then released.
        /// </summary>
        public unsafe void FinishEditText(bool bOK, bool bFontSpecified)
        {
            // The target is the first set pointer among movie, image and colour, matching the kind
            // chosen when the edit was opened.
            CNorbelioStoryBoardObject* pTarget = (this.m_pobjMovie != null) ? (CNorbelioStoryBoardObject*)this.m_pobjMovie
                : (this.m_pobjImage != null) ? (CNorbelioStoryBoardObject*)this.m_pobjImage : (CNorbelioStoryBoardObject*)this.m_pobjColor;
            StoryBoardObjectState obj = Module1.StoryBoardObject(pTarget);
            // On Cancel, a missing item or no working copy, nothing is written, but the objects
            // are still released below.
            if (bOK && (obj != null) && (this.m_pobjTextNew != null))
            {
                TextObjectState text = Module1.TextObject(this.m_pobjTextNew).Clone();
                text.IsFontSpecified = bFontSpecified;
                if (obj.Text != null)
                {
                    // An existing text keeps its own Kind, so only the edited content and timing
                    // replace it.
                    text.Kind = obj.Text.Kind;
                }
                obj.Text = text;
                // The background colour is written only to a colour box; a movie or image ignores
                // it.
                if (obj.Kind == StoryBoardKind.ColorBox)
                {
                    obj.Color = this.m_newBgColor;
                }
            }
            // Runs on both OK and Cancel, ending the session.
            this.ReleaseTextObjects();
        }
    }
}
