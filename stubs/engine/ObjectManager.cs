// Stand-in for the native engine's storyboard object manager and timeline object.
// The storyboard is a list of storyboard objects (image, movie, colour box with an optional text),
// each a block from NewObject carrying its state. Durations are in 100 ns units. Clips follow one
// another on the timeline (Player.cs plays it); transitions are recorded on the objects.
using System;
using System.Collections.Generic;
using nikonmedia;
using nikonmoviemaker;

internal enum StoryBoardKind { Image, Movie, ColorBox }

internal sealed class StoryBoardObjectState
{
    public StoryBoardKind Kind;
    public string Path = string.Empty;
    public long SourceDuration;
    public long TrimIn;
    public long TrimOut;
    public long Duration;
    public long MinimumDuration;
    public double FrameRate;
    public int Width;
    public int Height;
    public uint Color;
    public TextObjectState Text;
    public float[] KenBurns;
    public eNorbelioTransition TransitionType;
    public long TransitionDuration;
    public bool TransitionEnabled;

    public StoryBoardObjectState Clone()
    {
        StoryBoardObjectState copy = (StoryBoardObjectState)MemberwiseClone();
        copy.Text = Text?.Clone();
        copy.KenBurns = (float[])KenBurns?.Clone();
        return copy;
    }
}

internal sealed class TextObjectState
{
    public string Text = string.Empty;
    public string FontName = string.Empty;
    public float FontSize;
    public short FontStyle;
    public uint Color;
    public int PosHorz;
    public int PosVert;
    public int Range;
    public long Start;
    public long End;
    public bool IsFontSpecified;
    public int Kind;

    public TextObjectState Clone()
    {
        return (TextObjectState)MemberwiseClone();
    }
}

internal sealed class ObjectManagerState
{
    public readonly List<IntPtr> StoryBoard = new List<IntPtr>();
    public readonly List<IntPtr> SubObjects = new List<IntPtr>();
    public readonly List<string> Bgm = new List<string>();
    public bool TimelapseMode;
    public uint TimelapseImageDuration = 5000000;
    public long ImageDuration = 50000000;
    public int RepeatCount = 1;
    public long BgmTotalDuration;
    public bool Changed;
}

internal unsafe partial class Module1
{
    internal const int ResultSucceed = 0;
    internal const int ResultOtherError = 1;

    private static ObjectManagerState Manager(CNorbelioObjectManager* pMgr)
    {
        return StateOf<ObjectManagerState>(pMgr);
    }

    internal static StoryBoardObjectState StoryBoardObject(CNorbelioStoryBoardObject* pObj)
    {
        return StateOf<StoryBoardObjectState>(pObj);
    }

    internal static CNorbelioObjectManager* CreateObjectManager()
    {
        return (CNorbelioObjectManager*)NewObject(new ObjectManagerState());
    }

    internal static void DeleteObjectManager(CNorbelioObjectManager* pMgr)
    {
        ObjectManagerState state = Manager(pMgr);
        if (state == null)
            return;
        foreach (IntPtr p in state.StoryBoard)
            delete((void*)p, MinimumObjectSize);
        foreach (IntPtr p in state.SubObjects)
            delete((void*)p, MinimumObjectSize);
        delete(pMgr, MinimumObjectSize);
    }

    internal static CNorbelioStoryBoardObject* CreateStoryBoardObject(StoryBoardObjectState state)
    {
        return (CNorbelioStoryBoardObject*)NewObject(state);
    }

    internal static void AppendStoryBoardObject(CNorbelioObjectManager* pMgr, CNorbelioStoryBoardObject* pObj)
    {
        ObjectManagerState state = Manager(pMgr);
        state.StoryBoard.Add((IntPtr)pObj);
        state.Changed = true;
    }

    internal static void InsertStoryBoardObject(CNorbelioObjectManager* pMgr, int index, CNorbelioStoryBoardObject* pObj)
    {
        ObjectManagerState state = Manager(pMgr);
        state.StoryBoard.Insert(Math.Min(Math.Max(index, 0), state.StoryBoard.Count), (IntPtr)pObj);
        state.Changed = true;
    }

