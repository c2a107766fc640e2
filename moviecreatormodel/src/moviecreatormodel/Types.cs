namespace moviecreatormodel
{
    using System;

    /// <summary>
    /// Transition style; the value is the combo index of the main window.
    /// </summary>
    public enum eTransitionStyle
    {
        kTransitionStandard = 0,
        kFadeinFadeout = 1,
        kWipe = 2,
        kRandom = 3,
        kTimeLapse = 4,
    }

    /// <summary>
    /// Playback time setting: 0 to 3 are the normal styles, 4 to 8 the time-lapse ones.
    /// </summary>
    public enum eTimeSetting
    {
        kFast = 0,
        kNormal = 1,
        kSlow = 2,
        kDurationAdjustBgm = 3,
        kRepeat1 = 4,
        kRepeat2 = 5,
        kRepeat3 = 6,
        kRepeat5 = 7,
        kRepeatAdjustBgm = 8,
    }

    /// <summary>
    /// The timeline, or the preview object of the trim and text windows.
    /// </summary>
    public enum eTargetObject
    {
        kTimeline = 0,
        kPreview = 1,
    }

    public enum eTextDispRange
    {
        kEntire = 0,
        kBeginning = 1,
        kEnding = 2,
        kNoSpecified = 3,
    }

    public enum eTextPos
    {
        kHead = 0,
        kCenter = 1,
        kTail = 2,
    }

    public enum eTextClipKind
    {
        kNone = 0,
        kTitleClip = 1,
        kTitleClipBgColor = 2,
        kMessageClip = 3,
        kOtherClip = 4,
    }

    public enum eMediaType
    {
        kNoType = 0,
        kImageType = 1,
        kMovieType = 2,
        kTextClip = 3,
    }

    /// <summary>
    /// Result of the object manager; the native result is cast to it, 0 being success.
    /// </summary>
    public enum eObjMngResultCode
    {
        kSucceed = 0,
        kOtherErr = 1,
    }

    /// <summary>
    /// Output size; the value is the index of 3840x2160, 1920x1080, 1280x720, 960x540, 640x480, 640x424.
    /// </summary>
    public enum eMovieSize
    {
        eEMSTypeL = 0,
        eEMSTypeM = 1,
        eEMSTypeS = 2,
        eEMSTypeXS = 3,
        eEMSTypeVGA = 4,
        eEMSTypeVGA3x2 = 5,
    }

    public enum eExportFormatType
    {
        eFormatNOFILTER = 0,
        eFormatMP4,
        eFormatMOV,
        eFormatAVI,
    }

    public enum eExportCodecType
    {
        eH264 = 0,
        eAAC,
        ePCM,
    }

    public enum eToneMode
    {
        kUnknown = 0,
        kSDR,
        kHDR,
        kPQ300,
        kPQ500,
    }

    /// <summary>
    /// Event codes of the engine's window message (its lParam).
    /// </summary>
    public enum eEventCode
    {
        EC_COMPLETE = 1,
        EC_DA_COMPLETE = 0x1001,
        EC_DEALING_WITH_SEEK = 0x1002,
        EC_MEDIA_INIT_DONE = 0x1003,
    }

    public enum eMediaInterfaceErrorCode : uint
    {
        S_OK = 0,
        ERROR_OUT_OF_MEMORY = 14,
        ERROR_FILE_SPACEFULL = 0x1001,
        ERROR_FILE_LIMIT = 0x1002,
        ERROR_DEST_FAT32_LIMITATION = 0x1003,
        ERROR_DEST_SPACEFULL = 0x1004,
        E_OUTOFMEMORY = 0x8007000E,
    }

    public enum MediaEventType
    {
        MEDIA_EVENT_PLAY_FINISHED = 0x2001,
        MEDIA_EVENT_STOPPED,
        MEDIA_EVENT_PAUSED,
    }

    /// <summary>
    /// Events of the slideshow engine, passed to SlideshowEngineDelegate as notifyCommand.
    /// </summary>
    public enum eEngineEvent
    {
        ePlayPictureStart = 1,
        ePlayPictureComplete,
        eSetTimeLine,
        ePaintingUpdated,
    }

    public delegate bool SlideshowEngineDelegate(int notifyCommand, int value);

    /// <summary>
    /// Text of a text clip or an image text.
    /// </summary>
    public struct CTextInfo
    {
        public string strText;
        public System.Drawing.Font font;
        public System.Drawing.Color color;
        public eTextPos posHorz;
        public eTextPos posVert;
        public eTextDispRange rangeDisp;
        public long durationDisp;
        public bool isFontSpecified;
    }

    public struct CImageTextDurationInfo
    {
        public Guid keyGuid;
        public eTextDispRange range;
        public long duration;
    }

    public class CAudioItemData
    {
        public string path;
        public bool bOn;
        public bool bSample;
    }

    public unsafe class CThumbnailsData
    {
        public byte*[] buffers;
    }
}

namespace moviecreatormodel
{
    /// <summary>
    /// One saved editing session as the restore dialog shows it.
    /// </summary>
    public class CRestoreData
    {
        public bool lockData;
        public string creationDate;
        public long playTime;
        public string outputPath;
        public string savedThumbnailFilePath;
        public System.IntPtr thumbnail;
        public System.Drawing.Color colorThumb;
        public int thumbSize;
        public int thumbWidth;
        public int thumbHeight;
    }
}
