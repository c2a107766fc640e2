namespace moviecreatormodel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Linq;
    using nikonmoviemaker;
    using nikonxml;

    public partial class CQuaroNex
    {
        /// <summary>
        /// Rebuilds the storyboard from a record's "item" elements (kind image, movie or color; path,
        /// trimIn, trimOut, duration, color, orgPath; an optional "text" element). A missing file goes to
        /// errFiles and its item is left out.
        /// </summary>
        private unsafe bool LoadStoryBoard(CNorbelioRecordRoot* pRecord, List<string> errFiles)
        {
            XElement root = Module1.Record(pRecord).Root;
            this.ResetObjManager(this.m_pobjMgr);
            this.m_storyBoardGuidList.Clear();
            this.m_restoredOrgFilePathList.Clear();
            foreach (XElement item in root.Elements("item"))
            {
                StoryBoardObjectState obj;
                string kind = (string)item.Attribute("kind");
                string path = (string)item.Attribute("path") ?? String.Empty;
                if (kind == "color")
                {
                    obj = new StoryBoardObjectState();
                    obj.Kind = StoryBoardKind.ColorBox;
                    obj.Duration = (long)item.Attribute("duration");
                    obj.Color = (uint)item.Attribute("color");
                }
                else
                {
                    if (!System.IO.File.Exists(path))
                    {
                        errFiles.Add(path);
                        continue;
                    }
                    CNorbelioStoryBoardObject* pMedia = this.CreateMediaObject(path, kind == "movie");
                    if (pMedia == null)
                    {
                        errFiles.Add(path);
                        continue;
                    }
                    obj = Module1.StoryBoardObject(pMedia);
                    if (obj.Kind == StoryBoardKind.Movie)
                    {
                        obj.TrimIn = (long)item.Attribute("trimIn");
                        obj.TrimOut = (long)item.Attribute("trimOut");
                    }
                    Module1.delete(pMedia, 16ul);
                }
                XElement text = item.Element("text");
                if (text != null)
                {
                    obj.Text = new TextObjectState();
                    obj.Text.Text = (string)text.Attribute("string");
                    obj.Text.FontName = (string)text.Attribute("font");
                    obj.Text.FontSize = (float)text.Attribute("size");
                    obj.Text.FontStyle = (short)(int)text.Attribute("style");
                    obj.Text.Color = (uint)text.Attribute("color");
                    obj.Text.PosHorz = (int)text.Attribute("posHorz");
                    obj.Text.PosVert = (int)text.Attribute("posVert");
                    obj.Text.Range = (int)text.Attribute("range");
                    obj.Text.Start = (long)text.Attribute("start");
                    obj.Text.End = (long)text.Attribute("end");
                    obj.Text.IsFontSpecified = (bool)text.Attribute("fontSpecified");
                    obj.Text.Kind = (int?)text.Attribute("kind") ?? 0;
                }
                Module1.AppendStoryBoardObject(this.m_pobjMgr, Module1.CreateStoryBoardObject(obj));
                this.m_storyBoardGuidList.Add(Guid.NewGuid());
                this.m_restoredOrgFilePathList.Add((string)item.Attribute("orgPath") ?? String.Empty);
            }
            this.AddColorBoxToTailInternal(this.m_pobjMgr);
            return true;
        }

        /// <summary>
        /// Restores the style, time setting, Ken Burns, time-lapse image duration and the music
        /// ("bgm" elements with path, on and sample) of a record.
        /// </summary>
        private unsafe bool LoadPresentation(CNorbelioRecordRoot* pRecord, List<CAudioItemData> listBGM)
        {
            XElement root = Module1.Record(pRecord).Root;
            this.m_bKenBurnsEnable = (bool?)root.Attribute("kenBurns") ?? false;
            this.TimelapseImageDurationChange((int?)root.Attribute("timelapseImageDuration") ?? 1000000);
            this.TransitionChange((eTransitionStyle)((int?)root.Attribute("style") ?? 0));
            this.TimeSettingChange((eTimeSetting)((int?)root.Attribute("timeSetting") ?? (int)eTimeSetting.kNormal), null);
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
    }
}