    /// <summary>Puts the first count objects in the given order.</summary>
    internal static void ReplaceStoryBoardObjects(CNorbelioObjectManager* pMgr, List<IntPtr> objects, int count)
    {
        ObjectManagerState state = Manager(pMgr);
        for (int i = 0; i < count; i++)
            state.StoryBoard[i] = objects[i];
        state.Changed = true;
    }

    /// <summary>The timing and the music of one storyboard given to another.</summary>
    internal static void CopyManagerSettings(CNorbelioObjectManager* pFrom, CNorbelioObjectManager* pTo)
    {
        ObjectManagerState from = Manager(pFrom), to = Manager(pTo);
        to.TimelapseMode = from.TimelapseMode;
        to.TimelapseImageDuration = from.TimelapseImageDuration;
        to.ImageDuration = from.ImageDuration;
        to.RepeatCount = from.RepeatCount;
        to.BgmTotalDuration = from.BgmTotalDuration;
        to.Bgm.Clear();
        to.Bgm.AddRange(from.Bgm);
    }

    internal static List<string> GetBgmList(CNorbelioObjectManager* pMgr)
    {
        return Manager(pMgr).Bgm;
    }

    internal static int GetStoryBoardObjectCount(CNorbelioObjectManager* pMgr)
    {
        return Manager(pMgr).StoryBoard.Count;
    }

    internal static CNorbelioStoryBoardObject* GetStoryBoardObjectAt(CNorbelioObjectManager* pMgr, int index)
    {
        List<IntPtr> list = Manager(pMgr).StoryBoard;
        if (index < 0 || index >= list.Count)
            return null;
        return (CNorbelioStoryBoardObject*)list[index];
    }

    internal static void RemoveStoryBoardObjectAt(CNorbelioObjectManager* pMgr, int index)
    {
        ObjectManagerState state = Manager(pMgr);
        if (index < 0 || index >= state.StoryBoard.Count)
            return;
        delete((void*)state.StoryBoard[index], MinimumObjectSize);
        state.StoryBoard.RemoveAt(index);
        state.Changed = true;
    }

    /// <summary>A target at or past the end appends, as the model's guid list does.</summary>
    internal static void MoveStoryBoardObject(CNorbelioObjectManager* pMgr, int fromIndex, int toIndex)
    {
        ObjectManagerState state = Manager(pMgr);
        if (fromIndex < 0 || fromIndex >= state.StoryBoard.Count)
            return;
        IntPtr p = state.StoryBoard[fromIndex];
        state.StoryBoard.RemoveAt(fromIndex);
        state.StoryBoard.Insert(Math.Min(Math.Max(toIndex, 0), state.StoryBoard.Count), p);
        state.Changed = true;
    }

    /// <summary>Inserts a copy of the object at fromIndex at toIndex; 0 on success.</summary>
    internal static int CopyStoryBoardObject(CNorbelioObjectManager* pMgr, int fromIndex, int toIndex)
    {
        ObjectManagerState state = Manager(pMgr);
        if (fromIndex < 0 || fromIndex >= state.StoryBoard.Count || toIndex < 0 || toIndex > state.StoryBoard.Count)
            return ResultOtherError;
        StoryBoardObjectState copy = StoryBoardObject((CNorbelioStoryBoardObject*)state.StoryBoard[fromIndex]).Clone();
        state.StoryBoard.Insert(toIndex, (IntPtr)CreateStoryBoardObject(copy));
        state.Changed = true;
        return ResultSucceed;
    }

    internal static int GetSubObjectCount(CNorbelioObjectManager* pMgr)
    {
        return Manager(pMgr).SubObjects.Count;
    }

    internal static void RemoveSubObjectAt(CNorbelioObjectManager* pMgr, int index)
    {
        ObjectManagerState state = Manager(pMgr);
        delete((void*)state.SubObjects[index], MinimumObjectSize);
        state.SubObjects.RemoveAt(index);
    }

