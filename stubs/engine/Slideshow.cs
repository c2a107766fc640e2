// Stand-in for the native slideshow engine: the slideshow model (its config at offset 0, whose
// first int is the transition style), the settings kept in "slideshow.ini" in the data folder
// (the MOVIEEDITOR_DATA environment variable, or MovieEditor in the local application data
// folder), and the engine that shows one item of the timeline (a picture for the set duration, a
// movie for its own length) and reports each start, the end of its transition (as ePaintingUpdated)
// and its end through the SlideshowEngineDelegate. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using moviecreatormodel;

internal sealed class SlideshowModelState
{
    public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
    public readonly List<string> Pictures = new List<string>();
    public readonly List<string> Movies = new List<string>();
    public readonly List<string> Timeline = new List<string>();
    public int CurrentIndex;
    public DateTime ShowStart;
    public nikonslideshow.eTransitionStyle RunTimeTransition;
}

internal sealed class SlideshowEngineState
{
    public IntPtr Model;
    public SlideshowEngineDelegate Notify;
    public IntPtr RenderWindow;
    public Timer Timer;
    public Timer TransitionTimer;
    public bool InTransition;
    public bool Playing;
    public bool Suspended;
    public bool Mute;
    public DateTime PictureStart;
    public long Remaining;
}

internal unsafe partial class Module1
{
    /// <summary>A show that runs this long ends even when it loops.</summary>
    internal static readonly TimeSpan SlideshowMaxTime = TimeSpan.FromHours(12);
    private static readonly TimeSpan SlideshowTransitionTime = TimeSpan.FromSeconds(1);

    internal static string DataFolder
    {
        get
        {
            string folder = Environment.GetEnvironmentVariable("MOVIEEDITOR_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MovieEditor");
            return folder;
        }
    }

    private static string SlideshowSettingsPath
    {
        get { return Path.Combine(DataFolder, "slideshow.ini"); }
    }

    internal static SlideshowModelState SlideshowModel(void* pModel)
    {
        return StateOf<SlideshowModelState>(pModel);
    }

    private static SlideshowEngineState SlideshowEngine(CNorbelioSlideshowEngine* e)
    {
        return StateOf<SlideshowEngineState>(e);
    }

    /// <summary>The model the engine shows.</summary>
    private static SlideshowModelState EngineModel(CNorbelioSlideshowEngine* e)
    {
        return SlideshowModel((void*)SlideshowEngine(e).Model);
    }

    /// <summary>Constructs the model in its block and reads the saved settings.</summary>
    internal static CNorbelioSlideshowModel* InitializeSlideshowModel(CNorbelioSlideshowModel* pModel)
    {
        SlideshowModelState state = new SlideshowModelState();
        if (File.Exists(SlideshowSettingsPath))
        {
            foreach (string line in File.ReadAllLines(SlideshowSettingsPath))
            {
                int sep = line.IndexOf('=');
                if (sep > 0)
                    state.Settings[line.Substring(0, sep)] = line.Substring(sep + 1);
            }
        }
        AttachState(pModel, state);
        *(int*)pModel = GetSlideshowSettingInt(pModel, "style", 0);
        return pModel;
    }

    internal static string GetSlideshowSetting(void* pModel, string key, string defaultValue)
    {
        string value;
        return SlideshowModel(pModel).Settings.TryGetValue(key, out value) ? value : defaultValue;
    }

