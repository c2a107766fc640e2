/*
 * Edits the storyboard, which is held twice: a native object manager (m_pobjMgr) stores the items,
 * and m_storyBoardGuidList stores their guids, where guid i names item i. Methods that add, insert
 * or reorder items update both lists at the same position and then call ResetAllObjectTransition.
 * The guid accessors read an item's engine state through GetStoryBoardObjectStateByGuid. The rest
 * builds the export copy of the storyboard, makes thumbnails, sets Ken Burns motion, keeps the
 * background-music list and reads source paths and the start mode from the config.
 */
namespace moviecreatormodel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using nikonmoviemaker;

    public partial class CQuaroNex
    {
        /// <summary>
        /// Adds an image or a movie before the tail colour box. A RAW image is developed into the
        /// guid's cache file, and tempFileCreated tells so. A movie the engine can't read, a missing
        /// file and a full storyboard give kOtherErr.
        /// </summary>
        public unsafe eObjMngResultCode AppendStoryBoardObject(string strPath, eMediaType mediaType, Guid guid, bool* tempFileCreated)
        {
            *(tempFileCreated) = false;
            // The file and count checks run before any RAW development, so a full storyboard never
            // gets a cache file written.
            if (!File.Exists(strPath) || (this.m_storyBoardGuidList.Count >= MaxStoryBoardCount))
            {
                return eObjMngResultCode.kOtherErr;
            }
            bool bMovie = (mediaType == eMediaType.kMovieType);
            string strSource = strPath;
            // Only non-movie items are checked for RAW; a movie path is passed to the engine as it
            // is.
            if (!bMovie && this.IsRawFile(strPath))
            {
                // The cache path is derived from the guid, which is how CopyCachedStoryboardObject
                // later finds an item's developed file.
                strSource = this.MakeCacheFilePath(guid);
                // A failed development returns before the flag is set, so tempFileCreated stays
                // false.
                if (!Module1.DevelopRawImage(strPath, strSource))
                {
                    return eObjMngResultCode.kOtherErr;
                }
                *(tempFileCreated) = true;
            }
            CNorbelioStoryBoardObject* pObj = this.CreateMediaObject(strSource, bMovie);
            // If the engine rejects a developed RAW image, the flag stays true even though
            // kOtherErr is returned, since the cache file was already written.
            if (pObj == null)
            {
                return eObjMngResultCode.kOtherErr;
            }
            // The insert position equals the current guid count, so the new item's manager
            // position matches the index its guid is added at.
            Module1.InsertStoryBoardObject(this.m_pobjMgr, this.m_storyBoardGuidList.Count, pObj);
            this.m_storyBoardGuidList.Add(guid);
            // Transitions are reset after every change to item count or order.
            this.ResetAllObjectTransition();
            return eObjMngResultCode.kSucceed;
        }

        /// <summary>
        /// Copies an item made from a cache file: the copy gets a cache file of its own.
        /// </summary>
        public unsafe eObjMngResultCode CopyCachedStoryboardObject(int fromIndex, int toIndex, Guid newGuid, string orgPath)
        {
            // The source cache path is read before the copy, while fromIndex still names the
            // original item.
            string srcCache = this.MakeCacheFilePath(this.m_storyBoardGuidList[fromIndex]);
            eObjMngResultCode result = this.CopyStoryboardObject(fromIndex, toIndex, newGuid);
            // An item that was made from its original file has no cache file, so its copy keeps
            // the same path.
            if ((result == eObjMngResultCode.kSucceed) && File.Exists(srcCache))
            {
                string newCache = this.MakeCacheFilePath(newGuid);
                // Overwrite is on, so a leftover file at the new guid's cache path is replaced.
                File.Copy(srcCache, newCache, true);
                // The copy is repointed at its own file, so the two items no longer share one
                // cache file.
                Module1.StoryBoardObject(this.GetStoryBoardObjectByGuid(newGuid)).Path = newCache;
            }
            return result;
        }

        /// <summary>
        /// Inserts a text clip: a colour box of the text's duration (ColorBoxLen when none is given).
        /// </summary>
        public unsafe bool InsertColorBoxObjectWithText(Guid guid, int index, System.Drawing.Color bgColor, CTextInfo textInfo, eTextClipKind kind)
        {
            // An index equal to Count is allowed and appends the clip at the end.
            if ((index < 0) || (index > this.m_storyBoardGuidList.Count) || (this.m_storyBoardGuidList.Count >= MaxStoryBoardCount))
            {
                return false;
            }
            StoryBoardObjectState obj = new StoryBoardObjectState();
            obj.Kind = StoryBoardKind.ColorBox;
            // ToArgb packs the colour as an AARRGGBB int, and GetClipColorInfo reverses it with
            // FromArgb.
            obj.Color = (uint)bgColor.ToArgb();
            // A zero or negative durationDisp falls back to ColorBoxLen.
            obj.Duration = (textInfo.durationDisp > 0) ? textInfo.durationDisp : ColorBoxLen;
            // The text runs from 0 to the clip's duration, so it shows for the whole clip.
            obj.Text = this.MakeTextObjectState(textInfo, kind, 0, obj.Duration);
            Module1.InsertStoryBoardObject(this.m_pobjMgr, index, Module1.CreateStoryBoardObject(obj));
            // The guid goes in at the same index as the item, keeping the two lists aligned.
            this.m_storyBoardGuidList.Insert(index, guid);
            this.ResetAllObjectTransition();
            return true;
        }

        /// <summary>
        /// Copies a CTextInfo into engine text state; null text becomes empty, and without a font
        /// the font fields keep the defaults of a new TextObjectState.
        /// </summary>
        private TextObjectState MakeTextObjectState(CTextInfo textInfo, eTextClipKind kind, long nStart, long nEnd)
        {
            TextObjectState text = new TextObjectState();
            text.Text = textInfo.strText ?? String.Empty;
            if (textInfo.font != null)
            {
                text.FontName = textInfo.font.Name;
                text.FontSize = textInfo.font.Size;
                text.FontStyle = this.ConvertToStyleShortValue(textInfo.font.Style);
            }
            text.Color = (uint)textInfo.color.ToArgb();
            text.PosHorz = (int)textInfo.posHorz;
            text.PosVert = (int)textInfo.posVert;
            text.Range = (int)textInfo.rangeDisp;
            text.Start = nStart;
            text.End = nEnd;
            text.IsFontSpecified = textInfo.isFontSpecified;
            text.Kind = (int)kind;
            return text;
        }

        /// <summary>
        /// The guid accessors below treat a null result as an unknown guid.
        /// </summary>
        private unsafe StoryBoardObjectState GetStoryBoardObjectStateByGuid(Guid guid)
        {
            return Module1.StoryBoardObject(this.GetStoryBoardObjectByGuid(guid));
        }

        public string GetInitialStringByGuid(Guid guid)
        {
            StoryBoardObjectState obj = this.GetStoryBoardObjectStateByGuid(guid);
            // Returns empty for an unknown guid and for an item without text.
            return ((obj == null) || (obj.Text == null)) ? String.Empty : obj.Text.Text;
        }

        public bool IsFontSpecified(Guid guid)
        {
            StoryBoardObjectState obj = this.GetStoryBoardObjectStateByGuid(guid);
            return (obj != null) && (obj.Text != null) && obj.Text.IsFontSpecified;
        }

        public bool IsMovieTrimmed(Guid guid)
        {
            StoryBoardObjectState obj = this.GetStoryBoardObjectStateByGuid(guid);
            // A movie counts as trimmed when the in point has moved from 0 or the out point
            // differs from the source length; TrimIn 0 with TrimOut equal to SourceDuration is
            // untrimmed.
            return (obj != null) && (obj.Kind == StoryBoardKind.Movie) && ((obj.TrimIn != 0) || (obj.TrimOut != obj.SourceDuration));
        }

        /// <summary>
        /// The text, background colour and kind of a text clip; false for any other item.
        /// </summary>
        public bool GetClipColorInfo(Guid guid, ref string text, ref System.Drawing.Color bgColor, ref eTextClipKind kind)
        {
            StoryBoardObjectState obj = this.GetStoryBoardObjectStateByGuid(guid);
            if ((obj == null) || (obj.Kind != StoryBoardKind.ColorBox))
            {
                return false;
            }
            text = (obj.Text == null) ? String.Empty : obj.Text.Text;
            // A colour box without text state reports kNone.
            kind = (obj.Text == null) ? eTextClipKind.kNone : (eTextClipKind)obj.Text.Kind;
            bgColor = System.Drawing.Color.FromArgb((int)obj.Color);
            return true;
        }

        /// <summary>
        /// The points are kept within the movie, the out point after the in point.
        /// </summary>
        public void SetMovieTrimInOut(Guid guid, long nInPos, long nOutPos)
        {
            // An unknown guid or a non-movie item is ignored without error.
            this.SetMovieTrimInOutOf(this.GetStoryBoardObjectStateByGuid(guid), nInPos, nOutPos);
        }

        private void SetMovieTrimInOutOf(StoryBoardObjectState obj, long nInPos, long nOutPos)
        {
            if ((obj != null) && (obj.Kind == StoryBoardKind.Movie))
            {
                // Example with SourceDuration 100: in -5 becomes 0 and out 150 becomes 100; with
                // in 30 and out 20, out is raised to 30, leaving a zero-length clip.
                obj.TrimIn = Math.Max(0, Math.Min(nInPos, obj.SourceDuration));
                obj.TrimOut = Math.Max(obj.TrimIn, Math.Min(nOutPos, obj.SourceDuration));
            }
        }

        /// <summary>
        /// Sorts the images and movies by their files' time, then name; text clips keep their places.
        /// Returns the new guid order.
        /// </summary>
        public unsafe List<Guid> SortStoryBoardObject(bool bAscending)
        {
            int count = this.m_storyBoardGuidList.Count;
            // slots holds the positions of every non-colour-box item; colour boxes are left out,
            // so they keep their places.
            List<int> slots = new List<int>();
            for (int i = 0; i < count; i++)
            {
                if (Module1.StoryBoardObject(Module1.GetStoryBoardObjectAt(this.m_pobjMgr, i)).Kind != StoryBoardKind.ColorBox)
                {
                    slots.Add(i);
                }
            }
            // Object pointers are held as IntPtr because pointer types can't be generic arguments.
            // Items are ordered by last write time (UTC), with ties broken by file name, ignoring
            // case.
            var sorted = slots.Select(i => new { Guid = this.m_storyBoardGuidList[i], Obj = (IntPtr)Module1.GetStoryBoardObjectAt(this.m_pobjMgr, i) })
                .OrderBy(item => File.GetLastWriteTimeUtc(Module1.StoryBoardObject((CNorbelioStoryBoardObject*)item.Obj).Path))
                .ThenBy(item => Path.GetFileName(Module1.StoryBoardObject((CNorbelioStoryBoardObject*)item.Obj).Path), StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (!bAscending)
            {
                // Reversing the whole list also reverses the order of name ties.
                sorted.Reverse();
            }
            // Takes every current pointer, colour boxes included, so unsorted positions keep their
            // own objects.
            List<IntPtr> objects = new List<IntPtr>();
            for (int i = 0; i < count; i++)
            {
                objects.Add((IntPtr)Module1.GetStoryBoardObjectAt(this.m_pobjMgr, i));
            }
            // The n-th sorted item fills the n-th slot. With slots [0,2,3] and a text clip at 1,
            // the clip stays at 1 and the sorted items fill 0, 2 and 3.
            for (int n = 0; n < slots.Count; n++)
            {
                this.m_storyBoardGuidList[slots[n]] = sorted[n].Guid;
                objects[slots[n]] = sorted[n].Obj;
            }
            // The new order goes to the manager in a single call covering all count positions.
            Module1.ReplaceStoryBoardObjects(this.m_pobjMgr, objects, count);
            this.ResetAllObjectTransition();
            // Returns a copy, so the caller can't change the internal guid list.
            return new List<Guid>(this.m_storyBoardGuidList);
        }

        /// <summary>
        /// For an export, the export storyboard becomes a copy of the storyboard with each cached
        /// item pointing at its original file; for a save, the originals are kept for the record.
        /// </summary>
        public unsafe void ReplaceCachedStoryboardToOriginal(List<string> orgFilePathList, bool bForExport)
        {
            if (!bForExport)
            {
                // A save only records the original paths; the export manager is not touched.
                this.m_restoredOrgFilePathList = new List<string>(orgFilePathList);
                return;
            }
            // The export manager is emptied before the settings are copied, so items from an
            // earlier export don't carry over.
            this.ResetObjManager(this.m_pobjMgrForExport);
            Module1.CopyManagerSettings(this.m_pobjMgr, this.m_pobjMgrForExport);
            int count = Module1.GetStoryBoardObjectCount(this.m_pobjMgr);
            for (int i = 0; i < count; i++)
            {
                // Each item is cloned, so setting the path changes only the export copy.
                StoryBoardObjectState copy = Module1.StoryBoardObject(Module1.GetStoryBoardObjectAt(this.m_pobjMgr, i)).Clone();
                // Paths are matched to items by position; a shorter list or an empty entry leaves
                // the item on its cached path.
                if ((i < orgFilePathList.Count) && !String.IsNullOrEmpty(orgFilePathList[i]))
                {
                    copy.Path = orgFilePathList[i];
                }
                Module1.AppendStoryBoardObject(this.m_pobjMgrForExport, Module1.CreateStoryBoardObject(copy));
            }
        }

        /// <summary>
        /// Seven blank frames of the movie's aspect; 0 on success, -1 for an item that is not a movie.
        /// </summary>
        public unsafe int GetThumbnailsDataPtr(Guid guid, int* width, int* height, int* stride, ref CThumbnailsData thumbnailsData)
        {
            StoryBoardObjectState obj = this.GetStoryBoardObjectStateByGuid(guid);
            if ((obj == null) || (obj.Kind != StoryBoardKind.Movie))
            {
                return -1;
            }
            int w = Module1.ThumbnailWidth;
            // Height follows the movie's aspect, using integer division and a minimum of 1. If
            // ThumbnailWidth were 160, a 1920x1080 movie would give 160*1080/1920 = 90. Without a
            // known size, ThumbnailHeight is used.
            int h = ((obj.Width > 0) && (obj.Height > 0)) ? Math.Max(1, w * obj.Height / obj.Width) : Module1.ThumbnailHeight;
            // Every buffer that thumbnailsData holds gets a blank frame; stride assumes 4 bytes
            // per pixel.
            for (int i = 0; i < thumbnailsData.buffers.Length; i++)
            {
                thumbnailsData.buffers[i] = Module1.MakeBlankFrame(w, h);
            }
            *(width) = w;
            *(height) = h;
            *(stride) = w * 4;
            return 0;
        }

        /// <summary>
        /// The image's thumbnail; err is -3 for a file name too long, -1 for an unreadable image.
        /// </summary>
        public unsafe byte* GetThumbnailDataPtr(Guid guid, string strPath, int* width, int* height, int* stride, int* err)
        {
            *(err) = 0;
            // The path length is checked before the image is read.
            if (this.IsContainsPathLengthTooLong(strPath))
            {
                *(err) = -3;
                return null;
            }
            // MakeImageThumbnail fills width, height and stride; a null buffer is reported as -1.
            byte* buffer = Module1.MakeImageThumbnail(strPath, width, height, stride);
            if (buffer == null)
            {
                *(err) = -1;
            }
            return buffer;
        }

        public void CleanUpThumbnailData()
        {
            Module1.FreeThumbnailBuffers();
        }

        public unsafe int GetTimelapseImageDuration()
        {
            return (int)Module1.GetTimelapseImageDuration(this.m_pobjMgr);
        }

        /// <summary>
        /// On, each image pans and zooms (KenBurnsParamSet, its type going round 1 to 4); off, none does.
        /// </summary>
        public unsafe void KenBurnsChange(bool bEnable)
        {
            // The flag is stored even when the storyboard is empty.
            this.m_bKenBurnsEnable = bEnable;
            int count = Module1.GetStoryBoardObjectCount(this.m_pobjMgr);
            // Only images advance this counter, so other items don't shift the cycle: the third
            // image gets type 3 and the fifth gets type 1.
            int imageIndex = 0;
            for (int i = 0; i < count; i++)
            {
                StoryBoardObjectState obj = Module1.StoryBoardObject(Module1.GetStoryBoardObjectAt(this.m_pobjMgr, i));
                // Every item is cleared first, so non-images and images with the feature off end
                // up with no motion.
                obj.KenBurns = null;
                if (bEnable && (obj.Kind == StoryBoardKind.Image))
                {
                    // Six values are written. Width >= Height picks the landscape case, so square
                    // images count as landscape.
                    float[] p = new float[6];
                    // The array is pinned so KenBurnsParamSet can write through the six pointers.
                    fixed (float* k = p)
                    {
                        this.KenBurnsParamSet(obj.Width >= obj.Height, (imageIndex % 4) + 1, k, k + 1, k + 2, k + 3, k + 4, k + 5);
                    }
                    obj.KenBurns = p;
                    imageIndex++;
                }
            }
        }

        /// <summary>
        /// Music files: .wav and .m4a.
        /// </summary>
        public bool IsSupportedAudio(string strPath)
        {
            string ext = Path.GetExtension(strPath ?? String.Empty);
            // The comparison ignores case; a null path gives an empty extension and returns false.
            return (0 == String.Compare(ext, ".wav", true)) || (0 == String.Compare(ext, ".m4a", true));
        }

        public unsafe bool AppendAudioObject(string strPath)
        {
            // A rejected file returns false without changing the music list.
            if (!this.IsSupportedAudio(strPath) || !File.Exists(strPath))
            {
                return false;
            }
            // Files are appended, so playback order is call order.
            Module1.GetBgmList(this.m_pobjMgr).Add(strPath);
            return true;
        }

        /// <summary>
        /// The music becomes the given files, in order; null means no music.
        /// </summary>
        public unsafe void ReconstructAudioObjects(List<string> audioPathList)
        {
            // The list is cleared first; files that AppendAudioObject rejects are skipped
            // silently, so the result can be shorter than the input.
            Module1.GetBgmList(this.m_pobjMgr).Clear();
            if (audioPathList != null)
            {
                foreach (string path in audioPathList)
                {
                    this.AppendAudioObject(path);
                }
            }
        }

        /// <summary>
        /// Any source type other than kIMAGE counts as a movie; without a config the list is empty.
        /// </summary>
        private unsafe List<string> GetConfigPaths(bool bMovies, bool bImages)
        {
            List<string> paths = new List<string>();
            if (this.m_pConfig != null)
            {
                foreach (var source in Module1.ConfigFile(this.m_pConfig).Sources)
                {
                    bool bMovie = (source.Key != CNorbelioSourceItem.eSourceType.kIMAGE);
                    if (bMovie ? bMovies : bImages)
                    {
                        paths.Add(source.Value);
                    }
                }
            }
            return paths;
        }

        /// <summary>
        /// The mode the config starts the program in (movie, slideshow, convert or connect); "" without a config.
        /// </summary>
        public unsafe string GetStartMode()
        {
            return (this.m_pConfig == null) ? String.Empty : Module1.ConfigFile(this.m_pConfig).Mode;
        }

        public List<string> GetFilePathsInConfig()
        {
            return this.GetConfigPaths(true, true);
        }

        public List<string> GetFilePathsInConfigForMovie()
        {
            return this.GetConfigPaths(true, false);
        }

        public List<string> GetFilePathsInConfigForImage()
        {
            return this.GetConfigPaths(false, true);
        }

        public int GetSourceCountFromConfig()
        {
            // Counts movies and images together, including files that no longer exist.
            return this.GetConfigPaths(true, true).Count;
        }

        /// <summary>
        /// The extension, with the dot, of the config's first movie; "" without movies.
        /// </summary>
        public string GetFirstMovieExtension()
        {
            List<string> movies = this.GetFilePathsInConfigForMovie();
            // Uses the first movie source in config order, whether or not its file exists.
            return (movies.Count == 0) ? String.Empty : Path.GetExtension(movies[0]);
        }
    }
}
