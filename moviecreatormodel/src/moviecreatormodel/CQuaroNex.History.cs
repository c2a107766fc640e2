/*
 * Saves and restores editing sessions as XML "record" elements through the record manager that
 * InitHistory opens. MakeRecord builds a record from the storyboard objects in m_pobjMgr, from the
 * GUID and original-path lists kept in step with them, and from the presentation fields;
 * LoadStoryBoard and LoadPresentation read those parts back. Change detection builds a fresh
 * record and compares it with m_lastRecordState, with the bookkeeping attributes removed from
 * both. IsModified leaves that fresh record in m_pendingRecordState for SaveLastModel, and
 * m_lastRecordState is moved by TryToCreateInitialRecord, by each successful SaveRecord and by
 * LoadAndSaveModel.
 */
namespace moviecreatormodel
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using nikonmoviemaker;
    using nikonxml;

    public partial class CQuaroNex
    {
        /// <summary>
        /// Rebuilds the storyboard from a record's "item" elements (kind image, movie or color; path,
        /// trimIn, trimOut, duration, color; an optional "text" element). A RAW image is developed into
        /// a cache file again. A missing file goes to errFiles and its item is left out.
        /// </summary>
        private unsafe bool LoadStoryBoard(CNorbelioRecordRoot* pRecord, List<string> errFiles)
        {
            XElement root = Module1.Record(pRecord).Root;
            // The manager and both lists are reset together so that index i of m_pobjMgr,
            // m_storyBoardGuidList and m_restoredOrgFilePathList always describes the same item,
            // which MakeRecord relies on.
            this.ResetObjManager(this.m_pobjMgr);
            this.m_storyBoardGuidList.Clear();
            this.m_restoredOrgFilePathList.Clear();
            foreach (XElement item in root.Elements("item"))
            {
                Guid guid = Guid.NewGuid();
                string kind = (string)item.Attribute("kind");
                // A missing path becomes "", which File.Exists rejects, so such a media item ends
                // up in errFiles as "".
                string path = (string)item.Attribute("path") ?? String.Empty;
                string orgPath = String.Empty;
                CNorbelioStoryBoardObject* pObj;
                // Only the exact kind "color" makes a colour box; any other or absent kind takes
                // the media branch, where only "movie" sets the movie flag.
                if (kind == "color")
                {
                    StoryBoardObjectState color = new StoryBoardObjectState();
                    color.Kind = StoryBoardKind.ColorBox;
                    // The explicit XAttribute casts to long and uint throw when the attribute is
                    // missing or not a number, which ends the whole load; only string and nullable
                    // casts tolerate absence.
                    color.Duration = (long)item.Attribute("duration");
                    color.Color = (uint)item.Attribute("color");
                    pObj = Module1.CreateStoryBoardObject(color);
                }
                else
                {
                    if (!System.IO.File.Exists(path))
                    {
                        errFiles.Add(path);
                        continue;
                    }
                    if ((kind == "image") && this.IsRawFile(path))
                    {
                        // orgPath keeps the RAW file so that MakeRecord writes it back and a later
                        // load develops it again, while the object itself is made from the
                        // developed cache file.
                        orgPath = path;
                        path = this.MakeCacheFilePath(guid);
                        Module1.DevelopRawImage(orgPath, path);
                    }
                    pObj = this.CreateMediaObject(path, kind == "movie");
                    if (pObj == null)
                    {
                        // For a RAW image this reports the cache path, not the original file.
                        errFiles.Add(path);
                        continue;
                    }
                    // Only media items get trims, and trimIn and trimOut must both be present.
                    this.SetMovieTrimInOutOf(Module1.StoryBoardObject(pObj), (long)item.Attribute("trimIn"), (long)item.Attribute("trimOut"));
                }
                StoryBoardObjectState obj = Module1.StoryBoardObject(pObj);
                XElement text = item.Element("text");
                if (text != null)
                {
                    obj.Text = new TextObjectState();
                    obj.Text.Text = (string)text.Attribute("string");
                    obj.Text.FontName = (string)text.Attribute("font");
                    obj.Text.FontSize = (float)text.Attribute("size");
                    // XAttribute has no conversion to short, so style is read as int and then
                    // narrowed.
                    obj.Text.FontStyle = (short)(int)text.Attribute("style");
                    obj.Text.Color = (uint)text.Attribute("color");
                    obj.Text.PosHorz = (int)text.Attribute("posHorz");
                    obj.Text.PosVert = (int)text.Attribute("posVert");
                    obj.Text.Range = (int)text.Attribute("range");
                    obj.Text.Start = (long)text.Attribute("start");
                    obj.Text.End = (long)text.Attribute("end");
                    obj.Text.IsFontSpecified = (bool)text.Attribute("fontSpecified");
                    // kind is the only text attribute that may be absent, and it defaults to 0; a
                    // missing string or font gives null, and any other missing attribute throws.
                    obj.Text.Kind = (int?)text.Attribute("kind") ?? 0;
                }
                // Skipped items reach none of the three collections, so the collections stay in
                // step.
                Module1.AppendStoryBoardObject(this.m_pobjMgr, pObj);
                this.m_storyBoardGuidList.Add(guid);
                this.m_restoredOrgFilePathList.Add(orgPath);
            }
            // This runs after the loop, so whatever it adds has no GUID or path entry; MakeRecord
            // counts items by m_storyBoardGuidList and would not write it.
            this.AddColorBoxToTailInternal(this.m_pobjMgr);
            return true;
        }

        /// <summary>
        /// Restores the style, time setting, Ken Burns, the movies' sound, time-lapse image duration and the music
        /// ("bgm" elements with path, on and sample) of a record.
        /// </summary>
        private unsafe bool LoadPresentation(CNorbelioRecordRoot* pRecord, List<CAudioItemData> listBGM)
        {
            XElement root = Module1.Record(pRecord).Root;
            // Absent attributes fall back to Ken Burns off, movie sound on, a time-lapse duration
            // of 5000000, style 0 and kNormal.
            this.m_bKenBurnsEnable = (bool?)root.Attribute("kenBurns") ?? false;
            this.m_bVideosVolumeOn = (bool?)root.Attribute("videoVolume") ?? true;
            this.TimelapseImageDurationChange((int?)root.Attribute("timelapseImageDuration") ?? 5000000);
            this.TransitionChange((eTransitionStyle)((int?)root.Attribute("style") ?? 0));
            this.TimeSettingChange((eTimeSetting)((int?)root.Attribute("timeSetting") ?? (int)eTimeSetting.kNormal), null);
            // With a null listBGM the "bgm" elements are skipped; otherwise each one needs "on"
            // and "sample", while a missing path gives null.
            if (listBGM != null)
            {
                foreach (XElement bgm in root.Elements("bgm"))
                {
                    CAudioItemData data = new CAudioItemData();
                    data.path = (string)bgm.Attribute("path");
                    data.bOn = (bool)bgm.Attribute("on");
                    data.bSample = (bool)bgm.Attribute("sample");
                    listBGM.Add(data);
                }
            }
            return true;
        }

        /// <summary>
        /// Attributes that tell records apart without being part of the editing state.
        /// </summary>
        private static readonly string[] RecordBookkeeping = { "created", "locked", "thumbnail", "version", "playTime" };

        /// <summary>
        /// Baseline for change detection; while it is null every check reports a modification.
        /// </summary>
        private XElement m_lastRecordState;

        /// <summary>
        /// Record taken by the latest IsModified, kept until SaveLastModel saves it or
        /// LoadAndSaveModel finishes.
        /// </summary>
        private XElement m_pendingRecordState;

        /// <summary>
        /// Opens the history folder where the sessions are kept.
        /// </summary>
        public unsafe bool InitHistory(string strHistoryPath)
        {
            // The old manager is handed to Module1.delete before it is replaced; if creation fails
            // the field is null, after which saves return false and GetRestoreInfoCount gives 0.
            Module1.delete(this.m_pRecordManager, 16ul);
            this.m_pRecordManager = Module1.CreateRecordManager(strHistoryPath);
            return (this.m_pRecordManager != null);
        }

        /// <summary>
        /// The record of the editing state: storyboard (original files, trims, text clips), music,
        /// style, time setting, Ken Burns, the movies' sound, play time and output path.
        /// </summary>
        private unsafe XElement MakeRecord(string strVersion, List<CAudioItemData> listBGM, long nEndPos)
        {
            XElement root = new XElement("record",
                new XAttribute("version", strVersion ?? String.Empty),
                new XAttribute("playTime", nEndPos),
                new XAttribute("outputPath", this.m_strOutputFilePath ?? String.Empty),
                new XAttribute("style", (int)this.m_eTransitionStyle),
                new XAttribute("timeSetting", (int)this.m_eTimeSetting),
                new XAttribute("kenBurns", this.m_bKenBurnsEnable),
                new XAttribute("videoVolume", this.m_bVideosVolumeOn),
                new XAttribute("timelapseImageDuration", this.GetTimelapseImageDuration()));
            for (int i = 0; i < this.m_storyBoardGuidList.Count; i++)
            {
                StoryBoardObjectState obj = Module1.StoryBoardObject(Module1.GetStoryBoardObjectAt(this.m_pobjMgr, i));
                // The guard gives "" when the path list is shorter than the GUID list.
                string orgPath = (i < this.m_restoredOrgFilePathList.Count) ? this.m_restoredOrgFilePathList[i] : String.Empty;
                XElement item = new XElement("item",
                    new XAttribute("kind", (obj.Kind == StoryBoardKind.Movie) ? "movie" : (obj.Kind == StoryBoardKind.Image) ? "image" : "color"),
                    new XAttribute("path", String.IsNullOrEmpty(orgPath) ? obj.Path : orgPath),
                    new XAttribute("trimIn", obj.TrimIn),
                    new XAttribute("trimOut", obj.TrimOut),
                    new XAttribute("duration", obj.Duration),
                    new XAttribute("color", obj.Color));
                if (obj.Text != null)
                {
                    // The XAttribute constructor rejects a null value, so Text and FontName must
                    // be set whenever a text clip exists.
                    item.Add(new XElement("text",
                        new XAttribute("string", obj.Text.Text),
                        new XAttribute("font", obj.Text.FontName),
                        new XAttribute("size", obj.Text.FontSize),
                        new XAttribute("style", obj.Text.FontStyle),
                        new XAttribute("color", obj.Text.Color),
                        new XAttribute("posHorz", obj.Text.PosHorz),
                        new XAttribute("posVert", obj.Text.PosVert),
                        new XAttribute("range", obj.Text.Range),
                        new XAttribute("start", obj.Text.Start),
                        new XAttribute("end", obj.Text.End),
                        new XAttribute("fontSpecified", obj.Text.IsFontSpecified),
                        new XAttribute("kind", obj.Text.Kind)));
                }
                root.Add(item);
            }
            if (listBGM != null)
            {
                foreach (CAudioItemData bgm in listBGM)
                {
                    root.Add(new XElement("bgm", new XAttribute("path", bgm.path ?? String.Empty), new XAttribute("on", bgm.bOn), new XAttribute("sample", bgm.bSample)));
                }
            }
            return root;
        }

        private static XElement WithoutBookkeeping(XElement record)
        {
            // The copy leaves the stored records with their thumbnail, version and other
            // bookkeeping; setting a value of null removes an attribute, and an absent one is
            // ignored.
            XElement copy = new XElement(record);
            foreach (string name in RecordBookkeeping)
            {
                copy.SetAttributeValue(name, null);
            }
            return copy;
        }

        /// <summary>
        /// Saves a record with a thumbnail file name beside it; the caller writes the thumbnail there.
        /// </summary>
        private unsafe bool SaveRecord(XElement record, ref string strThumbnailPath)
        {
            if (this.m_pRecordManager == null)
            {
                return false;
            }
            // The "N" format gives 32 hex digits without hyphens, so each save gets a new bmp name
            // in the record folder.
            string thumbnail = System.IO.Path.Combine(Module1.GetRecordFolder(this.m_pRecordManager), "thumb_" + Guid.NewGuid().ToString("N") + ".bmp");
            record.SetAttributeValue("thumbnail", thumbnail);
            // A result of 4096 or more counts as failure: the baseline and strThumbnailPath stay
            // as they were, though record already carries the thumbnail attribute.
            if (Module1.AddRecord(this.m_pRecordManager, record) >= 4096)
            {
                return false;
            }
            // The saved record becomes the baseline, so saving the same state again is reported as
            // unmodified.
            this.m_lastRecordState = record;
            strThumbnailPath = thumbnail;
            return true;
        }

        /// <summary>
        /// At the first start, the starting state becomes the one later edits are compared with.
        /// </summary>
        public void TryToCreateInitialRecord(string strVersion, List<CAudioItemData> listBGM, long nEndPos)
        {
            // Only the first call sets a baseline; later calls, and calls after a save or restore,
            // do nothing.
            if (this.m_lastRecordState == null)
            {
                this.m_lastRecordState = this.MakeRecord(strVersion, listBGM, nEndPos);
            }
        }

        /// <summary>
        /// Whether the editing state differs from the last saved (or restored, or starting) one; the
        /// state is kept for SaveLastModel.
        /// </summary>
        public bool IsModified(string strVersion, List<CAudioItemData> listBGM, long nEndPos)
        {
            // Each call replaces the pending record, so SaveLastModel saves the state of the
            // latest check.
            this.m_pendingRecordState = this.MakeRecord(strVersion, listBGM, nEndPos);
            return this.IsPendingStateModified();
        }

        private bool IsPendingStateModified()
        {
            // DeepEquals compares element names, attribute values and child order, so moving one
            // storyboard item or toggling a bgm "on" counts as a change.
            return (this.m_lastRecordState == null)
                || !XNode.DeepEquals(WithoutBookkeeping(this.m_pendingRecordState), WithoutBookkeeping(this.m_lastRecordState));
        }

        /// <summary>
        /// Saves the state that IsModified took, when it was modified; strThumbnailPath stays "" otherwise.
        /// </summary>
        public bool SaveLastModel(ref string strThumbnailPath)
        {
            // The check is made again against the current baseline, which a save or restore may
            // have moved since IsModified; with nothing pending or nothing changed this returns
            // true without saving.
            if ((this.m_pendingRecordState == null) || !this.IsPendingStateModified())
            {
                return true;
            }
            XElement record = this.m_pendingRecordState;
            // The pending record is cleared before saving, so a failed save is not retried by the
            // next call.
            this.m_pendingRecordState = null;
            return this.SaveRecord(record, ref strThumbnailPath);
        }

        public bool SaveModel(string strVersion, List<CAudioItemData> listBGM, long nEndPos, ref string strThumbnailPath)
        {
            // Saves unconditionally, without comparing, and leaves m_pendingRecordState as it was.
            return this.SaveRecord(this.MakeRecord(strVersion, listBGM, nEndPos), ref strThumbnailPath);
        }

        /// <summary>
        /// Restores the session at index; with a version given, the state left behind is saved first
        /// when it was modified.
        /// </summary>
        public bool LoadAndSaveModel(int index, List<CAudioItemData> listLoadBGM, List<string> errFiles, string strVersion, List<CAudioItemData> listBGM, long nEndPos, ref string strThumbnailPath)
        {
            // A null strVersion skips both the check and the save of the state left behind.
            bool bSave = (strVersion != null) && this.IsModified(strVersion, listBGM, nEndPos);
            // Taken before LoadModel because loading replaces the editing state this record
            // describes.
            XElement previous = this.m_pendingRecordState;
            if (!this.LoadModel(index, listLoadBGM, errFiles))
            {
                return false;
            }
            // Made from the loaded state with play time 0 and possibly a null version; both are
            // bookkeeping, so they do not affect later comparisons.
            XElement loaded = this.MakeRecord(strVersion, listLoadBGM, 0);
            // SaveRecord sets the baseline to previous, and the next line then replaces it with
            // loaded, so later checks compare with the restored session.
            bool result = !bSave || this.SaveRecord(previous, ref strThumbnailPath);
            this.m_lastRecordState = loaded;
            this.m_pendingRecordState = null;
            return result;
        }

        public unsafe long GetRestoreInfoCount()
        {
            return (this.m_pRecordManager == null) ? 0 : Module1.GetRecordCount(this.m_pRecordManager);
        }

        /// <summary>
        /// The saved session at index; null when there is none. Without a thumbnail file, the first
        /// text clip's colour stands for it.
        /// </summary>
        public unsafe CRestoreData GetRestoreData(int index)
        {
            if (this.m_pRecordManager == null)
            {
                return null;
            }
            CNorbelioRecordRoot* pRecord = Module1.GetRecordAt(this.m_pRecordManager, index);
            if (pRecord == null)
            {
                return null;
            }
            XElement root = Module1.Record(pRecord).Root;
            Module1.ReleaseRecord(this.m_pRecordManager, pRecord);
            CRestoreData data = new CRestoreData();
            // Only the exact text "true" marks a session locked; a missing attribute or "True"
            // gives false.
            data.lockData = ((string)root.Attribute("locked") == "true");
            data.creationDate = (string)root.Attribute("created") ?? String.Empty;
            data.playTime = (long?)root.Attribute("playTime") ?? 0;
            data.outputPath = (string)root.Attribute("outputPath") ?? String.Empty;
            string thumbnail = (string)root.Attribute("thumbnail");
            // File.Exists is false for null, so a missing thumbnail attribute also gives "".
            data.savedThumbnailFilePath = System.IO.File.Exists(thumbnail) ? thumbnail : String.Empty;
            data.thumbnail = IntPtr.Zero;
            XElement first = root.Element("item");
            // Only a first item of kind "color" gives a colour, and every other case gives Black;
            // (int)(uint) keeps the bits, so 0xFF0000FF becomes opaque blue.
            data.colorThumb = ((first != null) && ((string)first.Attribute("kind") == "color"))
                ? System.Drawing.Color.FromArgb((int)(uint)first.Attribute("color")) : System.Drawing.Color.Black;
            return data;
        }
    }
}
