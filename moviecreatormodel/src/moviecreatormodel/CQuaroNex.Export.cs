namespace moviecreatormodel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using nikonmoviemaker;

    public partial class CQuaroNex
    {
        private static string DescribeSettings(eExportFormatType format, eExportCodecType videoCodec, eExportCodecType audioCodec, int width, int height, int frameRate, int bitRate, int audioChannels, int audioSampleRate, int audioBitsPerSample, bool bAudioFadeout)
        {
            return String.Format(CultureInfo.InvariantCulture,
                "format={0} video={1} {2}x{3} {4}fps {5}bps audio={6} {7}ch {8}Hz {9}bit fadeout={10}",
                format, videoCodec, width, height, frameRate, bitRate, audioCodec, audioChannels, audioSampleRate, audioBitsPerSample, bAudioFadeout);
        }

        /// <summary>
        /// Renders the storyboard (the export copy that ReplaceCachedStoryboardToOriginal made, else the
        /// storyboard itself) to the file; progress and completion go to the export progress window.
        /// False when there is nothing to export or the folder does not exist.
        /// </summary>
        public unsafe bool ExportFile(string strPath, eExportFormatType format, eExportCodecType videoCodec, eExportCodecType audioCodec, int width, int height, int frameRate, int bitRate, int audioChannels, int audioSampleRate, int audioBitsPerSample, bool bAudioFadeout)
        {
            CNorbelioObjectManager* pMgr = (Module1.GetStoryBoardObjectCount(this.m_pobjMgrForExport) > 0) ? this.m_pobjMgrForExport : this.m_pobjMgr;
            if ((this.m_storyBoardGuidList.Count == 0) || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(strPath))))
            {
                return false;
            }
            long duration = Module1.UpdateTimeline(this.m_pTimelineObject, pMgr);
            List<string> lines = new List<string>();
            lines.Add(DescribeSettings(format, videoCodec, audioCodec, width, height, frameRate, bitRate, audioChannels, audioSampleRate, audioBitsPerSample, bAudioFadeout));
            lines.Add(String.Format(CultureInfo.InvariantCulture, "duration={0} style={1:D} videoVolume={2} volume={3}",
                duration / 10000000.0, this.m_eTransitionStyle, this.m_bVideosVolumeOn ? "on" : "off", this.m_bWholeVolumeOn ? "on" : "off"));
            lines.AddRange(Module1.DescribeStoryBoard(pMgr));
            this.m_strOutputFilePath = strPath;
            Module1.RunPlayerJob(this.GetTargetElement(eTargetObject.kTimeline), this.m_hExportProgressReceivableWpfCtrl, Module1.EncodeRate,
                () => Module1.WriteOutputFile(strPath, lines));
            return true;
        }

        /// <summary>
        /// The config's movies that exist, with what the engine reads of them (the unreadable ones with
        /// null when asked for). The timeline gets their lengths, and m_iPlayTimeList their ends.
        /// </summary>
        private unsafe List<KeyValuePair<string, MovieInfo>> PrepareConfigMovies(bool bIncludeUnreadable)
        {
            List<KeyValuePair<string, MovieInfo>> movies = new List<KeyValuePair<string, MovieInfo>>();
            this.m_iPlayTimeList.Clear();
            long end = 0;
            foreach (string path in this.GetFilePathsInConfigForMovie())
            {
                if (!File.Exists(path))
                {
                    continue;
                }
                MovieInfo info = Module1.ReadMovieInfo(path);
                if ((info == null) && !bIncludeUnreadable)
                {
                    continue;
                }
                movies.Add(new KeyValuePair<string, MovieInfo>(path, info));
                end += (info == null) ? 0 : info.Duration;
                this.m_iPlayTimeList.Add(end);
            }
            Module1.LoadPlayer(this.GetTargetElement(eTargetObject.kTimeline), end, 0);
            return movies;
        }

        /// <summary>
        /// The output file of the index-th converted movie: the name given (numbered "_2", "_3"... after
        /// the first when there are several), else the source's name; the extension given, else ext.
        /// </summary>
        private static string ConvertedFilePath(string strFolder, string strName, string strSource, int index, string ext)
        {
            string name = String.IsNullOrEmpty(strName) ? Path.GetFileNameWithoutExtension(strSource) : Path.GetFileNameWithoutExtension(strName);
            if (!String.IsNullOrEmpty(strName) && (index > 0))
            {
                name += "_" + (index + 1).ToString(CultureInfo.InvariantCulture);
            }
            string extension = String.IsNullOrEmpty(strName) ? ext : Path.GetExtension(strName);
            return Path.Combine(strFolder, name + extension);
        }

        private static string FormatExtension(eExportFormatType format)
        {
            switch (format)
            {
            case eExportFormatType.eFormatMOV:
                return ".mov";
            case eExportFormatType.eFormatAVI:
                return ".avi";
            default:
                return ".mp4";
            }
        }

        /// <summary>
        /// Re-encodes each movie of the config with the settings given into the folder.
        /// </summary>
        public unsafe bool DetailConvertFile(string strFolder, string strName, eExportFormatType format, eExportCodecType videoCodec, eExportCodecType audioCodec, int width, int height, int frameRate, int bitRate, int audioChannels, int audioSampleRate, int audioBitsPerSample, bool bAudioFadeout)
        {
            List<KeyValuePair<string, MovieInfo>> movies = this.PrepareConfigMovies(false);
            if ((movies.Count == 0) || !Directory.Exists(strFolder))
            {
                return false;
            }
            string settings = DescribeSettings(format, videoCodec, audioCodec, width, height, frameRate, bitRate, audioChannels, audioSampleRate, audioBitsPerSample, bAudioFadeout);
            Module1.RunPlayerJob(this.GetTargetElement(eTargetObject.kTimeline), this.m_hExportProgressReceivableWpfCtrl, Module1.EncodeRate, () =>
            {
                uint error = 0;
                for (int i = 0; (i < movies.Count) && (error == 0); i++)
                {
                    error = Module1.WriteOutputFile(ConvertedFilePath(strFolder, strName, movies[i].Key, i, FormatExtension(format)), new[]
                    {
                        settings,
                        String.Format(CultureInfo.InvariantCulture, "source=\"{0}\" length={1}", movies[i].Key, movies[i].Value.Duration / 10000000.0),
                    });
                }
                return error;
            });
            return true;
        }

        /// <summary>
        /// Whether some movie of the config can't be converted quickly (the engine can't read its
        /// streams); isDoneError tells whether some other movie still can.
        /// </summary>
        public bool IsGOPConvetError(out bool isDoneError)
        {
            List<KeyValuePair<string, MovieInfo>> movies = this.PrepareConfigMovies(true);
            isDoneError = movies.Exists(movie => movie.Value != null);
            return movies.Exists(movie => movie.Value == null);
        }

        /// <summary>
        /// Converts each movie of the config into the folder keeping its streams; a movie that can't be
        /// converted quickly is copied when bCopyUnsupported, else skipped.
        /// </summary>
        public unsafe bool QuickConvertFile(string strFolder, string strName, bool bCopyUnsupported)
        {
            List<KeyValuePair<string, MovieInfo>> movies = this.PrepareConfigMovies(bCopyUnsupported);
            if ((movies.Count == 0) || !Directory.Exists(strFolder))
            {
                return false;
            }
            Module1.RunPlayerJob(this.GetTargetElement(eTargetObject.kTimeline), this.m_hExportProgressReceivableWpfCtrl, Module1.EncodeRate, () =>
            {
                uint error = 0;
                for (int i = 0; (i < movies.Count) && (error == 0); i++)
                {
                    // The name given has no extension: each copy keeps its source's.
                    string ext = Path.GetExtension(movies[i].Key);
                    error = Module1.CopyOutputFile(movies[i].Key, ConvertedFilePath(strFolder, String.IsNullOrEmpty(strName) ? strName : strName + ext, movies[i].Key, i, ext));
                }
                return error;
            });
            Module1.PostMediaInitDone(this.GetTargetElement(eTargetObject.kTimeline));
            return true;
        }

        /// <summary>
        /// Joins the config's movies, in order, into one file.
        /// </summary>
        public unsafe bool QuickConnectFile(string strPath)
        {
            List<KeyValuePair<string, MovieInfo>> movies = this.PrepareConfigMovies(false);
            if ((movies.Count == 0) || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(strPath))))
            {
                return false;
            }
            List<string> lines = new List<string>();
            long start = 0;
            foreach (var movie in movies)
            {
                lines.Add(String.Format(CultureInfo.InvariantCulture, "source=\"{0}\" start={1} length={2}", movie.Key, start / 10000000.0, movie.Value.Duration / 10000000.0));
                start += movie.Value.Duration;
            }
            lines.Insert(0, String.Format(CultureInfo.InvariantCulture, "connect duration={0}", start / 10000000.0));
            Module1.RunPlayerJob(this.GetTargetElement(eTargetObject.kTimeline), this.m_hExportProgressReceivableWpfCtrl, Module1.EncodeRate,
                () => Module1.WriteOutputFile(strPath, lines));
            Module1.PostMediaInitDone(this.GetTargetElement(eTargetObject.kTimeline));
            return true;
        }
    }
}