    internal static void ResetState(CNorbelioObjectManager* pMgr)
    {
        ObjectManagerState state = Manager(pMgr);
        state.TimelapseMode = false;
        state.RepeatCount = 1;
        state.BgmTotalDuration = 0;
    }

    internal static void SetChangedFlag(CNorbelioObjectManager* pMgr, bool bChanged)
    {
        Manager(pMgr).Changed = bChanged;
    }

    internal static void SetTimelapseMode(CNorbelioObjectManager* pMgr, bool bTimelapse)
    {
        Manager(pMgr).TimelapseMode = bTimelapse;
    }

    internal static void SetTimelapseImageDuration(CNorbelioObjectManager* pMgr, uint unDuration)
    {
        Manager(pMgr).TimelapseImageDuration = unDuration;
    }

    internal static uint GetTimelapseImageDuration(CNorbelioObjectManager* pMgr)
    {
        return Manager(pMgr).TimelapseImageDuration;
    }

    internal static void SetImageDuration(CNorbelioObjectManager* pMgr, long nDuration)
    {
        Manager(pMgr).ImageDuration = nDuration;
    }

    internal static void SetTimelapseRepeatCount(CNorbelioObjectManager* pMgr, int nCount)
    {
        Manager(pMgr).RepeatCount = nCount;
    }

    internal static void SetMinimumDuration(CNorbelioStoryBoardObject* pObj, long nDuration)
    {
        StoryBoardObject(pObj).MinimumDuration = nDuration;
    }

    internal static bool ExistsImageMedia(CNorbelioObjectManager* pMgr)
    {
        foreach (IntPtr p in Manager(pMgr).StoryBoard)
        {
            if (StoryBoardObject((CNorbelioStoryBoardObject*)p).Kind == StoryBoardKind.Image)
                return true;
        }
        return false;
    }

    internal static void SetBgmTotalDuration(CNorbelioObjectManager* pMgr, long nDuration)
    {
        Manager(pMgr).BgmTotalDuration = nDuration;
    }

    private static int CountImages(ObjectManagerState state, out long otherDuration)
    {
        int images = 0;
        otherDuration = 0;
        // The last object is the tail colour box, which the music does not cover.
        for (int i = 0; i < state.StoryBoard.Count - 1; i++)
        {
            StoryBoardObjectState obj = StoryBoardObject((CNorbelioStoryBoardObject*)state.StoryBoard[i]);
            if (obj.Kind == StoryBoardKind.Image)
                images++;
            else
                otherDuration += ClipLength(state, obj);
        }
        return images;
    }

    /// <summary>The image duration that makes the storyboard as long as the music; 0 without images.</summary>
    internal static long GetDurationForAdjustBgm(CNorbelioObjectManager* pMgr)
    {
        ObjectManagerState state = Manager(pMgr);
        long other;
        int images = CountImages(state, out other);
        return images == 0 ? 0 : Math.Max(0, state.BgmTotalDuration - other) / images;
    }

    /// <summary>How many time-lapse rounds of the images fit in the music.</summary>
    internal static int GetLoopCountForAdjustBgm(CNorbelioObjectManager* pMgr)
    {
        ObjectManagerState state = Manager(pMgr);
        long other;
        int images = CountImages(state, out other);
        long round = images * state.TimelapseImageDuration;
        return round == 0 ? 0 : (int)(Math.Max(0, state.BgmTotalDuration - other) / round);
    }

    internal static long ClipLength(ObjectManagerState state, StoryBoardObjectState obj)
    {
        switch (obj.Kind)
        {
        case StoryBoardKind.Movie:
            return obj.TrimOut - obj.TrimIn;
        case StoryBoardKind.Image:
            if (state.TimelapseMode)
                return state.TimelapseImageDuration * state.RepeatCount;
            return Math.Max(state.ImageDuration, obj.MinimumDuration);
        default:
            return obj.Duration;
        }
    }

    internal static long GetClipLength(CNorbelioObjectManager* pMgr, CNorbelioStoryBoardObject* pObj)
    {
        return ClipLength(Manager(pMgr), StoryBoardObject(pObj));
    }