    internal static int GetSlideshowSettingInt(void* pModel, string key, int defaultValue)
    {
        int value;
        return int.TryParse(GetSlideshowSetting(pModel, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    internal static void SetSlideshowSetting(void* pModel, string key, object value)
    {
        SlideshowModel(pModel).Settings[key] = Convert.ToString(value is bool ? ((bool)value ? 1 : 0) : value, CultureInfo.InvariantCulture);
    }

    /// <summary>Writes every setting, the style from the block included, to the settings file.</summary>
    private static bool SaveSlideshowSettings(CNorbelioSlideshowConfig* c)
    {
        SetSlideshowSetting(c, "style", *(int*)c);
        List<string> lines = new List<string>();
        foreach (var setting in SlideshowModel(c).Settings)
            lines.Add(setting.Key + "=" + setting.Value);
        try
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllLines(SlideshowSettingsPath, lines);
            return true;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return false;
        }
    }

    internal static bool gkz(CNorbelioSlideshowConfig* c) { return SaveSlideshowSettings(c); }
    internal static bool gla(CNorbelioSlideshowConfig* c) { return SaveSlideshowSettings(c); }
    internal static bool glb(CNorbelioSlideshowConfig* c) { return SaveSlideshowSettings(c); }
    internal static bool glc(CNorbelioSlideshowConfig* c) { return SaveSlideshowSettings(c); }
    internal static bool gld(CNorbelioSlideshowConfig* c) { return SaveSlideshowSettings(c); }

    /// <summary>The 32-bit alerts are saved as shown.</summary>
    internal static bool gle(CNorbelioSlideshowConfig* c)
    {
        SetSlideshowSetting(c, "alertMovieCreate", true);
        return SaveSlideshowSettings(c);
    }

    internal static bool glf(CNorbelioSlideshowConfig* c)
    {
        SetSlideshowSetting(c, "alertSlideshow", true);
        return SaveSlideshowSettings(c);
    }

    private static bool GetSlideshowPair(CNorbelioSlideshowConfig* c, string key, int* a, int* b)
    {
        string[] parts = GetSlideshowSetting(c, key, string.Empty).Split(',');
        if (parts.Length < 2)
            return false;
        *a = int.Parse(parts[0], CultureInfo.InvariantCulture);
        *b = int.Parse(parts[1], CultureInfo.InvariantCulture);
        return true;
    }

    internal static void gkt(CNorbelioSlideshowConfig* c, int x, int y) { SetSlideshowSetting(c, "settingPos", x + "," + y); }
    internal static bool gku(CNorbelioSlideshowConfig* c, int* x, int* y) { return GetSlideshowPair(c, "settingPos", x, y); }
    internal static void gkv(CNorbelioSlideshowConfig* c, int x, int y) { SetSlideshowSetting(c, "startPos", x + "," + y); }
    internal static bool gkw(CNorbelioSlideshowConfig* c, int* x, int* y) { return GetSlideshowPair(c, "startPos", x, y); }

    internal static void gkx(CNorbelioSlideshowConfig* c, int w, int h, bool bMaximized)
    {
        SetSlideshowSetting(c, "mainSize", w + "," + h + "," + (bMaximized ? 1 : 0));
    }

    internal static bool gky(CNorbelioSlideshowConfig* c, int* w, int* h, bool* bMaximized)
    {
        if (!GetSlideshowPair(c, "mainSize", w, h))
            return false;
        *bMaximized = GetSlideshowSetting(c, "mainSize", string.Empty).EndsWith(",1", StringComparison.Ordinal);
        return true;
    }

    internal static bool GetSettingWindowPos(CNorbelioSlideshowConfig* c, int* x, int* y) { return gku(c, x, y); }
    internal static bool GetStartWindowPos(CNorbelioSlideshowConfig* c, int* x, int* y) { return gkw(c, x, y); }
    internal static bool GetMainWindowSize(CNorbelioSlideshowConfig* c, int* w, int* h, bool* bMaximized) { return gky(c, w, h, bMaximized); }
    internal static void SetSettingWindowPos(CNorbelioSlideshowConfig* c, int x, int y) { gkt(c, x, y); }
    internal static void SetStartWindowPos(CNorbelioSlideshowConfig* c, int x, int y) { gkv(c, x, y); }
    internal static void SetMainWindowSize(CNorbelioSlideshowConfig* c, int w, int h, bool bMaximized) { gkx(c, w, h, bMaximized); }

    /// <summary>Takes the pictures and movies of the config.</summary>
    internal static bool InitializeConfigAndBGM(CNorbelioSlideshowModel* pModel, CNorbelioConfigFile* pConfig)
    {
        ConfigFileState config = ConfigFile(pConfig);
        SlideshowModelState model = SlideshowModel(pModel);
        if (config == null || model == null)
            return false;
        foreach (var source in config.Sources)
            (source.Key == CNorbelioSourceItem.eSourceType.kIMAGE ? model.Pictures : model.Movies).Add(source.Value);
        return true;
    }

    internal static void FreeBGM(CNorbelioSlideshowModel* pModel)
    {
    }

    internal static void FreeConfig(CNorbelioSlideshowModel* pModel)
    {
        SlideshowModelState model = SlideshowModel(pModel);
        model.Pictures.Clear();
        model.Movies.Clear();
        model.Timeline.Clear();
    }

    /// <summary>The show: the pictures that are there, and the movies when they are played; false when it is empty.</summary>
    internal static bool MakeTimeline(CNorbelioSlideshowModel* pModel)
    {
        SlideshowModelState model = SlideshowModel(pModel);
        model.Timeline.Clear();
        model.Timeline.AddRange(model.Pictures.FindAll(File.Exists));
        if (GetSlideshowSettingInt(pModel, "playMovie", 0) != 0)
            model.Timeline.AddRange(model.Movies);
        model.CurrentIndex = 0;
        model.ShowStart = DateTime.UtcNow;
        model.RunTimeTransition = (nikonslideshow.eTransitionStyle)(*(int*)pModel);
        return model.Timeline.Count > 0;
    }

    internal static void TryToUpdateRunTimeTransition(CNorbelioSlideshowModel* pModel)
    {
        SlideshowModelState model = SlideshowModel(pModel);
        nikonslideshow.eTransitionStyle style = (nikonslideshow.eTransitionStyle)(*(int*)pModel);
        model.RunTimeTransition = style == nikonslideshow.eTransitionStyle.kRandom
            ? (nikonslideshow.eTransitionStyle)new Random().Next(0, 3) : style;
    }

    internal static int GetCurrentTimelineIndex(CNorbelioSlideshowModel* pModel)
    {
        return SlideshowModel(pModel).CurrentIndex;
    }

    internal static bool IsLastTimeline(CNorbelioSlideshowModel* pModel)
    {
        SlideshowModelState model = SlideshowModel(pModel);
        return model.CurrentIndex >= model.Timeline.Count - 1;
    }

    internal static bool IsElapsedMaxTime(CNorbelioSlideshowModel* pModel)
    {
        return DateTime.UtcNow - SlideshowModel(pModel).ShowStart >= SlideshowMaxTime;
    }

    /// <summary>The config has movies, they are left out, and no picture is left to show.</summary>
    internal static bool IsShowIncludeMovieWarning(CNorbelioSlideshowModel* pModel)
    {
        SlideshowModelState model = SlideshowModel(pModel);
        return model.Movies.Count > 0 && GetSlideshowSettingInt(pModel, "playMovie", 0) == 0 && !model.Pictures.Exists(File.Exists);
    }

    internal static CNorbelioSlideshowEngine* InitializeSlideshowEngine(CNorbelioSlideshowEngine* e)
    {
        AttachState(e, new SlideshowEngineState());
        return e;
    }

    /// <summary>Joins the engine to its model, the receiver of its events and its notify window.</summary>
    internal static void ConnectSlideshowEngine(CNorbelioSlideshowEngine* e, CNorbelioSlideshowModel* pModel, SlideshowEngineDelegate notify)
    {
        SlideshowEngineState engine = SlideshowEngine(e);
        engine.Model = (IntPtr)pModel;
        engine.Notify = notify;
    }

    internal static void SetSlideshowRenderWindow(CNorbelioSlideshowEngine* e, IntPtr hWnd)
    {
        SlideshowEngine(e).RenderWindow = hWnd;
    }

    internal static void FreeSlideshowEngine(CNorbelioSlideshowEngine* e)
    {
        Stop(e);
        delete(e, 208ul);
    }

    internal static bool IsPreparePreview(CNorbelioSlideshowEngine* e)
    {
        return SlideshowEngine(e).RenderWindow != IntPtr.Zero;
    }

    /// <summary>Milliseconds an item is shown: a movie its own length, a picture the set duration.</summary>
    private static long ItemDuration(SlideshowEngineState engine, string path)
    {
        MovieInfo movie = SlideshowModel((void*)engine.Model).Movies.Contains(path) ? ReadMovieInfo(path) : null;
        return (movie != null) ? movie.Duration / TimeSpan.TicksPerMillisecond : GetSlideshowSettingInt((void*)engine.Model, "duration", 5) * 1000L;
    }

    /// <summary>The error eSetTimeLine reports for a picture whose file is gone (4098 would be out of resources).</summary>
    internal const int SlideshowErrorFileNotFound = 2;

    /// <summary>Shows the item at index: its start is reported now, the end of its transition after
    /// that and its end after its duration; a picture that can't be read is reported as an eSetTimeLine
    /// error. Not played during a pause, it stays paused for Resume.</summary>
    private static bool PlayPicture(CNorbelioSlideshowEngine* e, int index, bool bPlay)
    {
        SlideshowEngineState engine = SlideshowEngine(e);
        SlideshowModelState model = SlideshowModel((void*)engine.Model);
        if (model == null || index < 0 || index >= model.Timeline.Count)
            return false;
        bool bSuspended = engine.Suspended && !bPlay;
        Stop(e);
        model.CurrentIndex = index;
        engine.Suspended = bSuspended;
        if (!File.Exists(model.Timeline[index]))
        {
            engine.Notify?.Invoke((int)eEngineEvent.eSetTimeLine, SlideshowErrorFileNotFound);
            return true;
        }
        engine.Playing = bPlay;
        engine.InTransition = bPlay && model.RunTimeTransition != nikonslideshow.eTransitionStyle.kTransitionStandard;
        engine.Notify?.Invoke((int)eEngineEvent.ePlayPictureStart, index);
        engine.Notify?.Invoke((int)eEngineEvent.ePaintingUpdated, index);
        engine.Remaining = ItemDuration(engine, model.Timeline[index]);
        if (bPlay)
            StartPictureTimer(engine, engine.Remaining);
        if (engine.InTransition)
        {
            engine.TransitionTimer = new Timer(state =>
            {
                engine.InTransition = false;
                if (engine.Playing)
                    engine.Notify?.Invoke((int)eEngineEvent.ePaintingUpdated, index);
            }, null, (long)SlideshowTransitionTime.TotalMilliseconds, Timeout.Infinite);
        }
        return true;
    }

    private static void StartPictureTimer(SlideshowEngineState engine, long milliseconds)
    {
        engine.PictureStart = DateTime.UtcNow;
        engine.Remaining = milliseconds;
        engine.Timer = new Timer(state =>
        {
            SlideshowEngineState target = (SlideshowEngineState)state;
            if (!target.Playing)
                return;
            target.Playing = false;
            target.Notify?.Invoke((int)eEngineEvent.ePlayPictureComplete, SlideshowModel((void*)target.Model).CurrentIndex);
        }, engine, milliseconds, Timeout.Infinite);
    }

    internal static bool Start(CNorbelioSlideshowEngine* e, bool bPlay)
    {
        return PlayPicture(e, 0, bPlay);
    }

    internal static bool MoveToNextTimeline(CNorbelioSlideshowEngine* e, bool bPlay)
    {
        return PlayPicture(e, EngineModel(e).CurrentIndex + 1, bPlay);
    }

    internal static bool MoveToTimeline(CNorbelioSlideshowEngine* e, int index, bool bPlay)
    {
        return PlayPicture(e, index, bPlay);
    }

    internal static bool CanNext(CNorbelioSlideshowEngine* e)
    {
        SlideshowModelState model = EngineModel(e);
        return model != null && model.CurrentIndex < model.Timeline.Count - 1;
    }

    internal static bool CanPrev(CNorbelioSlideshowEngine* e)
    {
        SlideshowModelState model = EngineModel(e);
        return model != null && model.CurrentIndex > 0;
    }

    internal static bool Next(CNorbelioSlideshowEngine* e)
    {
        return CanNext(e) && MoveToNextTimeline(e, !SlideshowEngine(e).Suspended);
    }

    internal static bool Prev(CNorbelioSlideshowEngine* e)
    {
        return CanPrev(e) && PlayPicture(e, EngineModel(e).CurrentIndex - 1, !SlideshowEngine(e).Suspended);
    }

    internal static bool Suspend(CNorbelioSlideshowEngine* e)
    {
        SlideshowEngineState engine = SlideshowEngine(e);
        if (!engine.Playing)
            return false;
        engine.Playing = false;
        engine.Suspended = true;
        engine.Timer?.Dispose();
        engine.Remaining = Math.Max(0, engine.Remaining - (long)(DateTime.UtcNow - engine.PictureStart).TotalMilliseconds);
        engine.Notify?.Invoke((int)eEngineEvent.ePaintingUpdated, 0);
        return true;
    }

    internal static bool Resume(CNorbelioSlideshowEngine* e)
    {
        SlideshowEngineState engine = SlideshowEngine(e);
        if (!engine.Suspended)
            return false;
        engine.Suspended = false;
        engine.Playing = true;
        StartPictureTimer(engine, engine.Remaining);
        engine.Notify?.Invoke((int)eEngineEvent.ePaintingUpdated, 0);
        return true;
    }

    internal static bool Stop(CNorbelioSlideshowEngine* e)
    {
        SlideshowEngineState engine = SlideshowEngine(e);
        engine.Playing = false;
        engine.Timer?.Dispose();
        engine.Timer = null;
        engine.TransitionTimer?.Dispose();
        engine.TransitionTimer = null;
        engine.InTransition = false;
        return true;
    }

    /// <summary>The first second of a played item is its transition, unless the style is the plain cut.</summary>
    internal static bool IsPlayTransition(CNorbelioSlideshowEngine* e)
    {
        SlideshowEngineState engine = SlideshowEngine(e);
        return engine.Playing && engine.InTransition;
    }

    internal static void SetSlideshowMute(CNorbelioSlideshowEngine* e, bool bMute)
    {
        SlideshowEngine(e).Mute = bMute;
    }

    internal static bool IsSlideshowMute(CNorbelioSlideshowEngine* e)
    {
        return SlideshowEngine(e).Mute;
    }
}