    internal static void SetTransitionType(CNorbelioStoryBoardObject* pObj, eNorbelioTransition type)
    {
        StoryBoardObject(pObj).TransitionType = type;
    }

    internal static void SetTransitionDuration(CNorbelioStoryBoardObject* pObj, long nDuration)
    {
        StoryBoardObject(pObj).TransitionDuration = nDuration;
    }

    internal static void SetTransitionEnabled(CNorbelioStoryBoardObject* pObj, bool bEnabled)
    {
        StoryBoardObject(pObj).TransitionEnabled = bEnabled;
    }

    /// <summary>Lays the storyboard on the timeline; returns its length.</summary>
    internal static long UpdateTimeline(CNorbelioTimelineObject* pTimeline, CNorbelioObjectManager* pMgr)
    {
        TimelineState timeline = StateOf<TimelineState>(pTimeline);
        ObjectManagerState state = Manager(pMgr);
        timeline.ClipEnds.Clear();
        long end = 0;
        foreach (IntPtr p in state.StoryBoard)
        {
            end += ClipLength(state, StoryBoardObject((CNorbelioStoryBoardObject*)p));
            timeline.ClipEnds.Add(end);
        }
        SetPlayerSource(timeline, end, 30.0);
        return end;
    }

    internal static List<long> GetTimelineClipEnds(CNorbelioTimelineObject* pTimeline)
    {
        return StateOf<TimelineState>(pTimeline).ClipEnds;
    }

    internal static CNorbelioTextObject* CreateTextObject(TextObjectState state)
    {
        return (CNorbelioTextObject*)NewObject(state);
    }

    internal static TextObjectState TextObject(CNorbelioTextObject* pText)
    {
        return StateOf<TextObjectState>(pText);
    }

    internal static void SetTimeRange(CNorbelioTextObject* pText, long nStart, long nEnd, bool bLocalTime)
    {
        TextObjectState text = TextObject(pText);
        text.Start = nStart;
        text.End = nEnd;
    }

    /// <summary>Frame heights of the output sizes, by eNorbelioStdCreateMovieSizeIndex.</summary>
    private static readonly int[] MovieSizeHeights = { 2160, 1080, 720, 540, 480, 424 };

    /// <summary>The candidate size, or a smaller one when no movie of the storyboard is as large.</summary>
    internal static eNorbelioStdCreateMovieSizeIndex GetSuitableMovieSize(CNorbelioObjectManager* pMgr, eNorbelioStdCreateMovieSizeIndex candidate)
    {
        int largest = 0;
        foreach (IntPtr p in Manager(pMgr).StoryBoard)
        {
            StoryBoardObjectState obj = StoryBoardObject((CNorbelioStoryBoardObject*)p);
            if (obj.Kind == StoryBoardKind.Movie)
                largest = Math.Max(largest, obj.Height);
        }
        if (largest == 0)
            return candidate;
        int index = 0;
        while (index + 1 < MovieSizeHeights.Length && MovieSizeHeights[index + 1] >= largest)
            index++;
        return (eNorbelioStdCreateMovieSizeIndex)Math.Max((int)candidate, index);
    }

    /// <summary>The standard rate nearest the fastest movie (30 without movies); 50 and 60 only when accepted.</summary>
    internal static int GetSuitableFrameRate(CNorbelioObjectManager* pMgr, bool bAcceptHighRate)
    {
        double fastest = 0;
        foreach (IntPtr p in Manager(pMgr).StoryBoard)
            fastest = Math.Max(fastest, StoryBoardObject((CNorbelioStoryBoardObject*)p).FrameRate);
        if (fastest == 0)
            return 30;
        int[] rates = { 24, 25, 30, 50, 60 };
        int best = rates[0];
        foreach (int rate in rates)
        {
            if (Math.Abs(rate - fastest) < Math.Abs(best - fastest))
                best = rate;
        }
        if (!bAcceptHighRate && best > 30)
            best = best / 2;
        return best;
    }
}
